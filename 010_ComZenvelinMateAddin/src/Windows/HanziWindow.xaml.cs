using RG.WPF.Chinese.Controls;
using System.Windows;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.MateAddin.Windows
{
    /// <summary>
    /// The Hanzi card of the slide class tools (the ribbon's 汉字): 013's CharactersControl to type
    /// into; the two buttons run the control's insert and cancel, which raise its InsertClick and
    /// CancelClick.
    /// </summary>
    public partial class HanziWindow : Window
    {
        public CharactersControl charactersControl;
        public HanziWindow()
        {
            InitializeComponent();
            this.viewbox.Width = 431 * DpiUtil.ScalSize.Width;
            this.charactersControl = new CharactersControl()
            {
                Name = "CharactersControl",
                Mode = CharacterMode.TextInput
            };
            this.grid.Children.Add(this.charactersControl);
            this.btnInsert.Command = this.charactersControl.InsertCommand;
            this.btnCancel.Command = this.charactersControl.CancelCommand;
        }
    }
}
