/*
 * Holds an application's identity, made of a name enum, a program type and a version string, along
 * with five integer counters. Each one is a get/set property over a private field, with no
 * validation or side effects.
 */
namespace BriviTec.RegisterInfo
{
    public class ProgramInfo
    {
        private AppNameEnum _appName;
        private ProgramType _appType;
        /// <summary>
        /// Starts as an empty string rather than null, so callers that write the version get ""
        /// when it was never set.
        /// </summary>
        private string _appVersion = "";
        /// <summary>
        /// All five counters default to 0 until assigned.
        /// </summary>
        private int _deleteNum;
        private int _exportAppNum;
        private int _exportNum;
        private int _importAppNum;
        private int _importNum;

        public AppNameEnum AppName
        {
            get { return _appName; }
            set { _appName = value; }
        }

        public ProgramType AppType
        {
            get { return _appType; }
            set { _appType = value; }
        }

        public string AppVersion
        {
            get { return _appVersion; }
            set { _appVersion = value; }
        }

        public int DeleteNum
        {
            get { return _deleteNum; }
            set { _deleteNum = value; }
        }

        public int ExportAppNum
        {
            get { return _exportAppNum; }
            set { _exportAppNum = value; }
        }

        public int ExportNum
        {
            get { return _exportNum; }
            set { _exportNum = value; }
        }

        public int ImportAppNum
        {
            get { return _importAppNum; }
            set { _importAppNum = value; }
        }

        public int ImportNum
        {
            get { return _importNum; }
            set { _importNum = value; }
        }
    }
}
