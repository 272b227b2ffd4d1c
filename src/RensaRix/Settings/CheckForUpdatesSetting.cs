using System.Windows;
using System.Windows.Controls;
using RensaRix.Services;
using static RensaRix.Services.ApiService;

namespace RensaRix.Settings
{
    internal class CheckForUpdatesSetting : ISettingsComponent
    {
        public string Title => "Check for Updates";
        public string Description => "Download and install the latest version of the application.";

        public SubscriptionServices RequiredSubscriptionServices => SubscriptionServices.VPN;

        private Button UpdateButton;

        public CheckForUpdatesSetting()
        {
        }

        public UIElement Render()
        {
            UpdateButton = new Button
            {
                Content = "Check now",
                FontSize = 14,
                Padding = new Thickness(10, 6, 10, 6),
                Style = Application.Current.FindResource("HollowCornflowerButtonStyle") as Style,
            };
            UpdateButton.Click += CheckForUpdates_Clicked;

            return UpdateButton;
        }

        private async void CheckForUpdates_Clicked(object sender, RoutedEventArgs e)
        {
            // The button stays disabled while the check runs, because clicking again would start a
            // second overlapping async check.
            UpdateButton.IsEnabled = false;
            UpdateButton.Content = "Checking...";

            // AppModel is cleared first so that a null afterwards means this check failed, rather
            // than reflecting an earlier result.
            UpdateService.Instance.AppModel = null;
            bool hasUpdates = await UpdateService.Instance.HasUpdates();
            if (UpdateService.Instance.AppModel == null)
            {
                MessageBox.Show("The check for updates could not be made. Please try again later.", "Check for Updates", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else if (!hasUpdates)
            {
                MessageBox.Show("You are running the latest version.", "Check for Updates", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else if (UpdateService.Instance.AskForConfirmation() == MessageBoxResult.OK)
            {
                if (VpnService.Instance.Connected)
                {
                    await VpnService.DisconnectFromVPN(true);
                }

                // The progress handler is attached only for the length of this download and
                // detached afterwards, so later downloads no longer update this button.
                UpdateService.Instance.DownloadProgressChanged += ShowDownloadProgress;
                var downloaded = await UpdateService.Instance.DownloadUpdate();
                UpdateService.Instance.DownloadProgressChanged -= ShowDownloadProgress;

                if (downloaded && UpdateService.Instance.Install())
                {
                    // On a successful install the app shuts down, and the return skips restoring
                    // the button.
                    Application.Current.Shutdown();
                    return;
                }
            }

            // Reached on every path that doesn't shut down, including a failed check, no update, a
            // declined prompt or a failed download.
            UpdateButton.Content = "Check now";
            UpdateButton.IsEnabled = true;
        }

        private void ShowDownloadProgress()
        {
            var percentage = UpdateService.Instance.DownloadProgressPercentage;
            // A null percentage is shown as the install phase. A value of 42.6 shows "Downloading
            // 43%", since the "0" format rounds to a whole number.
            UpdateButton.Content = percentage == null ? "Installing..." : $"Downloading {percentage:0}%";
        }
    }
}
