namespace LormeMex.Converter
{
    /// <summary>
    /// 铃声截取的长度：数值为秒数，SecRest 为从开始处到结尾
    /// </summary>
    public enum RingtoneSizeEnum
    {
        SecRest = 0,
        Sec25 = 25,
        Sec40 = 40
    }
}
