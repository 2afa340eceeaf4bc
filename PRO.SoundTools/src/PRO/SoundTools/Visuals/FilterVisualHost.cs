/*
 * Draws a fixed frequency-response graph background once, in the constructor, and never redraws
 * it. Three DrawingVisuals are built: frequency labels under the plot, level labels at its left,
 * and a rounded grey panel with grid lines. All are sized to an 845 by 240 plot area whose left
 * edge sits 20 units in. They are collected in one ContainerVisual, which is attached as the
 * element's visual child on Loaded and detached on Unloaded. The public static drawing methods
 * turn values into 0..1 fractions through PositionMapping.ValueToPosition and scale them by the
 * given width or height.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Globalization;

namespace RALLAREX.SoundTools.Visuals
{
    public class FilterVisualHost : FrameworkElement
    {
        /// <summary>
        /// Line widths set the grid hierarchy: 0.5 for minor lines, 1.5 for decade lines on a log
        /// axis and 2 for the zero line.
        /// </summary>
        private static readonly Pen GridPen
          = new Pen(new SolidColorBrush(Color.FromArgb(255, 0xFF, 0xFF, 0xFF)), 0.5); 
        private static readonly Pen OriginGridPen
          = new Pen(new SolidColorBrush(Color.FromArgb(255, 0xFF, 0xFF, 0xFF)), 2);
        private static readonly Pen MajorGridPen
          = new Pen(new SolidColorBrush(Color.FromArgb(255, 0xFF, 0xFF, 0xFF)), 1.5);  
        private static readonly Brush gridBackgroundBrush =
            new SolidColorBrush(Color.FromArgb(255, 0xC8, 0xC8, 0xC8));

        private Rect graphRc;
        private XYMapping magnitudeMapping;

        public FilterVisualHost()
        {
          // Freezing makes the shared static pens and brush read-only, which WPF requires before a
          // Freezable is used from more than one thread, and it removes change tracking.
          GridPen.Freeze();
          OriginGridPen.Freeze();
          gridBackgroundBrush.Freeze();
          MajorGridPen.Freeze();
          
          // X maps 10 to 22000 logarithmically and Y maps -20 to 20; ResponseVisualHost builds the
          // same ranges and sizes, so its curves line up with this grid.
          magnitudeMapping = new XYMapping(new Log10Mapping(10, 22000),
            new LinearMapping(-20, 20));


            _Container = new ContainerVisual();

            magnitudeMapping = new XYMapping(new Log10Mapping(10, 22000),
                new LinearMapping(-20, 20));

            DrawingVisual textVisual = new DrawingVisual();
            using (DrawingContext textDC = textVisual.RenderOpen())
            {
                // Frequency labels fill an 845-wide, 20-high strip; the offset below moves the
                // strip to y = 240, just under the 240-high panel.
                DrawHorizontalLog(textDC, magnitudeMapping.X, 845, 20, null);
            }
            textVisual.Offset = new Vector(20, 240);
            _Container.Children.Add(textVisual);

            DrawingVisual textVerticalVisual = new DrawingVisual();
            using (DrawingContext textVerticalDC = textVerticalVisual.RenderOpen())
            {
                // Five level labels go in a 20-wide strip as high as the panel: step is (20 - -20)
                // / 4 = 10, giving -20, -10, 0, 10 and 20, with 20 at the top.
                DrawVertical(textVerticalDC, magnitudeMapping.Y, 5, 20, 240, null);
            }
            _Container.Children.Add(textVerticalVisual);


            // Only Width and Height of this rectangle are used; the 20-unit left shift is applied
            // through the visuals' Offset instead.
            graphRc = new Rect(20, 0, 845, 240);

            DrawingVisual gridVisual = new DrawingVisual();
            using (DrawingContext gridDC = gridVisual.RenderOpen())
            {
                // The panel is drawn at the visual's origin and shifted by the Offset below, so it
                // starts at x = 20 like the frequency strip and clears the level labels.
                gridDC.DrawRoundedRectangle(gridBackgroundBrush,
                  new Pen(Brushes.DimGray, 0.5),
                  new Rect(0, 0, graphRc.Width, graphRc.Height),
                  3, 3);

                DrawGrid(gridDC, graphRc.Width, graphRc.Height, magnitudeMapping);
            }
            gridVisual.Offset = new Vector(20, 0);
            _Container.Children.Add(gridVisual);

            // Removing the container on Unloaded lets a later Loaded add it again without it still
            // having a parent.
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


        /// <summary>
        /// A formatted label for one axis value. Values of 1000 or more are divided by 1000 and
        /// given a "k", so 2000 becomes "2k". The value 10 gets " Hz" when isFrequencyAxis is true,
        /// and 0 gets " dB".
        /// </summary>
        struct GridLabel
        {
            public readonly FormattedText ft;
            public readonly double value;

            public GridLabel(double value, string format, bool isFrequencyAxis)
            {
                this.value = value;
                string valueString = value.ToString(format);
                if (value >= 1000)
                {
                    // This runs before the 10 and 0 checks, which touch only small values; with a
                    // null format 22000 becomes "22k" and 1500 becomes "1.5k", using the current
                    // culture's decimal separator.
                    valueString =( value / 1000).ToString(format)+"k";
                }
                if (value == 10)
                {
                    if (isFrequencyAxis)
                    {
                        valueString = value + " Hz";
                    }
                }
                if( value == 0 )
                {
                    valueString = value + " dB";
                }

                // The measured Width and Height of this size-8 white text drive label placement
                // and overlap checks in the draw methods.
                ft = new FormattedText(valueString,
                  CultureInfo.CurrentCulture,
                  FlowDirection.LeftToRight,
                  new Typeface("Verdana"),
                  8,
                  Brushes.White);
            }
        }


        /// <summary>
        /// Picks labels at the range ends and at each value 1..9 times 10, 100, 1000 or 10000 that
        /// lies strictly inside the range, then draws only those that do not collide with earlier
        /// ones. Because mult is the outer loop, 10..22000 gives the order 10, 22000, 100, 1000,
        /// 10000, 20, 200, 2000, 20000, 30 and so on. The ends and the decade starts therefore win
        /// any collision.
        /// </summary>
        public static void DrawHorizontalLog(DrawingContext dc, PositionMapping mapping, double width, double height, string format)
        {
          
          List<GridLabel> gridLabels = new List<GridLabel>() {    
          new GridLabel(mapping.Minimum, format, true),
            new GridLabel(mapping.Maximum, format, true)         
          };


          for (double mult = 1; mult < 10; mult++)
          {
            for (double exp = 10; exp <= 10000; exp *= 10)
            {
              double num = exp * mult;
              // Strict comparisons keep the two ends from being added a second time.
              if (num > mapping.Minimum && num < mapping.Maximum)
               {
                gridLabels.Add(new GridLabel(num, format, true));
              }
            }
          }

          List<double> beginEnds = new List<double>();
          Pen p = new Pen(new SolidColorBrush(Color.FromArgb(255, 0xC8, 0xC8, 0xC8)), 0.5);
          p.Freeze();

          foreach (GridLabel label in gridLabels)
          {
            // num is the label's left-edge x in the strip: a 0..1 fraction times the strip width.
            double num = mapping.ValueToPosition(label.value) * width;
            // A label passes if, for every recorded boundary, it starts at or right of it or ends
            // at or left of it; with no boundaries yet All returns true, so the first label, the
            // minimum, is always drawn.
            bool fitsWithoutOverlap = beginEnds.All(boundary => num >= boundary || (num + label.ft.Width) <= boundary);
            // Padding of 3 on each side is recorded even when the label is not drawn, so a skipped
            // label still blocks later ones.
            beginEnds.Add(num - 3);
            beginEnds.Add(num + label.ft.Width + 3);
            
            if (fitsWithoutOverlap)
            {
                double x = mapping.ValueToPosition(label.value) * width;
                // Text is centred on the tick and rests on the bottom of the strip; the tick line
                // runs from the top down to 2 units above the text.
                dc.DrawText(label.ft,
                    new Point(x - (label.ft.Width / 2), height-label.ft.Height));
                dc.DrawLine(p, new Point(x, 0), new Point(x, height-label.ft.Height-2));
            }
          }

        }


        public static void DrawVertical(DrawingContext dc, PositionMapping mapping, int count, double width, double height, string format)
        {
          List<GridLabel> gridLabels = new List<GridLabel>();
          // count - 1 equal gaps give count labels including both ends; count 1 gives an infinite
          // step and only the two ends, and count 0 or less makes step negative so the while loop
          // below never ends.
          double step = (mapping.Maximum - mapping.Minimum) / (count - 1);
          gridLabels.Add(new GridLabel(mapping.Minimum, format, false));
          gridLabels.Add(new GridLabel(mapping.Maximum, format, false));
          double value = mapping.Minimum + step;
          while (value < mapping.Maximum)
          {
            gridLabels.Add(new GridLabel(value, format, false));
            value += step;
          }
          // The widest label sets the right edge that all labels align to; the extra 0 keeps Max
          // from throwing on an empty sequence.
          double textWidth = gridLabels.Select(label => label.ft.Width).Concat(new[] { 0.0 }).Max();


          Pen p = new Pen(new SolidColorBrush(Color.FromArgb(255, 0xC8, 0xC8, 0xC8)), 0.5);
          p.Freeze();

          foreach (GridLabel label in gridLabels)
          {
            double x = textWidth - label.ft.Width;
            // Position is flipped so the maximum sits at the top: with height 240, a value whose
            // ValueToPosition is 0.75 lands at y = 60.
            double y = (1 - mapping.ValueToPosition(label.value)) * height;
            dc.DrawText(label.ft,
                new Point(x, y - label.ft.Height / 2));
            // The guide line starts 3 units right of the widest label and runs to the strip's
            // right edge.
            dc.DrawLine(p, new Point(textWidth+3, y), new Point(width, y));
          }
        }

        public static void DrawGrid(DrawingContext dc, double width, double height, XYMapping mapping)
        {
          // Eight divisions each way; the log X branch does not use hCount.
          DrawGrid(dc, 8, 8, width, height, mapping);
        }

        public static void DrawGrid(DrawingContext dc, int hCount, int vCount, double width, double height, XYMapping mapping)
        {
          // Only a LinearMapping Y axis gets horizontal lines; they start at Minimum and stop
          // before Maximum, so -20..20 with vCount 8 gives lines at -20, -15, ... , 15.
          if (mapping.Y is LinearMapping)
          {
            for (double y = mapping.Y.Minimum; y < mapping.Y.Maximum;
              y += ((mapping.Y.Maximum - mapping.Y.Minimum) / vCount))
            {
              double yPos = mapping.Y.ValueToPosition(y) * height;
              // The exact comparison hits here because -20 plus multiples of 5 is exact in binary
              // floating point; ranges whose steps never land exactly on 0 get no origin line.
              if (y == 0)
              {
                dc.DrawLine(OriginGridPen, new Point(0, yPos), new Point(width, yPos));
              }
              else
              {
                dc.DrawLine(GridPen, new Point(0, yPos), new Point(width, yPos));
              }

            }
          }

          if (mapping.X is LinearMapping)
          {
            for (double x = mapping.X.Minimum; x < mapping.X.Maximum;
              x += ((mapping.X.Maximum - mapping.X.Minimum) / hCount))
            {
              double xPos = mapping.X.ValueToPosition(x) * width;
              dc.DrawLine(GridPen, new Point(xPos, 0), new Point(xPos, height));
            }
          }
          else
          {
            // Any X mapping other than LinearMapping is treated as base-10 logarithmic; lastValue
            // always equals high, so each pass draws high times 1 through 9, for example 100, 200,
            // ... , 900.
            double lastValue = 10;
            for (double high = 10; high < mapping.X.Maximum; high *= 10)
            {
              for (double low = 0; low < 9; low += 1)
              {
                double xPos = mapping.X.ValueToPosition(high + ((low) * lastValue)) * width;
                // Lines exactly on either panel edge or outside it are skipped; low 0 marks each
                // decade start, drawn with the heavier major pen.
                if (xPos > 0 && xPos < width)
                {
                  if (low == 0)
                  {
                    dc.DrawLine(MajorGridPen, new Point(xPos, 0), new Point(xPos, height));
                  }
                  else
                  {
                    dc.DrawLine(GridPen, new Point(xPos, 0), new Point(xPos, height));
                  }
                }
              }

              lastValue = lastValue * 10;
            }
          }
        }
    }
}
