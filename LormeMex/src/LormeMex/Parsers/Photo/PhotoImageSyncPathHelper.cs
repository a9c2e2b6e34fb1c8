/*
 * Keeps one shared list of path records and looks up the five alternate paths stored for a given
 * image path. Callers fill Paths with dictionaries that hold a "path" key and "path1" through
 * "path5" keys. They then call getImagePaths on the instance returned by getInstence.
 */
using System.Collections.Generic;

namespace LormeMex.Parsers.Photo
{
    public class PhotoImageSyncPathHelper
    {
        private static PhotoImageSyncPathHelper _instence;
        private List<object> _paths;

        public static PhotoImageSyncPathHelper getInstence()
        {
            if (_instence == null)
            {
                _instence = new PhotoImageSyncPathHelper();
                return _instence;
            }
            return _instence;
        }

        /// <summary>
        /// Scans every record and, when its "path" value equals imagePath under ordinal string
        /// comparison, copies path1..path5 into slots 0..4. The loop does not stop at a match, so
        /// the last matching record wins. With no match, all five slots stay null.
        /// </summary>
        public string[] getImagePaths(string imagePath)
        {
            var paths = new string[5];
            foreach (var path in _paths)
            {
                var _ipath = path as Dictionary<string, object>;
                if (_ipath["path"].ToString() == imagePath)
                {
                    var str1 = _ipath["path1"].ToString();
                    var str2 = _ipath["path2"].ToString();
                    var str3 = _ipath["path3"].ToString();
                    var str4 = _ipath["path4"].ToString();
                    var str5 = _ipath["path5"].ToString();
                    paths[0] = str1;
                    paths[1] = str2;
                    paths[2] = str3;
                    paths[3] = str4;
                    paths[4] = str5;
                }
            }
            return paths;
        }

        public List<object> Paths
        {
            get { return _paths; }
            set { _paths = value; }
        }
    }
}
