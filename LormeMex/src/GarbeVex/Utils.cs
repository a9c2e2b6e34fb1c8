/*
 * Compares a source and a target version string and returns true when the source is not newer than
 * the target, false when it is newer, and null when either string is missing.
 */
using System;

namespace GarbeVex
{
    public static class Utils
    {
        public static bool? CheckCloneIsHighToLow(string sourceVersion, string targetVersion)
        {
            checked
            {
                bool? result;
                // A null or empty string on either side yields null rather than a comparison, so
                // callers must handle three outcomes.
                if (string.IsNullOrEmpty(sourceVersion))
                {
                    result = null;
                }
                else
                {
                    if (string.IsNullOrEmpty(targetVersion))
                    {
                        result = null;
                    }
                    else
                    {
                        // Only the text before the first dot is parsed; a non-numeric segment such
                        // as "v10" makes Convert.ToInt32 throw instead of returning null.
                        int sourceMajor = Convert.ToInt32(sourceVersion.Split(new char[]
                        {
                            '.'
                        })[0].ToString());
                        int targetMajor = Convert.ToInt32(targetVersion.Split(new char[]
                        {
                            '.'
                        })[0].ToString());
                        bool value;
                        if (sourceMajor > targetMajor)
                        {
                            value = false;
                        }
                        else
                        {
                            if (sourceMajor < targetMajor)
                            {
                                value = true;
                            }
                            else
                            {
                                // Version objects are built only when the majors tie, and the
                                // constructor needs at least two components, so "10" against
                                // "10.2" throws; build and revision are ignored, so "10.2.9" to
                                // "10.2.1" gives true while "10.3" to "10.2" gives false.
                                Version version = new Version(sourceVersion);
                                Version version2 = new Version(targetVersion);
                                if (version.Minor == version2.Minor)
                                {
                                    value = true;
                                }
                                else
                                {
                                    if (version.Minor < version2.Minor)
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
