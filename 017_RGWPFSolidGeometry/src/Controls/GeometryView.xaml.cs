/*
 * Code-behind for a WPF user control that loads its XAML content and branches on the Tag of the
 * clicked element.
 */
using System.Windows.Controls;

namespace RG.WPF.SolidGeometry.Controls
{
    /// <summary>
    /// Interaction logic for GeometryView.xaml
    /// </summary>
    public partial class GeometryView : UserControl
    {
        public GeometryView()
        {
            // Builds the elements declared in the XAML, so it must run before any of them are
            // used.
            InitializeComponent();
        }

        private void Geometry_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ContentControl button = sender as ContentControl;
            // The match is on the exact, case-sensitive Tag text, and any other value matches no
            // case.
            switch (button.Tag.ToString())
            {
                case "Cube":
                    break;
                case "Cylinder":
                    break;
                case "CircularCone":
                    break;
            }
        }
    }
}
