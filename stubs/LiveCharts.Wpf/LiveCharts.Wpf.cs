// Stand-in for the LiveCharts.Wpf 0.9 assembly (not served by NuGet here): only the members that
// the panel's Control_User uses. It is a renderer, so the chart draws nothing.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LiveCharts.Wpf
{
    public class LineSeries : ISeriesView
    {
        public string Title { get; set; }
        public double LineSmoothness { get; set; }
        public Geometry PointGeometry { get; set; }
        public IChartValues Values { get; set; }
    }

    public class CartesianChart : Control
    {
        public static readonly DependencyProperty SeriesProperty =
            DependencyProperty.Register("Series", typeof(SeriesCollection), typeof(CartesianChart));

        public SeriesCollection Series
        {
            get { return (SeriesCollection)GetValue(SeriesProperty); }
            set { SetValue(SeriesProperty, value); }
        }

        public bool DisableAnimations { get; set; }
    }
}
