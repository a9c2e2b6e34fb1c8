namespace LormeMex.Parsers.Information.Interface
{
    /// <summary>
    /// 备忘录读取器的共同标记；没有经由它的调用
    /// </summary>
    public interface INoteBase
    {
    }
}
