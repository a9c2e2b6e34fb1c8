namespace LormeMex.Converter.DeviceConfig
{
    /// <summary>
    /// 铃声截取长度：值即秒数；SecRest 为从起点截到结尾
    /// </summary>
    public enum RingtoneSizeEnum
    {
        SecRest = 0,
        Sec25 = 25,
        Sec40 = 40
    }
}
