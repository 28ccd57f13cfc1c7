// Stand-in for LiveCharts.Wpf.AngularGauge (the LiveCharts.Wpf 0.9.x chart library, which no
// registry serves for this build). It keeps only the members the client sets: Value, FromValue,
// ToValue, LabelsStep and TicksStep. It draws the value plainly as a bar filled from FromValue to
// ToValue with the figures written beside it; the labels and ticks steps are stored, not drawn.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LiveCharts.Wpf
{
    public class AngularGauge : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(double), typeof(AngularGauge),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty FromValueProperty = DependencyProperty.Register(
            "FromValue", typeof(double), typeof(AngularGauge),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ToValueProperty = DependencyProperty.Register(
            "ToValue", typeof(double), typeof(AngularGauge),
            new FrameworkPropertyMetadata(100d, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty LabelsStepProperty = DependencyProperty.Register(
            "LabelsStep", typeof(double), typeof(AngularGauge),
            new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty TicksStepProperty = DependencyProperty.Register(
            "TicksStep", typeof(double), typeof(AngularGauge),
            new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsRender));

        public AngularGauge()
        {
            MinHeight = 30;
            MinWidth = 60;
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double FromValue
        {
            get { return (double)GetValue(FromValueProperty); }
            set { SetValue(FromValueProperty, value); }
        }

        public double ToValue
        {
            get { return (double)GetValue(ToValueProperty); }
            set { SetValue(ToValueProperty, value); }
        }

        public double LabelsStep
        {
            get { return (double)GetValue(LabelsStepProperty); }
            set { SetValue(LabelsStepProperty, value); }
        }

        public double TicksStep
        {
            get { return (double)GetValue(TicksStepProperty); }
            set { SetValue(TicksStepProperty, value); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            double range = ToValue - FromValue;
            double ratio = range > 0 ? (Value - FromValue) / range : 0;
            if (ratio < 0) ratio = 0;
            if (ratio > 1) ratio = 1;

            double barHeight = 12;
            Rect bar = new Rect(0, 0, ActualWidth, barHeight);
            drawingContext.DrawRectangle(Brushes.WhiteSmoke, new Pen(Brushes.Gray, 1), bar);
            drawingContext.DrawRectangle(Brushes.SteelBlue, null, new Rect(0, 0, ActualWidth * ratio, barHeight));

            // This caption of the value over ToValue (a Value of 50 on a ToValue of 100 reads "50
            // / 100", formatted with the current culture) has no counterpart in LiveCharts, whose
            // gauge instead writes scale labels around an arc and points a needle at the value.
            FormattedText text = new FormattedText(
                string.Format("{0} / {1}", Value, ToValue),
                System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface("Verdana"), 12, Brushes.Black, 1.0);
            drawingContext.DrawText(text, new Point(0, barHeight + 2));
        }
    }
}
