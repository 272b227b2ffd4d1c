using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RensaRix.Shared
{
    public partial class Utilities
    {
        #region Images
        /// <summary>
        /// Loads and recolours images packed into the RensaRix assembly.
        /// </summary>
        public static class ImageManipulation
        {
            public static ImageSource LoadEmbeddedResource(string path)
            {
                try
                {
                    var image = new BitmapImage();
                    image.BeginInit();
                    // The path is relative to the assembly's resource root, for example
                    // "Images/icon.png".
                    image.UriSource = new Uri("pack://application:,,,/RensaRix;component/" + path);
                    // OnLoad reads the whole image during EndInit, so a missing resource throws
                    // here as IOException and the stream is not kept open. Other exceptions
                    // propagate.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.EndInit();
                    // Frozen images are read-only and usable from any thread.
                    image.Freeze();
                    return image;
                }
                catch (IOException)
                {
                    // No resource at that path (e.g. a flag we have no art for)
                    return null;
                }
            }

            // Paints the image in the colour's RGB, keeping each pixel's own transparency
            public static ImageSource SetColor(ImageSource image, Color color)
            {
                if (image == null)
                {
                    return null;
                }

                // The source image acts as an opacity mask over a solid rectangle of its own size.
                // FromRgb drops the colour's alpha, so only the image's per-pixel alpha decides
                // transparency.
                var drawing = new DrawingGroup { OpacityMask = new ImageBrush(image) };
                drawing.Children.Add(new GeometryDrawing(new SolidColorBrush(Color.FromRgb(color.R, color.G, color.B)), null, new RectangleGeometry(new Rect(0, 0, image.Width, image.Height))));

                var result = new DrawingImage(drawing);
                result.Freeze();
                return result;
            }
        }
        #endregion

        #region Icons (placeholder shapes)
        /// <summary>
        /// Each getter parses a new Geometry on every access.
        /// </summary>
        public static Geometry VpnSVG => Geometry.Parse("M12,2 L21,6 V12 C21,17 17,21 12,22 C7,21 3,17 3,12 V6 Z");
        public static Geometry AntivirusSVG => Geometry.Parse("M2,12 A10,10 0 1 1 22,12 A10,10 0 1 1 2,12 Z");
        public static Geometry IdMonitoringSVG => Geometry.Parse("M3,3 H21 V21 H3 Z");
        public static Geometry DataRemovalSVG => Geometry.Parse("M5,6 H19 L17,22 H7 Z M9,2 H15 V4 H9 Z");
        public static Geometry OverviewSVG => Geometry.Parse("M3,3 H11 V11 H3 Z M13,3 H21 V11 H13 Z M3,13 H11 V21 H3 Z M13,13 H21 V21 H13 Z");
        public static Geometry AppSettingsSVG => Geometry.Parse("M4,11 A8,8 0 1 1 20,11 A8,8 0 1 1 4,11 Z");
        public static Geometry EyeOpenSVG => Geometry.Parse("M1,12 Q12,2 23,12 Q12,22 1,12 Z");
        public static Geometry EyeClosedSVG => Geometry.Parse("M1,12 Q12,22 23,12 L23,13 Q12,23 1,13 Z");
        public static Geometry SettingsGearSVG_1 => Geometry.Parse("M2,12 A10,10 0 1 1 22,12 A10,10 0 1 1 2,12 Z");
        public static Geometry SettingsGearSVG_2 => Geometry.Parse("M8,12 A4,4 0 1 1 16,12 A4,4 0 1 1 8,12 Z");
        public static Geometry LockedSVG => Geometry.Parse("M4,10 H20 V22 H4 Z M7,10 V6 A5,5 0 0 1 17,6 V10 H15 V6 A3,3 0 0 0 9,6 V10 Z");
        public static Geometry UnlockedSVG => Geometry.Parse("M4,10 H20 V22 H4 Z M7,10 V6 A5,5 0 0 1 17,6 H15 A3,3 0 0 0 9,6 V10 Z");
        public static Geometry WiFiSVG => Geometry.Parse("M2,9 Q12,0 22,9 L20,11 Q12,4 4,11 Z M10,18 A2,2 0 1 1 14,18 A2,2 0 1 1 10,18 Z");
        #endregion
    }
}
