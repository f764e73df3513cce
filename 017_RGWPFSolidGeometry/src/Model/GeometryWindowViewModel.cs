using System.ComponentModel;

namespace RG.WPF.SolidGeometry.Model
{
    /// <summary>
    /// The solid-geometry window's state: the zoom slider's value (percent of the canvas, 300 to
    /// start).
    /// </summary>
    public class GeometryWindowViewModel : INotifyPropertyChanged
    {
        private double sliderValue = 300;

        public event PropertyChangedEventHandler PropertyChanged;

        public double SliderValue
        {
            get { return sliderValue; }
            set
            {
                sliderValue = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SliderValue)));
            }
        }
    }
}
