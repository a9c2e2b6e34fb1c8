/*
 * Pairs a file path chosen for import with a Track from ObmeNia.Entity and with flags that
 * describe its media type; the class only stores these values and derives none of them from the
 * others.
 */
using ObmeNia.Entity;

namespace LormeMex.Transfer.Entity
{
    public class TrackImportEntity
    {
        #region 属性

        private string _filePath;
        private bool _IsContainMediaType;
        /// <summary>
        /// The IsVideo property reads and writes _IsVedio. IsVideo, IsContainMediaType and
        /// MediaTypeInt are each set independently, so nothing keeps them consistent; MediaTypeInt
        /// starts at 0.
        /// </summary>
        private bool _IsVedio;
        private int _mediaTypeInt;
        private Track _track;



        /// <summary>
        /// 文件路径
        /// </summary>
        public string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }


        /// <summary>
        /// 是否包含媒体类型
        /// </summary>
        public bool IsContainMediaType
        {
            get
            {
                return _IsContainMediaType;
            }
            set
            {
                _IsContainMediaType = value;
            }
        }

        /// <summary>
        /// 是否是视频类型
        /// </summary>
        public bool IsVideo
        {
            get { return _IsVedio; }
            set { _IsVedio = value; }
        }

        /// <summary>
        /// 媒体类型整型
        /// </summary>
        public int MediaTypeInt
        {
            get { return _mediaTypeInt; }
            set { _mediaTypeInt = value; }
        }

        /// <summary>
        /// Track对象
        /// <see cref="Track"/>
        /// </summary>
        public Track Track
        {
            get { return _track; }
            set { _track = value; }
        }

        #endregion
    }
}
