namespace LormeMex.Parsers.iTunesDB
{
    /// <summary>
    /// 专辑项、艺术家项的文字记录（类型 200 起），UTF-16 文字
    /// </summary>
    internal class UnicodeMHOD : NewMHOD
    {
    }
}
