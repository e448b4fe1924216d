/*
 * Extends the circular gauge with a second, outer ring of colored bands around the inner
 * optimal-range ring. The start and end of a low band and a high band are dependency properties.
 * Their change callbacks raise start values to MinValue and cap end values at MaxValue.
 * DrawRangeIndicator turns these four values, plus the base's optimal start and end, into angles
 * along the scale. It then draws three inner segments with DrawSegment and six outer segments with
 * DrawExternalSegment, each colored by a property of this class or the base.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    internal class ColorBandCircularGaugeControl : CircularGaugeControl
    {
        /// <summary>
        /// The four band limits default to 0, since the metadata gives only a change callback.
        /// Their callbacks clamp only against the MinValue and MaxValue current at the moment of
        /// the change.
        /// </summary>
        public static readonly DependencyProperty LowOptimalRangeStartValueProperty = DependencyProperty.Register("LowOptimalRangeStartValue", typeof(double), typeof(ColorBandCircularGaugeControl), new PropertyMetadata(OnLowOptimalRangeStartValuePropertyChanged));
        public static readonly DependencyProperty LowOptimalRangeEndValueProperty = DependencyProperty.Register("LowOptimalRangeEndValue", typeof(double), typeof(ColorBandCircularGaugeControl), new PropertyMetadata(OnLowOptimalRangeEndValuePropertyChanged));
        public static readonly DependencyProperty HighOptimalRangeStartValueProperty = DependencyProperty.Register("HighOptimalRangeStartValue", typeof(double), typeof(ColorBandCircularGaugeControl), new PropertyMetadata(OnHighOptimalRangeStartValuePropertyChanged));
        public static readonly DependencyProperty HighOptimalRangeEndValueProperty = DependencyProperty.Register("HighOptimalRangeEndValue", typeof(double), typeof(ColorBandCircularGaugeControl), new PropertyMetadata(OnHighOptimalRangeEndValuePropertyChanged));

        /// <summary>
        /// With no metadata, an unset color is default(Color): every channel is 0, so it is fully
        /// transparent.
        /// </summary>
        public static readonly DependencyProperty LowOptimalRangeColorProperty = DependencyProperty.Register("LowOptimalRangeColor", typeof(System.Windows.Media.Color), typeof(ColorBandCircularGaugeControl), null);
        public static readonly DependencyProperty HighOptimalRangeColorProperty = DependencyProperty.Register("HighOptimalRangeColor", typeof(System.Windows.Media.Color), typeof(ColorBandCircularGaugeControl), null);
        public static readonly DependencyProperty HighLimitRangeColorProperty = DependencyProperty.Register("HighLimitRangeColor", typeof(System.Windows.Media.Color), typeof(ColorBandCircularGaugeControl), null);

        public double LowOptimalRangeStartValue
        {
            get { return (double)GetValue(LowOptimalRangeStartValueProperty); }
            set { SetValue(LowOptimalRangeStartValueProperty, value); }
        }

        public double LowOptimalRangeEndValue
        {
            get { return (double)GetValue(LowOptimalRangeEndValueProperty); }
            set { SetValue(LowOptimalRangeEndValueProperty, value); }
        }

        public double HighOptimalRangeStartValue
        {
            get { return (double)GetValue(HighOptimalRangeStartValueProperty); }
            set { SetValue(HighOptimalRangeStartValueProperty, value); }
        }

        public double HighOptimalRangeEndValue
        {
            get { return (double)GetValue(HighOptimalRangeEndValueProperty); }
            set { SetValue(HighOptimalRangeEndValueProperty, value); }
        }

        public System.Windows.Media.Color LowOptimalRangeColor
        {
            get { return (System.Windows.Media.Color)GetValue(LowOptimalRangeColorProperty); }
            set { SetValue(LowOptimalRangeColorProperty, value); }
        }

        public System.Windows.Media.Color HighOptimalRangeColor
        {
            get { return (System.Windows.Media.Color)GetValue(HighOptimalRangeColorProperty); }
            set { SetValue(HighOptimalRangeColorProperty, value); }
        }

        public System.Windows.Media.Color HighLimitRangeColor
        {
            get { return (System.Windows.Media.Color)GetValue(HighLimitRangeColorProperty); }
            set { SetValue(HighLimitRangeColorProperty, value); }
        }

        public ColorBandCircularGaugeControl() : base()
        {
            
        }

        /// <summary>
        /// Maps each value v to an angle: (v - MinValue) times the degrees per unit, added to
        /// ScaleStartAngle. Requires MaxValue greater than MinValue; equal values make the per-unit
        /// angle infinite.
        /// </summary>
        protected override void DrawRangeIndicator()
        {
            // Degrees per unit of value: a 270 degree sweep over a scale from 0 to 100 gives 2.7.
            double singleValueAngle = ScaleSweepAngle / (MaxValue - MinValue);            

            double lowOptimalRangeEndAngle;
            double lowOptimalRangeStartAngle;

            double optimalRangeStartAngle;
            double optimalRangeEndAngle;

            double highOptimalRangeStartAngle;
            double highOptimalRangeEndAngle;

            // For a negative v at or above MinValue, |MinValue + |v|| equals v - MinValue, so this
            // branch matches the other one. With MinValue -50 and sweep 2.7 per unit, v = -20
            // gives |-50 + 20| * 2.7 = 81, the same as (-20 + 50) * 2.7. A negative v below
            // MinValue instead lands |v - MinValue| units after the start.
            if (LowOptimalRangeStartValue < 0)
            {
                double value1 = MinValue + Math.Abs(LowOptimalRangeStartValue);
                lowOptimalRangeStartAngle = Math.Abs(value1 * singleValueAngle);
            }
            else
            {
                // Every value is offset by MinValue, so a value equal to MaxValue lands at the end
                // of the sweep.
                double value2 = LowOptimalRangeStartValue == MaxValue ? MaxValue - MinValue : LowOptimalRangeStartValue - MinValue;
                lowOptimalRangeStartAngle = value2 * singleValueAngle;
            }
            // Angles are absolute: with ScaleStartAngle 135, an offset of 108 gives 243.
            double _LowOptimalRangeStartAngle = ScaleStartAngle + lowOptimalRangeStartAngle;

            if (LowOptimalRangeEndValue < 0)
            {
                double value1 = MinValue + Math.Abs(LowOptimalRangeEndValue);
                lowOptimalRangeEndAngle = Math.Abs(value1 * singleValueAngle);
            }
            else
            {
                double value2 = LowOptimalRangeEndValue == MaxValue ? MaxValue - MinValue : LowOptimalRangeEndValue - MinValue;
                lowOptimalRangeEndAngle = value2 * singleValueAngle;
            }
            double _LowOptimalRangeEndAngle = ScaleStartAngle + lowOptimalRangeEndAngle;

            
             
            // The base's optimal range is converted the same way. It splits the inner ring and
            // also bounds the middle bands of the outer ring.
            if (OptimalRangeStartValue < 0)
            {
                double value1 = MinValue + Math.Abs(OptimalRangeStartValue);
                optimalRangeStartAngle = Math.Abs(value1 * singleValueAngle);
            }
            else
            {
                double value2 = OptimalRangeStartValue == MaxValue ? MaxValue - MinValue : OptimalRangeStartValue - MinValue;
                optimalRangeStartAngle = value2 * singleValueAngle;
            }
            double _OptimalRangeStartAngle = ScaleStartAngle + optimalRangeStartAngle;

            if (OptimalRangeEndValue < 0)
            {
                double value1 = MinValue + Math.Abs(OptimalRangeEndValue);
                optimalRangeEndAngle = Math.Abs(value1 * singleValueAngle);
            }
            else
            {
                double value2 = OptimalRangeEndValue == MaxValue ? MaxValue - MinValue : OptimalRangeEndValue - MinValue;
                optimalRangeEndAngle = value2 * singleValueAngle;
            }
            double _OptimalRangeEndAngle = ScaleStartAngle + optimalRangeEndAngle;

 

            if (HighOptimalRangeStartValue < 0)
            {
                double value1 = MinValue + Math.Abs(HighOptimalRangeStartValue);
                highOptimalRangeStartAngle = Math.Abs(value1 * singleValueAngle);
            }
            else
            {
                double value2 = HighOptimalRangeStartValue == MaxValue ? MaxValue - MinValue : HighOptimalRangeStartValue - MinValue;
                highOptimalRangeStartAngle = value2 * singleValueAngle;
            }
            double _HighOptimalRangeStartAngle = ScaleStartAngle + highOptimalRangeStartAngle;

            if (HighOptimalRangeEndValue < 0)
            {
                double value1 = MinValue + Math.Abs(HighOptimalRangeEndValue);
                highOptimalRangeEndAngle = Math.Abs(value1 * singleValueAngle);
            }
            else
            {
                double value2 = HighOptimalRangeEndValue == MaxValue ? MaxValue - MinValue : HighOptimalRangeEndValue - MinValue;
                highOptimalRangeEndAngle = value2 * singleValueAngle;
            }
            double _HighOptimalRangeEndAngle = ScaleStartAngle + highOptimalRangeEndAngle;

 
            // Inner ring radii: _ArcRadius1 is the outer edge and _ArcRadius2 the inner edge.
            // _ArcRadius3 and _ArcRadius4 are the same pair for the external ring. All four are
            // set here, before any segment is drawn.
            _ArcRadius1 = (RangeIndicatorRadius + RangeIndicatorThickness);
            _ArcRadius2 = RangeIndicatorRadius;

            _ArcRadius3 = RangeExternalIndicatorRadius + RangeExternalIndicatorThickness;
            _ArcRadius4 = RangeExternalIndicatorRadius;

            // Scale end angle, for example 135 + 270 = 405.
            double endAngle = ScaleStartAngle + ScaleSweepAngle;

            // Each segment gets four points in this order: outer edge at the start angle, inner
            // edge at the start angle, inner edge at the end angle, outer edge at the end angle.
            Point startArc1Point11 = GetCircumferencePoint(ScaleStartAngle, (_ArcRadius1));
            Point startArc1Point12 = GetCircumferencePoint(ScaleStartAngle, (_ArcRadius2));

            Point startArc1Point21 = GetCircumferencePoint(_OptimalRangeStartAngle, (_ArcRadius2));
            Point startArc1Point22 = GetCircumferencePoint(_OptimalRangeStartAngle, (_ArcRadius1));

            // The flag is true only for spans over 180 degrees: a span of 200 gives true, 180
            // gives false. It uses the absolute difference, so reversed limits still yield a
            // positive span.
            var isLargeArc = Math.Abs(_OptimalRangeStartAngle - ScaleStartAngle) > 180.0;

            // First inner band, from scale start to optimal start.
            DrawSegment(startArc1Point11, startArc1Point12, startArc1Point21, startArc1Point22, isLargeArc, BelowOptimalRangeColor);



            // Middle inner band, from optimal start to optimal end. The third band runs from
            // optimal end to the scale end, so the inner ring covers the whole sweep.
            Point rangeArc1Point11 = GetCircumferencePoint(_OptimalRangeStartAngle, _ArcRadius1);
            Point rangeArc1Point12 = GetCircumferencePoint(_OptimalRangeStartAngle, _ArcRadius2);

            Point rangeArc1Point21 = GetCircumferencePoint(_OptimalRangeEndAngle, _ArcRadius2);
            Point rangeArc1Point22 = GetCircumferencePoint(_OptimalRangeEndAngle, _ArcRadius1);

            var isLargeArc1 = Math.Abs(_OptimalRangeEndAngle - _OptimalRangeStartAngle) > 180.0;

            DrawSegment(rangeArc1Point11, rangeArc1Point12, rangeArc1Point21, rangeArc1Point22, isLargeArc1, OptimalRangeColor);



            Point endArc1Point11 = GetCircumferencePoint(_OptimalRangeEndAngle, _ArcRadius1);
            Point endArc1Point12 = GetCircumferencePoint(_OptimalRangeEndAngle, _ArcRadius2);

            Point endArc1Point21 = GetCircumferencePoint(endAngle, _ArcRadius2);
            Point endArc1Point22 = GetCircumferencePoint(endAngle, _ArcRadius1);

            var isLargeArc2 = Math.Abs(endAngle - _OptimalRangeEndAngle) > 180.0;

            DrawSegment(endArc1Point11, endArc1Point12, endArc1Point21, endArc1Point22, isLargeArc2, AboveOptimalRangeColor);

            
            // The outer ring runs from scale start through low start, low end, optimal start,
            // optimal end and high start to high end, with one band per gap. Bands join edge to
            // edge only when these values ascend in that order. Nothing past the high end angle is
            // drawn on this ring.
            Point startArc2Point11 = GetCircumferencePoint(ScaleStartAngle, _ArcRadius3);
            Point startArc2Point12 = GetCircumferencePoint(ScaleStartAngle, _ArcRadius4);

            Point startArc2Point21 = GetCircumferencePoint(_LowOptimalRangeStartAngle, _ArcRadius4);
            Point startArc2Point22 = GetCircumferencePoint(_LowOptimalRangeStartAngle, _ArcRadius3);

            var isLargeArc3 = Math.Abs(_LowOptimalRangeStartAngle - ScaleStartAngle) > 180.0;

            DrawExternalSegment(startArc2Point11, startArc2Point12, startArc2Point21, startArc2Point22, isLargeArc3, BelowExternalOptimalRangeColor);



            Point rangeArc2Point11 = GetCircumferencePoint(_LowOptimalRangeStartAngle, _ArcRadius3);
            Point rangeArc2Point12 = GetCircumferencePoint(_LowOptimalRangeStartAngle, _ArcRadius4);

            Point rangeArc2Point21 = GetCircumferencePoint(_LowOptimalRangeEndAngle, _ArcRadius4);
            Point rangeArc2Point22 = GetCircumferencePoint(_LowOptimalRangeEndAngle, _ArcRadius3);

            var isLargeArc4 = Math.Abs(_LowOptimalRangeEndAngle - _LowOptimalRangeStartAngle) > 180.0;

            DrawExternalSegment(rangeArc2Point11, rangeArc2Point12, rangeArc2Point21, rangeArc2Point22, isLargeArc4, LowOptimalRangeColor);



            Point rangeArc3Point11 = GetCircumferencePoint(_LowOptimalRangeEndAngle, _ArcRadius3);
            Point rangeArc3Point12 = GetCircumferencePoint(_LowOptimalRangeEndAngle, _ArcRadius4);

            Point rangeArc3Point21 = GetCircumferencePoint(_OptimalRangeStartAngle, _ArcRadius4);
            Point rangeArc3Point22 = GetCircumferencePoint(_OptimalRangeStartAngle, _ArcRadius3);

            var isLargeArc5 = Math.Abs(_OptimalRangeStartAngle - _LowOptimalRangeEndAngle) > 180.0;

            DrawExternalSegment(rangeArc3Point11, rangeArc3Point12, rangeArc3Point21, rangeArc3Point22, isLargeArc5, OptimalExternalRangeColor);



            // Over the inner optimal span the outer ring uses HighOptimalRangeColor.
            // OptimalExternalRangeColor colors the earlier gap between low end and optimal start.
            Point rangeArc4Point11 = GetCircumferencePoint(_OptimalRangeStartAngle, _ArcRadius3);
            Point rangeArc4Point12 = GetCircumferencePoint(_OptimalRangeStartAngle, _ArcRadius4);

            Point rangeArc4Point21 = GetCircumferencePoint(_OptimalRangeEndAngle, _ArcRadius4);
            Point rangeArc4Point22 = GetCircumferencePoint(_OptimalRangeEndAngle, _ArcRadius3);

            var isLargeArc6 = Math.Abs(_OptimalRangeEndAngle - _OptimalRangeStartAngle) > 180.0;

            DrawExternalSegment(rangeArc4Point11, rangeArc4Point12, rangeArc4Point21, rangeArc4Point22, isLargeArc6, HighOptimalRangeColor);



            Point rangeArc5Point11 = GetCircumferencePoint(_OptimalRangeEndAngle, _ArcRadius3);
            Point rangeArc5Point12 = GetCircumferencePoint(_OptimalRangeEndAngle, _ArcRadius4);

            Point rangeArc5Point21 = GetCircumferencePoint(_HighOptimalRangeStartAngle, _ArcRadius4);
            Point rangeArc5Point22 = GetCircumferencePoint(_HighOptimalRangeStartAngle, _ArcRadius3);

            var isLargeArc7 = Math.Abs(_HighOptimalRangeStartAngle - _OptimalRangeEndAngle) > 180.0;

            DrawExternalSegment(rangeArc5Point11, rangeArc5Point12, rangeArc5Point21, rangeArc5Point22, isLargeArc7, AboveExternalOptimalRangeColor);



            // Last outer band, from high start to high end, in HighLimitRangeColor.
            Point endArc2Point11 = GetCircumferencePoint(_HighOptimalRangeStartAngle, _ArcRadius3);
            Point endArc2Point12 = GetCircumferencePoint(_HighOptimalRangeStartAngle, _ArcRadius4);

            Point endArc2Point21 = GetCircumferencePoint(_HighOptimalRangeEndAngle, _ArcRadius4);
            Point endArc2Point22 = GetCircumferencePoint(_HighOptimalRangeEndAngle, _ArcRadius3);

            var isLargeArc8 = Math.Abs(_HighOptimalRangeEndAngle - _HighOptimalRangeStartAngle) > 180.0;

            DrawExternalSegment(endArc2Point11, endArc2Point12, endArc2Point21, endArc2Point22, isLargeArc8, HighLimitRangeColor);
        }

        /// <summary>
        /// Parses the value's text with the current culture. When parsing fails the result stays 0,
        /// so such a value is compared as 0.
        /// </summary>
        private static double ConvertToDouble(object item)
        {
            double result;
            double.TryParse(item.ToString(), out result);

            return result;
        }

        /// <summary>
        /// Caps the low band end at MaxValue: with MaxValue 100, setting 120 stores 100. Setting
        /// the property here raises this callback again with MaxValue, which passes the test, so
        /// the recursion stops after one step. No lower bound is applied.
        /// </summary>
        private static void OnLowOptimalRangeEndValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gaugeControl = d as ColorBandCircularGaugeControl;
            if (gaugeControl != null)
            { 
                if (ConvertToDouble(e.NewValue) > gaugeControl.MaxValue)
                {
                    gaugeControl.LowOptimalRangeEndValue = gaugeControl.MaxValue;
                }                 
             
            }
        }

        /// <summary>
        /// Raises the low band start to MinValue when it is below it; values above MaxValue are
        /// kept as given.
        /// </summary>
        private static void OnLowOptimalRangeStartValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gaugeControl = d as ColorBandCircularGaugeControl;

            if (gaugeControl != null)
            { 
                if (ConvertToDouble(e.NewValue) < gaugeControl.MinValue)
                {
                    gaugeControl.LowOptimalRangeStartValue = gaugeControl.MinValue;
                }                
                
            }
        }

        /// <summary>
        /// Same upper clamp as the low band end, applied to the high band end.
        /// </summary>
        private static void OnHighOptimalRangeEndValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gaugeControl = d as ColorBandCircularGaugeControl;

            if (gaugeControl != null)
            { 
                if (ConvertToDouble(e.NewValue) > gaugeControl.MaxValue)
                {
                    gaugeControl.HighOptimalRangeEndValue = gaugeControl.MaxValue;
                }                 
             
            }
        }

        /// <summary>
        /// Same lower clamp as the low band start, applied to the high band start.
        /// </summary>
        private static void OnHighOptimalRangeStartValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gaugeControl = d as ColorBandCircularGaugeControl;

            if (gaugeControl != null)
            { 
                if (ConvertToDouble(e.NewValue) < gaugeControl.MinValue)
                {
                    gaugeControl.HighOptimalRangeStartValue = gaugeControl.MinValue;
                }                 
            
            }
        }
    }

}
