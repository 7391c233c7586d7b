/*
 * Every two seconds, redraws line charts of the diagnostics series collected over time. On the
 * first tick it adds one colored check box per series. Each tick then finds the checked numeric
 * series, fits them into one shared vertical range and draws each as a polyline in its check box's
 * color. A check box's position selects its brush in the brushes palette, so the legend and the
 * lines use the same color. The timer stops while the view is unloaded and restarts when it is
 * loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Velrato.Core.Interfaces;
using Velrato.Diagnostics.Interfaces;
using Velrato.Service.Interfaces;
using Velrato.Services;
using System.Windows.Threading;

namespace InterLinq.Test.UI
{
    public partial class ServicesStatisticsView : UserControl
    {
        IServiceLocatorService m_serviceLocator;
        /// <summary>
        /// Base palette of eight named brushes, extended in the constructor.
        /// </summary>
        System.Windows.Media.Brush[] brushes = new Brush[] { Brushes.Red, Brushes.Blue, Brushes.Brown, Brushes.Khaki, Brushes.Green, Brushes.HotPink, Brushes.LavenderBlush, Brushes.LightCyan };
        DispatcherTimer m_timer = new DispatcherTimer();

        private ServicesStatisticsView()
        {
            InitializeComponent();
             List<System.Windows.Media.Brush> colorEntries = new List<Brush>(brushes);

            for (int r = 2; r < 4; r++)
            {
                for (int g = 2; g < 4; g++)
                {
                    for (int b = 2; b < 4; b++)
                    {
                        // r, g and b each take 2 or 3, giving components of 256*2/4=128 or
                        // 256*3/4=192. That adds eight gray-to-pastel colors, for sixteen brushes
                        // in all.
                        colorEntries.Add(new SolidColorBrush(Color.FromRgb((byte)(256 * r / 4), (byte)(256 * g / 4), (byte)(256 * b / 4))));
                    }
                }
            }
            this.brushes = colorEntries.ToArray();
        }

        public ServicesStatisticsView(IServiceLocatorService serviceLocator) : this()
        {
            Check.ArgumentNotNull(serviceLocator, "serviceLocator");
            m_serviceLocator = serviceLocator;
            m_items.Children.Clear();

            m_timer.Tick += OnTimerTick;
            m_timer.Interval = new TimeSpan(0, 0, 2);
            m_timer.Start();
            // It ticks only while the view is shown.
            Unloaded += delegate { m_timer.Stop(); };
            Loaded += delegate { m_timer.Start(); };
        }

        private void OnTimerTick(object sender, EventArgs e)
        {

            // Skips ticks while the view has not been laid out to a usable height.
            if (this.ActualHeight < 10)
            {
                return;
            }
            // Removes the previous tick's paths so each tick draws from scratch.
            Content.Children.Clear();
            var collector = m_serviceLocator.GetRegisteredService<DiagnosticsDataCollectorServiceIfc>();

            int i = 0;
            // Check boxes are built only once, when the panel is empty; series that appear later
            // get no check box.
            if (m_items.Children.Count == 0)
            {
                foreach (var entry in collector.GetCollectedDiagnosticsDataOverTime())
                {
                    // The Tag keeps the series entry so later ticks can find the series again by
                    // its key.
                    m_items.Children.Add(new CheckBox { IsChecked = false, Tag = entry, Content = entry.Key, Background = brushes[i] });
                    i++;
                }
            }
            double minValue = double.MaxValue;
            double maxValue = Double.MinValue;
            // Fallback width of 500 samples when nothing numeric is checked; otherwise the sample
            // count of the last checked numeric series.
            int xMax = 500;
            foreach (CheckBox box in m_items.Children)
            {
                if (box.IsChecked.Value == false)
                {
                    continue;
                }

                var orignalEntry = (KeyValuePair<string, List<ExtendedServiceStatisticEntry>>)box.Tag;
                // Looks the series up again by key, so each tick uses the collector's current data
                // rather than the list captured in the Tag.
                var value = collector.GetCollectedDiagnosticsDataOverTime().Where(p => p.Key == orignalEntry.Key).First();

                // Only the first sample's IsNumericEntry decides whether the whole series is
                // charted.
                if (value.Value.Count > 0 && value.Value[0].ServiceStatisticEntry.IsNumericEntry)
                {
                    maxValue = Math.Max(maxValue, value.Value.Max(x => (double)x.ServiceStatisticEntry.CollectedValue));
                    minValue = Math.Min(minValue, value.Value.Min(x => (double)x.ServiceStatisticEntry.CollectedValue));
                    xMax = value.Value.Count;
                }
            }

            // Horizontal pixels per sample. For example, a width of 500 with 100 samples gives 5
            // pixels per step.
            var xFactor = Content.Width / xMax;
            // The range is floored at 10 so near-flat series are not stretched. With a minimum of
            // 20 and a maximum of 25, the divisor is 10, not 5.
            var yFactor = Content.Height / Math.Max(10, Math.Abs(minValue - maxValue));

            m_min.Content = minValue;
            m_max.Content = maxValue;

            // The index counts every check box, checked or not, so it stays aligned with the brush
            // each box was given.
            i = 0;
            foreach (CheckBox box in m_items.Children)
            {
                if (box.IsChecked.Value == false)
                {
                    i++;
                    continue;
                }

                var orignalEntry = (KeyValuePair<string, List<ExtendedServiceStatisticEntry>>)box.Tag;
                var value = collector.GetCollectedDiagnosticsDataOverTime().Where(p => p.Key == orignalEntry.Key).First();

                if (value.Value.Count > 0 && value.Value[0].ServiceStatisticEntry.IsNumericEntry)
                {
                    int xindex = 0;
                    // Y is measured down from maxValue, so larger values appear higher on screen.
                    // xindex advances once per sample while ToArray enumerates the projection.
                    var points = value.Value.Select(x => new System.Windows.Point(xFactor * (xindex++), yFactor * (maxValue - ((double)x.ServiceStatisticEntry.CollectedValue)))).ToArray();
                    // The second argument makes the segment stroked, so the line is visible.
                    var segment = new PolyLineSegment(points, true);


                    PathFigure aPathFigure = new PathFigure();
                    // The figure starts at the first sample; the polyline then passes through
                    // every point.
                    aPathFigure.StartPoint = points[0];
                    aPathFigure.Segments.Add(segment);

                    var aPathGeometry = new PathGeometry();
                    aPathGeometry.Figures.Add(aPathFigure);

                    var path = new System.Windows.Shapes.Path();
                    path.Stroke = brushes[i];
                    path.StrokeThickness = 1;

                    path.Data = aPathGeometry;

                    Content.Children.Add(path);
                }
                i++;

            }
        }
    }
}
