/*
 * Draws a semicircular track in the Iron brush and a Cornflower needle from the bottom centre, all
 * in OnRender. AffectsRender on Angle makes every change of Angle redraw the gauge.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace RensaRix.Views.Components
{
    public class Gauge : FrameworkElement
    {
        public static readonly DependencyProperty AngleProperty = DependencyProperty.Register(nameof(Angle), typeof(double), typeof(Gauge), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        // Needle angle in degrees: 0 points left, 180 points right
        public double Angle
        {
            get => (double)GetValue(AngleProperty);
            set => SetValue(AngleProperty, value);
        }

        public Gauge()
        {
            Width = 200;
            Height = 110;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // With the default 200×110 size, radius = min(100, 110) − 8 = 92 and center = (100,
            // 106), so the arc runs from x 8 to 192 and the 8-wide stroke stays inside the bounds.
            var radius = Math.Min(ActualWidth / 2, ActualHeight) - 8;
            var center = new Point(ActualWidth / 2, ActualHeight - 4);

            // Going clockwise from the left end to the right end with the small-arc flag passes
            // over the top, giving the upper half circle.
            var arc = new PathFigure(new Point(center.X - radius, center.Y), new[] { new ArcSegment(new Point(center.X + radius, center.Y), new Size(radius, radius), 0, false, SweepDirection.Clockwise, true) }, false);
            drawingContext.DrawGeometry(null, new Pen(Application.Current.FindResource("Iron") as Brush, 8), new PathGeometry(new[] { arc }));

            var radians = Angle * Math.PI / 180;
            var tip = new Point(center.X - radius * Math.Cos(radians), center.Y - radius * Math.Sin(radians));
            drawingContext.DrawLine(new Pen(Application.Current.FindResource("Cornflower") as Brush, 3), center, tip);
        }
    }
}
