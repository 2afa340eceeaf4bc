/*
 * Draws response curves over a plot area with the same fixed size, offset and mappings that
 * FilterVisualHost uses for its grid. All drawing happens in OnRender from the DataSet dependency
 * property, whose AffectsRender flag makes a new value trigger a redraw. Without a DataSet a flat
 * line is drawn at 0; with an empty Responses list the flat line sits at Gain. Otherwise each
 * curve with PlotCurve set is filled in its own colour, then the sum of all curves plus Gain is
 * drawn last with a thick black outline. The ContainerVisual is attached on Loaded, but nothing is
 * drawn into it.
 */
using System.Windows;
using System.Windows.Media;
using RALLAREX.SoundTools.Model;
using System.Windows.Media.Effects; 
using System.Windows.Controls; 


namespace RALLAREX.SoundTools.Visuals
{
    public class ResponseVisualHost : FrameworkElement
    {
        /// <summary>
        /// Only Width and Height are used, as the plot size; the 20-unit left shift comes from the
        /// transform in each render method.
        /// </summary>
        private Rect graphRc;
        private XYMapping magnitudeMapping;

        public ResponseVisualHost()
        {
            magnitudeMapping = new XYMapping(new Log10Mapping(10, 22000),
                        new LinearMapping(-20, 20));

            _Container = new ContainerVisual();

            graphRc = new Rect(20, 0, 845, 240);

            magnitudeMapping = new XYMapping(new Log10Mapping(10, 22000),
                new LinearMapping(-20, 20));

            Loaded += new RoutedEventHandler(FilterSurfaceContainer_Loaded);
            Unloaded += new RoutedEventHandler(FilterSurfaceContainer_Unloaded);
        }

        private void FilterSurfaceContainer_Unloaded(object sender, RoutedEventArgs e)
        {
            this.RemoveVisualChild(_Container);
        }

        private void FilterSurfaceContainer_Loaded(object sender, RoutedEventArgs e)
        {
            this.AddVisualChild(_Container);
        }

        private ContainerVisual _Container;
        protected override Visual GetVisualChild(int index)
        {
            return _Container;
        }
        protected override int VisualChildrenCount
        {
            get
            {
                return 1; 
            }
        }


        public static readonly DependencyProperty DataSetProperty =
             DependencyProperty.Register("DataSet", typeof(ResponseSeries), typeof(ResponseVisualHost),
             new FrameworkPropertyMetadata(null,
             FrameworkPropertyMetadataOptions.AffectsRender, OnDataSetChanged));


        public ResponseSeries DataSet
        {
            get
            {
                return (ResponseSeries)GetValue(DataSetProperty);
            }
            set
            {
                SetValue(DataSetProperty, value);
            }
        }

        /// <summary>
        /// Reading the new value here has no effect; the redraw after a change comes from
        /// AffectsRender in the property metadata.
        /// </summary>
        private static void OnDataSetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ResponseVisualHost targetElementHost = (ResponseVisualHost) d;
            ResponseSeries myCurveset = e.NewValue as ResponseSeries;

        }


        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            if (DataSet == null)
            {
                // A bare line encloses no area, so of this fill only the black stroke of
                // RenderGainOnly shows.
                RenderGainOnly(dc, CustomColors.RenderBrushes[8],0);
                return; 
            }
            if (DataSet.Responses.Count == 0)
            {
                RenderGainOnly(dc, CustomColors.RenderBrushes[8], DataSet.Gain);
                return;
            }           
            int len = DataSet.Responses.Count;
            for(int i=0; i<len; i++)
            {
                // Hidden curves are skipped here but still count toward the overall sum below.
                if ( DataSet.Responses[i].PlotCurve)
                {
                    RenderLoop(dc, DataSet.Responses[i], CustomColors.RenderBrushes[DataSet.Responses[i].ColorIndex], DataSet.Responses[i].ColorIndex, DataSet.Gain);
                }
            }
            
            //OverallResponse
            ResponseSet OverallResponse = new ResponseSet();         
            // The overall curve takes the first curve's frequency points and length, so every
            // curve needs at least that many Responses or the sum throws IndexOutOfRangeException;
            // values are added by index, not matched by frequency.
            int freqLen= DataSet.Responses[0].Frequencies.Length;
            
