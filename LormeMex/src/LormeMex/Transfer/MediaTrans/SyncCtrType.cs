namespace LormeMex.Transfer.MediaTrans
{
    /// <summary>
    /// 一次同步做的事
    /// </summary>
    public enum SyncCtrType
    {
        /// <summary>
        /// 导入新的媒体
        /// </summary>
        Add,
        /// <summary>
        /// 修改媒体的信息
        /// </summary>
        Update,
        /// <summary>
        /// 删除媒体
        /// </summary>
        DelFile,
        /// <summary>
        /// 播放列表的修改
        /// </summary>
        Playlists,
        /// <summary>
        /// 本次会话中的全部修改（播放列表、信息、删除与导入）
        /// </summary>
        All,
        /// <summary>
        /// 只建立同步会话（检查设备是否允许同步，如是否需要输入密码）
        /// </summary>
        SyncAll,
        /// <summary>
        /// 电脑上的文件写到设备
        /// </summary>
        SyncFileToIpod,
        /// <summary>
        /// 清空电脑上的副本，再从设备取回文件
        /// </summary>
        EmptyAndSyncFileToPC,
        /// <summary>
        /// 导入电脑上的照片（加在设备照片的后面）
        /// </summary>
        Add2Back
    }
}
