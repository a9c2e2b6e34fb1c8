/*
 * Turns a string into a usable file name by stripping characters such as ?, *, <, > and :,
 * stripping control characters, and removing the reserved word AUX in several case spellings.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

using BriviTec.SysLog;

namespace BriviTec.Tool
{
    public static class DirectoryNameValidater
    {
        public static string CorrectFileName(string fileName)   // 正规化文件名
        {
            // Null or empty input is logged and yields an empty string.
            if (string.IsNullOrEmpty(fileName))
            {
                LogMessager.WriteInfo("Export FileNameValidate parameter is null");
                return "";
            }

            // Each listed character is deleted rather than replaced, e.g. "a:b?.txt" becomes
            // "ab.txt".
            string fname = Regex.Replace(fileName, @"[\?\\/\*\|<>:\""\a\b\f\n\r\t\v\0]", ""); // 正则表达式过滤名字特殊符

            var builder = new StringBuilder();
            //asciifilter
            for (int i = 0; i < fname.Length; i++)
            {
                int filter = (int)fname[i];
                if (filter > 31 || filter == 9)//9 -- \t
                {
                    builder.Append(fname[i]);
                }
            }

            string retStr = builder.ToString();

            // Each Replace removes that exact spelling anywhere in the name, not only as a whole
            // name, e.g. "myAUXfile" becomes "myfile".
            retStr = retStr.Replace("AUX", "");
            retStr = retStr.Replace("AUx", "");
            retStr = retStr.Replace("AuX", "");
            retStr = retStr.Replace("aUX", "");
            retStr = retStr.Replace("aUx", "");
            retStr = retStr.Replace("aux", "");

            return retStr;
        }
    }
}
