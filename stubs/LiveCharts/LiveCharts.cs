// Stand-in for the LiveCharts 0.9 core assembly (not served by NuGet here): only the members that
// the panel's Control_User uses. It keeps the chart's values; it draws nothing.
using System.Collections;
using System.Collections.Generic;

namespace LiveCharts
{
    public interface IChartValues : IList
    {
    }

    public interface ISeriesView
    {
        IChartValues Values { get; set; }
    }

    public class ChartValues<T> : List<T>, IChartValues
    {
        public ChartValues(IEnumerable<T> values) : base(values)
        {
        }
    }

    public class SeriesCollection : List<ISeriesView>
    {
    }
}
