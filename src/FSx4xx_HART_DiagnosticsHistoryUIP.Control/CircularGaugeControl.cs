/*
 * Draws a gauge dial onto one canvas that is the control's content. Changing CurrentValue,
 * MinValue or MaxValue calls SetGaugeScale, which redraws only once _CanApplyScale is set. A
 * redraw clears the canvas, then draws the range ring, the scale ticks and labels, and the pointer
 * with its value text. Angles are in degrees, clockwise from 3 o'clock. Derived gauges can
 * override DrawRangeIndicator and draw a second ring with DrawExternalSegment and
 * _ArcRadius3/_ArcRadius4. The plain CLR settings below do not trigger a redraw, so call
 * SetGaugeScale after changing them.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    /// <summary>
    /// Circular gauge of the Gauge control: a dial from MinValue to MaxValue over ScaleSweepAngle degrees, starting
    /// at ScaleStartAngle, with a range indicator ring (below, within and above the optimal range), a scale with
    /// labels, a pointer at CurrentValue and the value as text. Derived gauges draw their own range indicator.
    /// </summary>
    public class CircularGaugeControl : UserControl
    {
        /// <summary>
        /// Defaults are 0, 0 and 100. Setting any of these three redraws through
        /// OnGaugePropertyChanged, even while the other limits are still being assigned.
        /// </summary>
        public static readonly DependencyProperty CurrentValueProperty = DependencyProperty.Register("CurrentValue", typeof(double), typeof(CircularGaugeControl), new PropertyMetadata(0.0, OnGaugePropertyChanged));
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(double), typeof(CircularGaugeControl), new PropertyMetadata(0.0, OnGaugePropertyChanged));
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(double), typeof(CircularGaugeControl), new PropertyMetadata(100.0, OnGaugePropertyChanged));

        /// <summary>Set once the limits are known; until then SetGaugeScale draws nothing.</summary>
        public bool _CanApplyScale;

        /// <summary>
        /// Outer and inner radius of the main ring, which DrawRangeIndicator sets before
        /// DrawSegment uses them.
        /// </summary>
        protected double _ArcRadius1;
        protected double _ArcRadius2;
        /// <summary>
        /// Outer and inner radius used by DrawExternalSegment. This class never assigns them, so a
        /// derived gauge must set them before it draws external bands.
        /// </summary>
        protected double _ArcRadius3;
        protected double _ArcRadius4;

        private readonly Canvas _Canvas = new Canvas();

        public CircularGaugeControl()
        {
            Radius = 100;
            // With a start of 135 and a sweep of 270, the dial runs from lower left, clockwise
            // over the top, to lower right (405, which is the same as 45).
            ScaleStartAngle = 135;
            ScaleSweepAngle = 270;
            MajorDivisionsCount = 10;
            RangeIndicatorRadius = 70;
            RangeIndicatorThickness = 8;
            RangeExternalIndicatorRadius = 80;
            RangeExternalIndicatorThickness = 5;
            BelowOptimalRangeColor = Colors.Yellow;
            OptimalRangeColor = Colors.Green;
            AboveOptimalRangeColor = Colors.Red;
            BelowExternalOptimalRangeColor = Colors.Yellow;
            OptimalExternalRangeColor = Colors.Green;
            AboveExternalOptimalRangeColor = Colors.Red;
            DialTextColor = Colors.Black;
            // The canvas is sized from Radius only here. A later change to Radius moves the centre
            // used by GetCircumferencePoint but does not resize the canvas.
            _Canvas.Width = _Canvas.Height = 2 * Radius;
            Content = _Canvas;
        }

        public double CurrentValue
        {
            get { return (double)GetValue(CurrentValueProperty); }
            set { SetValue(CurrentValueProperty, value); }
        }

        public double MinValue
        {
            get { return (double)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public double MaxValue
        {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public double Radius { get; set; }
        public double ScaleStartAngle { get; set; }
        public double ScaleSweepAngle { get; set; }
        public int MajorDivisionsCount { get; set; }
        public double OptimalRangeStartValue { get; set; }
        public double OptimalRangeEndValue { get; set; }
        public double RangeIndicatorRadius { get; set; }
        public double RangeIndicatorThickness { get; set; }
        public double RangeExternalIndicatorRadius { get; set; }
        public double RangeExternalIndicatorThickness { get; set; }
        public Color BelowOptimalRangeColor { get; set; }
        public Color OptimalRangeColor { get; set; }
        public Color AboveOptimalRangeColor { get; set; }
        public Color BelowExternalOptimalRangeColor { get; set; }
        public Color OptimalExternalRangeColor { get; set; }
        public Color AboveExternalOptimalRangeColor { get; set; }
        public Color DialTextColor { get; set; }

        /// <summary>While set, the value text shows that a reading is awaited.</summary>
        public bool IsWaitingForCallback { get; set; }

        /// <summary>Whether the limits are fixed by the definition rather than read from the device.</summary>
        public bool IsFixedLimit { get; set; }

        /// <summary>Draws the dial for the current limits, once they are known.</summary>
        public void SetGaugeScale()
        {
            // Until the limits are known, property changes leave the canvas as it is, not cleared.
            if (!_CanApplyScale)
                return;
            Redraw();
        }

        private static void OnGaugePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CircularGaugeControl)?.SetGaugeScale();
        }

        private void Redraw()
        {
            _Canvas.Children.Clear();
            // An empty or inverted range leaves the canvas blank and keeps GetAngle from dividing
            // by zero.
            if (MaxValue <= MinValue)
                return;
            DrawRangeIndicator();
            DrawScale();
            DrawPointer();
        }

        /// <summary>The angle of a value on the dial, in degrees.</summary>
        protected double GetAngle(double value)
        {
            // Values are clamped to the limits. With limits 0 to 100 and the default angles, 50
            // gives 135 + 50 × 270 / 100 = 270 (the top), and 150 is clamped to 100 and gives 405.
            double clamped = Math.Max(MinValue, Math.Min(MaxValue, value));
            return ScaleStartAngle + (clamped - MinValue) * ScaleSweepAngle / (MaxValue - MinValue);
        }

        /// <summary>The point at the angle (degrees, clockwise from 3 o'clock) and distance from the centre.</summary>
        protected Point GetCircumferencePoint(double angle, double radius)
        {
            double radians = angle * Math.PI / 180;
            // WPF's y axis points down, so a growing angle turns clockwise. With Radius 100, an
            // angle of 270 and a radius of 70 give the point (100, 30).
            return new Point(Radius + radius * Math.Cos(radians), Radius + radius * Math.Sin(radians));
        }

        /// <summary>Draws the optimal range ring: below, within and above the optimal range.</summary>
        protected virtual void DrawRangeIndicator()
        {
            // By default the ring spans radii 70 to 78.
            _ArcRadius1 = RangeIndicatorRadius + RangeIndicatorThickness;
            _ArcRadius2 = RangeIndicatorRadius;
            double start = ScaleStartAngle;
            // Both optimal bounds are clamped by GetAngle. If both are left at 0 with MinValue 0,
            // the below and optimal bands have zero width and the whole dial shows
            // AboveOptimalRangeColor.
            double optimalStart = GetAngle(OptimalRangeStartValue);
            double optimalEnd = GetAngle(OptimalRangeEndValue);
            double end = ScaleStartAngle + ScaleSweepAngle;
            DrawBand(start, optimalStart, BelowOptimalRangeColor, false);
            DrawBand(optimalStart, optimalEnd, OptimalRangeColor, false);
            DrawBand(optimalEnd, end, AboveOptimalRangeColor, false);
        }

        private void DrawBand(double fromAngle, double toAngle, Color color, bool external)
        {
            double outer = external ? _ArcRadius3 : _ArcRadius1;
            double inner = external ? _ArcRadius4 : _ArcRadius2;
            // An arc between two points is ambiguous, so bands wider than 180 degrees need the
            // large-arc flag. The default full sweep from 135 to 405 is 270 degrees and sets it.
            bool isLargeArc = Math.Abs(toAngle - fromAngle) > 180.0;
            // Points are passed in the order outer start, inner start, inner end, outer end, which
            // is the order AddSegment traces.
            DrawSegment(GetCircumferencePoint(fromAngle, outer), GetCircumferencePoint(fromAngle, inner),
                GetCircumferencePoint(toAngle, inner), GetCircumferencePoint(toAngle, outer), isLargeArc, color);
        }

        /// <summary>Fills the ring segment from the start edge (p1 outer, p2 inner) to the end edge (p3 inner, p4 outer).</summary>
        protected void DrawSegment(Point p1, Point p2, Point p3, Point p4, bool isLargeArc, Color color)
        {
            AddSegment(p1, p2, p3, p4, isLargeArc, color, _ArcRadius1, _ArcRadius2);
        }

        protected void DrawExternalSegment(Point p1, Point p2, Point p3, Point p4, bool isLargeArc, Color color)
        {
            AddSegment(p1, p2, p3, p4, isLargeArc, color, _ArcRadius3, _ArcRadius4);
        }

        private void AddSegment(Point p1, Point p2, Point p3, Point p4, bool isLargeArc, Color color, double outer, double inner)
        {
            var figure = new PathFigure { StartPoint = p1, IsClosed = true };
            figure.Segments.Add(new LineSegment(p2, true));
            // The figure traces the inner arc clockwise to the end edge, crosses out, and returns
            // along the outer arc counterclockwise, closing an annular segment. Equal sizes make
            // both arcs circular.
            figure.Segments.Add(new ArcSegment(p3, new Size(inner, inner), 0, isLargeArc, SweepDirection.Clockwise, true));
            figure.Segments.Add(new LineSegment(p4, true));
            figure.Segments.Add(new ArcSegment(p1, new Size(outer, outer), 0, isLargeArc, SweepDirection.Counterclockwise, true));
            var geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            _Canvas.Children.Add(new Path { Data = geometry, Fill = new SolidColorBrush(color) });
        }

        private void DrawScale()
        {
            // Labels sit 15 inside the ring (55 by default), and ticks run from 66 to 70.
            double labelRadius = RangeIndicatorRadius - 15;
            for (int i = 0; i <= MajorDivisionsCount; i++)
            {
                // MajorDivisionsCount divisions give one more tick than divisions. With 10
                // divisions over 0 to 100, the labels are 0, 10, … 100.
                double value = MinValue + i * (MaxValue - MinValue) / MajorDivisionsCount;
                double angle = GetAngle(value);
                Point from = GetCircumferencePoint(angle, RangeIndicatorRadius - 4);
                Point to = GetCircumferencePoint(angle, RangeIndicatorRadius);
                _Canvas.Children.Add(new Line { X1 = from.X, Y1 = from.Y, X2 = to.X, Y2 = to.Y, Stroke = new SolidColorBrush(DialTextColor) });
                // Labels show up to two decimals and use the current culture's separator.
                var label = new TextBlock { Text = value.ToString("0.##", CultureInfo.CurrentCulture), FontSize = 9, Foreground = new SolidColorBrush(DialTextColor) };
                Point position = GetCircumferencePoint(angle, labelRadius);
                // These offsets shift the label's top-left corner so the text sits roughly around
                // the point.
                Canvas.SetLeft(label, position.X - 10);
                Canvas.SetTop(label, position.Y - 6);
                _Canvas.Children.Add(label);
            }
        }

        private void DrawPointer()
        {
            // A NaN value or a pending reading shows no pointer and the text "---".
            bool hasValue = !double.IsNaN(CurrentValue) && !IsWaitingForCallback;
            if (hasValue)
            {
                // The tip stops 5 inside the ring's inner edge.
                Point tip = GetCircumferencePoint(GetAngle(CurrentValue), RangeIndicatorRadius - 5);
                _Canvas.Children.Add(new Line { X1 = Radius, Y1 = Radius, X2 = tip.X, Y2 = tip.Y, Stroke = Brushes.Black, StrokeThickness = 3 });
            }
            var text = new TextBlock { Text = hasValue ? CurrentValue.ToString("0.###", CultureInfo.CurrentCulture) : "---", FontWeight = System.Windows.FontWeights.Bold, Foreground = new SolidColorBrush(DialTextColor) };
            Canvas.SetLeft(text, Radius - 15);
            // The value text is drawn 30 below the centre.
            Canvas.SetTop(text, Radius + 30);
            _Canvas.Children.Add(text);
        }
    }
}
