using System;

namespace GarbeVex
{
    public static class Utils
    {
        /// <summary>
        /// Returns null when either version is null or empty. Otherwise it returns true when the
        /// target is the same or newer by major then minor, and false when older. Build and
        /// revision are ignored.
        /// </summary>
        public static bool? CheckCloneIsHighToLow(string sourceVersion, string targetVersion)
        {
            bool flag = string.IsNullOrEmpty(sourceVersion);
            checked
            {
                bool? result;
                if (flag)
                {
                    result = null;
                }
                else
                {
                    bool flag2 = string.IsNullOrEmpty(targetVersion);
                    if (flag2)
                    {
                        result = null;
                    }
                    else
                    {
                        // Only the part before the first dot is read here; a non-numeric part
                        // throws FormatException.
                        int num = Convert.ToInt32(sourceVersion.Split(new char[]
                        {
                            '.'
                        })[0].ToString());
                        int num2 = Convert.ToInt32(targetVersion.Split(new char[]
                        {
                            '.'
                        })[0].ToString());
                        bool flag3 = num > num2;
                        bool value;
                        if (flag3)
                        {
                            value = false;
                        }
                        else
                        {
                            bool flag4 = num < num2;
                            if (flag4)
                            {
                                value = true;
                            }
                            else
                            {
                                // Reached only on equal majors. Version needs at least two parts,
                                // so "13" alone throws. Example: "13.1" to "13.0" gives false, and
                                // "13.0.2" to "13.0" gives true.
                                Version version = new Version(sourceVersion);
                                Version version2 = new Version(targetVersion);
                                bool flag5 = version.Minor == version2.Minor;
                                if (flag5)
                                {
                                    value = true;
                                }
                                else
                                {
                                    bool flag6 = version.Minor < version2.Minor;
                                    if (flag6)
                                    {
                                        value = true;
                                    }
                                    else
                                    {
                                        value = false;
                                    }
                                }
                            }
                        }
                        result = new bool?(value);
                    }
                }
                return result;
            }
        }
    }
}
