namespace LormeMex.Transfer.ResultData
{
    /// <summary>
    /// 操作数据记录结果的实体
    /// </summary>
    public class ResultModel
    {
        /// <summary>
        /// 结果集的内容
        /// 主要是传输到这些操作会记录下传输的源数据
        /// </summary>
        public string ResultMessage { get; set; }
        /// <summary>
        /// 结果集的原因说明
        /// 主要是传输到这些操作会记录下些操作失败或者跳过传输的原因
        /// </summary>
        public string Reason { get; set; }
    }
}
