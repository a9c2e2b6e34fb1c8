namespace BriviTec.MediaInfo
{
    /// <summary>
    /// MediaInfo 的流类别（数值与 MediaInfo 库一致）
    /// </summary>
    public enum StreamKind
    {
        General = 0,
        Video = 1,
        Audio = 2,
        Image = 5
    }
}
