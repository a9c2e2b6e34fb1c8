namespace LormeMex.Parsers.iTunesCDB.Sync
{
    /// <summary>
    /// 同步书籍列表的构造方式：加入（保留全部书籍）或删除（去掉要删除的书籍）
    /// </summary>
    public enum BuilderType
    {
        Add,
        Del
    }
}
