/*
 * Two one-way WPF value converters. One turns a double into a rotate-then-translate transform, and
 * the other turns a Color into a radial gradient brush; ConvertBack throws for both.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    public class RangeIndicatorLightPositionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {

            // Null gives offset 0; any other value must be a boxed double or the cast throws. The
            // RotateTransform keeps angle 0, so only the vertical shift by offset takes effect.
            double offset = 0;
            if (value != null)
                offset = (double)value;
            TransformGroup tg = new TransformGroup();
            RotateTransform rt = new RotateTransform();
            TranslateTransform ts = new TranslateTransform();
            ts.Y = offset;
            tg.Children.Add(rt);
            tg.Children.Add(ts);
            return tg;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class BackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            Color color = (Color)value;
            RadialGradientBrush brush = new RadialGradientBrush();
            GradientStop gradientStop1 = new GradientStop();
            gradientStop1.Offset = 0.982;
            gradientStop1.Color = color;
            // This stop keeps the default offset 0, so the brush runs from fixed gray at the
            // center to the given color at 0.982 of the radius.
            GradientStop gradientStop2 = new GradientStop();
            gradientStop2.Color = Color.FromArgb(255, 175, 178, 176);
            brush.GradientStops.Add(gradientStop1);
            brush.GradientStops.Add(gradientStop2);
            return brush;

        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
