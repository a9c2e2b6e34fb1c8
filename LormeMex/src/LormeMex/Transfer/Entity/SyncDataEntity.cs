/*
 * Carries the paths and names that one sync step needs, as source and target pairs for cig files,
 * apps, app icon state, ringtones, books, photos, media and voice memos, plus a ringtone name, a
 * voice memo name, a cig name and a local temporary folder. Every backing field starts as an empty
 * string, so an unset property reads "" rather than null. The class only stores values: it checks
 * nothing and never derives one path from another.
 */
using System;
using LormeMex.Parsers.iTunesDB;

namespace LormeMex.Transfer.Entity
{
    /// <summary>
    /// 同步数据实体
    /// </summary>
    public class SyncDataEntity
    {
     
        /// <summary>
        /// <see cref="Track.FilePath"/>设备路径
        /// </summary>
        public String SourceCigPath
        {
            // SourceCigPath and TargetCigPath are set independently, and nothing keeps the pair in
            // step or checks that either is a valid device path.
            get { return _sourceCigPath; }
            set { _sourceCigPath = value; }
        }


        /// <summary>
        /// APP设备原路径
        /// </summary>
        public String SourceAppPath
        {
            // The app paths and the app icon state paths are four separate strings, so filling one
            // pair leaves the other at its previous value.
            get { return _sourceAppPath; }
            set { _sourceAppPath = value; }
        }



        /// <summary>
        /// APP设备目标路径
        /// </summary>
        public String TargetAppPath
        {
            get { return _targetAppPath; }
            set { _targetAppPath = value; }
        }

        /// <summary>
        /// APP设备原状态路径
        /// </summary>
        public String SourceAppIconStatePath
        {
            get { return _sourceAppIconStatePath; }
            set { _sourceAppIconStatePath = value; }
        }

        /// <summary>
        /// APP设备目标状态路径
        /// </summary>
        public String TargetAppIconStatePath
        {
            get { return _targetAppIconStatePath; }
            set { _targetAppIconStatePath = value; }
        }


        /// <summary>
        /// <see cref="Track.FilePath">目标路径 
        /// </summary>
        public String TargetCigPath
        {
            get { return _targetCigPath; }
            set { _targetCigPath = value; }
        }

        /// <summary>
        /// 本地存储Track的time对应照片临时路径
        /// </summary>
        public String LocalTempFolder
        {
            // LocalTempFolder is a single folder string, not a pair, and starts empty like the
            // rest.
            get { return _localTempFolder; }
            set { _localTempFolder = value; }
        }

        /// <summary>
        /// 铃声名称
        /// </summary>
        public String RingtoneName
        {
            // RingtoneName is separate from the ringtone paths, so a name can be set without
            // either path.
            get { return _ringtoneName; }
            set { _ringtoneName = value; }
        }

        /// <summary>
        /// 手机铃声原路径
        /// </summary>
        public String SourceRingtonePath
        {
            get { return _sourceRingtonePath; }
            set { _sourceRingtonePath = value; }
        }

        /// <summary>
        /// 手机铃声目标路径
        /// </summary>
        public String TargetRingtonePath
        {
            get { return _targetRingtonePath; }
            set { _targetRingtonePath = value; }
        }


        /// <summary>
        /// <see cref="Track.FilePath">原路径 
        /// </summary>
        public String SourceBookPath
        {
            // The book and photo pairs point to Track.FilePath in their docs but store plain
            // strings with no link to any Track object.
            get { return _sourceBookPath; }
            set { _sourceBookPath = value; }
        }

        /// <summary>
        /// <see cref="Track.FilePath">目的路径 
        /// </summary>
        public String TargetBookPath
        {
            get { return _targetBookPath; }
            set { _targetBookPath = value; }
        }

        /// <summary>
        /// <see cref="Track.FilePath">原路径 
        /// </summary>
        public String SourcePhotoPath
        {
            get { return _sourcePhotoPath; }
            set { _sourcePhotoPath = value; }
        }

        /// <summary>
        /// <see cref="Track.FilePath">目的路径 
        /// </summary>
        public String TargetPhotoPath
        {
            get { return _targetPhotoPath; }
            set { _targetPhotoPath = value; }
        }


        /// <summary>
        /// 原媒体路径
        /// </summary>
        public String SourceMediaPath
        {
            // The media pair is independent of the cig, book and photo pairs, and setting it does
            // not clear them.
            get { return _sourceMediaPath; }
            set { _sourceMediaPath = value; }
        }


        /// <summary>
        /// 目标媒体路径
        /// </summary>
        public String TargetMediaPath
        {
            get { return _targetMediaPath; }
            set { _targetMediaPath = value; }
        }


        /// <summary>
        /// cig名称
        /// </summary>
        public String CigName
        {
            // CigName is kept apart from both cig paths and is not derived from either.
            get { return _cigName; }
            set { _cigName = value; }
        }

        /// <summary>
        /// 语音备忘录原始路径
        /// </summary>
        public String SourceVoicememoPath
        {
            // The voice memo pair and VoiceMemoName follow the same pattern: three separate
            // strings, each defaulting to empty.
            get { return _sourceVoicememoPath; }
            set { _sourceVoicememoPath = value; }
        }


        /// <summary>
        /// 语音备忘录目标路径
        /// </summary>
        public String TargetVoicememoPath
        {
            get { return _targetVoicememoPath; }
            set { _targetVoicememoPath = value; }
        }

        /// <summary>
        /// 语音备忘录名称
        /// </summary>
        public String VoiceMemoName
        {
            get { return _voiceMemoName; }
            set { _voiceMemoName = value; }
        }


        /// <summary>
        /// Each setter accepts null, which replaces the empty default, so a caller cannot assume a
        /// value is non-null once null has been stored.
        /// </summary>
        private String _cigName = "";
        private String _localTempFolder = "";
        private String _ringtoneName = "";
        private String _sourceAppIconStatePath = "";
        private String _sourceAppPath = "";
        private String _sourceBookPath = "";
        private String _sourceCigPath = "";
        private String _sourceMediaPath = "";
        private String _sourcePhotoPath = "";
        private String _sourceRingtonePath = "";
        private String _sourceVoicememoPath = "";
        private String _targetAppIconStatePath = "";
        private String _targetAppPath = "";
        private String _targetBookPath = "";
        private String _targetCigPath = "";
        private String _targetMediaPath = "";
        private String _targetPhotoPath = "";
        private String _targetRingtonePath = "";
        private String _targetVoicememoPath = "";
        private String _voiceMemoName = "";
    }
}