            // The first curve's array is shared rather than copied; only Responses is newly
            // allocated.
            OverallResponse.Frequencies = DataSet.Responses[0].Frequencies;
            OverallResponse.Responses = new float[freqLen];
            for(int j=0; j<freqLen; j++)
            {
                OverallResponse.Responses[j] = 0; 
            }
            for (int i = 0; i < len; i++)
            {
                for(int j=0; j<freqLen; j++)
                {
                    // Two curves reading 3 and -1 at one index give 2; Gain is added once at
                    // render time, so with Gain 1.5 the overall point is drawn at 3.5.
                    OverallResponse.Responses[j] += DataSet.Responses[i].Responses[j];
                }
            }
            RenderOverallLoop(dc, OverallResponse, CustomColors.RenderBrushes[8], DataSet.Gain);                 
        }

        /// <summary>
        /// Builds one filled figure from the bottom-left corner through every (frequency, response
        /// + gain) point to the bottom-right corner, so the area beneath the curve is filled with
        /// brush and outlined 2 wide in the CustomColors.Brushes entry for ColorIndex. The figure
        /// is left open, but filling still closes it back to the start.
        /// </summary>
        public void RenderLoop(DrawingContext dc, ResponseSet curves, SolidColorBrush brush, int ColorIndex, double gain)
        {

            // Shifts drawing 20 right to match the grid's left offset and 2 up; the Pop at the end
            // must pair with this push, or later drawing keeps the shift.
            dc.PushTransform(new TranslateTransform(20, -2));
            double w = this.graphRc.Width;
            double h = this.graphRc.Height;

            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext ctx = geometry.Open())
            {
                ctx.BeginFigure(new Point(0, h), true, false);
                
                for (int i = 0; i < curves.Frequencies.Length; i++)
                {
                    Point pt = DbPointGet(magnitudeMapping, curves.Frequencies[i], curves.Responses[i] + gain, w, h);
                    ctx.LineTo(pt, true, false);

                }
                ctx.LineTo(new Point(w, h), true, false);

            }

            geometry.Freeze();
           dc.DrawGeometry( brush, new Pen(CustomColors.Brushes[ColorIndex], 2), geometry);
            dc.Pop();
        }

        /// <summary>
        /// Builds the same figure as RenderLoop, but outlines it with a 4-wide black pen instead of
        /// a colour chosen by index.
        /// </summary>
        public void RenderOverallLoop(DrawingContext dc, ResponseSet curves, SolidColorBrush brush, double gain)
        {

            dc.PushTransform(new TranslateTransform(20, -2));
            double w = this.graphRc.Width;
            double h = this.graphRc.Height;

            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext ctx = geometry.Open())
            {
                ctx.BeginFigure(new Point(0, h), true, false);

                for (int i = 0; i < curves.Frequencies.Length; i++)
                {
                    Point pt = DbPointGet(magnitudeMapping, curves.Frequencies[i], curves.Responses[i] + gain, w, h);
                    ctx.LineTo(pt, true, false);

                }
                ctx.LineTo(new Point(w, h), true, false);

            }

            geometry.Freeze();
            dc.DrawGeometry(brush, new Pen(new SolidColorBrush(Colors.Black), 4), geometry);

            dc.Pop();
        }

        /// <summary>
        /// Draws a horizontal line across the whole frequency range at the gain level; the figure
        /// holds one segment, so the fill brush covers no area and only the black stroke shows.
        /// </summary>
        public void RenderGainOnly(DrawingContext dc, SolidColorBrush brush, double gain)
        {

            dc.PushTransform(new TranslateTransform(20, -2));
            double w = this.graphRc.Width;
            double h = this.graphRc.Height;

            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext ctx = geometry.Open())
            {              
                Point start = DbPointGet(magnitudeMapping, magnitudeMapping.X.Minimum, gain, w, h);
                Point end = DbPointGet(magnitudeMapping, magnitudeMapping.X.Maximum, gain, w, h);
                ctx.BeginFigure(start, true, false);
                ctx.LineTo(end, true, false);
            }
            geometry.Freeze();
            dc.DrawGeometry(brush, new Pen(new SolidColorBrush(Colors.Black), 4), geometry);
            dc.Pop();
        }



        /// <summary>
        /// Converts a value pair to plot coordinates: the X fraction times w, and Y flipped so
        /// larger values go up; if ValueToPosition returns 0.75 for a level and h is 240, y is (1 -
        /// 0.75) * 240 = 60.
        /// </summary>
        private static Point DbPointGet(XYMapping curveMapping,
            double xValue, double yValue, double w, double h)
        {
            double x = curveMapping.X.ValueToPosition(xValue) * w;
            Point pt = new Point(x, (1 - curveMapping.Y.ValueToPosition(yValue)) * h);
            return pt;
        }
 
    }
}
