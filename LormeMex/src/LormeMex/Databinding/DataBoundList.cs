using System.ComponentModel;

namespace LormeMex.Databinding
{
    /// <summary>
    /// 可绑定到界面列表的数据集合
    /// </summary>
    public class DataBoundList<T> : BindingList<T>
    {
    }
}
