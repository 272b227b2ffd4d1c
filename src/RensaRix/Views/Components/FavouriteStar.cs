/*
 * A clickable star button that draws an outlined star in the Cornflower brush and fills it with
 * that same brush while IsFavorite is true. The property callback repaints the fill on every
 * change.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace RensaRix.Views.Components
{
    public class FavouriteStar : Button
    {
        public static readonly DependencyProperty IsFavoriteProperty = DependencyProperty.Register(nameof(IsFavorite), typeof(bool), typeof(FavouriteStar), new PropertyMetadata(false, (d, e) => ((FavouriteStar)d).UpdateLook()));

        public bool IsFavorite
        {
            get => (bool)GetValue(IsFavoriteProperty);
            set => SetValue(IsFavoriteProperty, value);
        }

        private readonly Path Star = new()
        {
            Data = Geometry.Parse("M10,1 L12.6,7 L19,7.3 L14,11.4 L15.6,18 L10,14.3 L4.4,18 L6,11.4 L1,7.3 L7.4,7 Z"),
            StrokeThickness = 1.5,
            Width = 20,
            Height = 20,
        };

        public FavouriteStar()
        {
            // A template holding only a ContentPresenter drops the usual button chrome, so just
            // the star path shows.
            Template = new ControlTemplate(typeof(Button)) { VisualTree = new FrameworkElementFactory(typeof(ContentPresenter)) };
            Cursor = Cursors.Hand;
            // Stroke has to be set before UpdateLook, which copies it into Fill; FindResource
            // throws if no Cornflower resource exists.
            Star.Stroke = Application.Current.FindResource("Cornflower") as Brush;
            Content = Star;
            UpdateLook();
        }

        private void UpdateLook()
        {
            Star.Fill = IsFavorite ? Star.Stroke : Brushes.Transparent;
        }
    }
}
