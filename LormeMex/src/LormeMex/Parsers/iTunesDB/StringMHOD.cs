namespace LormeMex.Parsers.iTunesDB
{
    /// <summary>
    /// 内容为文字的数据记录（标题、路径、专辑、艺术家...）
    /// </summary>
    public abstract class StringMHOD : BaseMHODElement
    {
        public abstract string Data { get; set; }
    }
}
