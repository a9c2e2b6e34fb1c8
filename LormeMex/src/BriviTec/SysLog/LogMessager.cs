using System;
using System.IO;
using System.Text;

namespace BriviTec.SysLog
{
    /// <summary>
    /// 日志：按天写入程序目录下 Log 文件夹
    /// </summary>
    public class LogMessager
    {
        public enum LogMessageType
        {
            Info,
            INFO = Info,
            Debug,
            Error
        }

        private static readonly object _lock = new object();

        /// <summary>
        /// 日志文件夹
        /// </summary>
        public static string LogFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");

        public static void WriteInfo(string message)
        {
            Write(message, LogMessageType.Info);
        }

        public static void WriteDebug(string message)
        {
            Write(message, LogMessageType.Debug);
        }

        /// <summary>
        /// 写日志；有参数时以其格式化 message
        /// </summary>
        public static void Write(string message, LogMessageType type, params string[] args)
        {
            Write(args != null && args.Length > 0 ? String.Format(message, args) : message, type);
        }

        public static void Write(string message, LogMessageType type)
        {
            try
            {
                lock (_lock)
                {
                    if (!Directory.Exists(LogFolder))
                    {
                        Directory.CreateDirectory(LogFolder);
                    }
                    string line = String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, type, message, Environment.NewLine);
                    File.AppendAllText(Path.Combine(LogFolder, DateTime.Now.ToString("yyyyMMdd") + ".log"), line, Encoding.UTF8);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
