using RG.WPF.SolidGeometry.Controls;

namespace RG.WPF.SolidGeometry
{
    /// <summary>
    /// 用于构造单体后插入记录 新增信息复制
    /// </summary>
    public delegate void InsertInfoEventHandler(object sender, InsertInfoEventArgs e);
}
