/*
 * Hosts a WordControl in WordControl mode inside the window's grid and shows the dictionary data
 * that callers pass to SetECDictData.
 */
using RG.WPF.English.Model;
using RG.WPF.English.Controls;
using System.Windows;
using System.Windows.Controls;
using Com.Zenvelin.Utils;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Constant;

namespace Com.Zenvelin.MateAddin.Windows
{
    /// <summary>
    /// WordControlWindow.xaml 的交互逻辑
    /// </summary>
    public partial class WordControlWindow : Window
    {
        public WordControl wordControl;
        public WordControlWindow()
        {
            InitializeComponent();
            // Base width 431 scaled by DPI; at a 1.5 scale it becomes 646.5.
            this.viewbox.Width = 431 * DpiUtil.ScalSize.Width;
            this.wordControl = new WordControl()
            {
                Name = "ECDictControl",
                Mode = ECDictControl.ECDictMode.WordControl
            };
            this.grid.Children.Add(this.wordControl);
        }

        /// <summary>
        /// 设置WordControl控件显示的内容
        /// </summary>
        /// <param name="eCDict">控件显示使用数据</param>
        public void SetECDictData(SaveECDictInfo eCDict)
        {
            // Hands the data straight to the control.
            this.wordControl.SetInfo(eCDict, true);
            
        }
    }
}
