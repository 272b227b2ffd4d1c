/*
 * Shows a background image and three feature icons. The background is built from an embedded JPEG
 * in the constructor. On Loaded, each icon is loaded from embedded resources and passed through
 * ImageManipulation.SetColor with one shared grey so all three share a tint.
 */
using System.Windows.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


using RensaRix.Shared;
using RensaRix.Views.Intro;

using RensaRix.Settings;

namespace RensaRix.Views.Intro
{
    public partial class SplashScreen : UserControl
    {
        private MainWindow mainWindow;

        public SplashScreen(MainWindow mainWindow)
        {
            InitializeComponent();

            // Wrapping the image in a brush lets it serve as the control's Background.
            ImageBrush splashScreenBrush = new ImageBrush();

            var img = Shared.Utilities.ImageManipulation.LoadEmbeddedResource("Assets/MainWindow/Background.jpg");

            splashScreenBrush.ImageSource = img;
            Background = splashScreenBrush;

            Loaded += (_, _) => {
                SetIcons();
            };

            this.mainWindow = mainWindow;
        }

        private void SetIcons()
        {
            // The same RGB value (120, 126, 141) is applied to all three icons below.
            var color = new System.Windows.Media.Color();

            color.R = 120;
            color.G = 126;
            color.B = 141;

            var img = Shared.Utilities.ImageManipulation.LoadEmbeddedResource("Assets/MainWindow/VPN.png");
            VPNImage.Source = Shared.Utilities.ImageManipulation.SetColor(img, color);

            img = Shared.Utilities.ImageManipulation.LoadEmbeddedResource("Assets/MainWindow/Antivirus.png");
            AntivirusImage.Source = Shared.Utilities.ImageManipulation.SetColor(img, color);

            img = Shared.Utilities.ImageManipulation.LoadEmbeddedResource("Assets/MainWindow/IDMonitoring.png");
            IDMonitoringImage.Source = Shared.Utilities.ImageManipulation.SetColor(img, color);
        }
    }
}
