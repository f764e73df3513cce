/*
 * Empty WinForms user control; only the designer layout is applied.
 */
using System.Windows.Forms;

namespace SollaRo.Windows
{
    public partial class BlankForm : UserControl
    {
        public BlankForm()
        {
            InitializeComponent();
        }

    }
}
