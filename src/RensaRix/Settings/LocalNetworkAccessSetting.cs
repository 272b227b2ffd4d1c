/*
 * Presents the local network access option as a toggle switch that mirrors
 * SettingsService.Instance.LocalNetworkAccess. Render builds the switch from the stored value and
 * wires its on and off events to two handlers that write the setting back. When the VPN is
 * connected and the stored value differs from the new one, the handlers ask first. On OK they save
 * the value, disconnect, wait half a second and reconnect; on Cancel they flip the switch back
 * without saving.
 */
using System.Threading.Tasks;
using System.Windows;
using RensaRix.Services;
using RensaRix.Views.Components;

namespace RensaRix.Settings
{
    internal class LocalNetworkAccessSetting : ISettingsComponent
    {
        public string Title { get => "Use Local Network Access"; }
        public string Description { get => "Allow devices to access your local network while connected."; }
        /// <summary>
        /// The card wrapper in SettingBaseComponent renders this switch only when the VPN flag is
        /// among the subscribed services.
        /// </summary>
        public ApiService.SubscriptionServices RequiredSubscriptionServices { get => ApiService.SubscriptionServices.VPN; }

        public LocalNetworkAccessSetting()
        {
        }

        public UIElement Render()
        {
            ToggleSwitch button = new()
            {
                IsOn = SettingsService.Instance.LocalNetworkAccess
            };

            button.SwitchOn += SwitchTurnedOn;
            button.SwitchOff += SwitchTurnedOff;

            return button;
        }

        private async void SwitchTurnedOn(object sender, RoutedEventArgs e)
        {
            // The second test skips the prompt when the setting is already true, so only a real
            // change forces a reconnect.
            if (VpnService.Instance.Connected && !SettingsService.Instance.LocalNetworkAccess)
            {
                MessageBoxResult choice = MessageBox.Show($"To apply the updated setting, a VPN reconnection is necessary. Would you like to reconnect now?", "Local Network Access", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                // On Cancel the switch is turned back off without saving. If that raises
                // SwitchOff, SwitchTurnedOff finds the stored value still false and only writes
                // false again.
                if (choice == MessageBoxResult.OK)
                {
                    // Stored before the disconnect and reconnect, so the new value is already in
                    // place when ConnectToVPN runs.
                    SettingsService.Instance.LocalNetworkAccess = true;

                    await VpnService.DisconnectFromVPN(true);
                    await Task.Delay(500);
                    await VpnService.ConnectToVPN();
                }
                else
                {
                    ((ToggleSwitch)sender).IsOn = false;
                }
            }
            else
            {
                SettingsService.Instance.LocalNetworkAccess = true;
            }
        }

        private async void SwitchTurnedOff(object sender, RoutedEventArgs e)
        {
            // Mirrors SwitchTurnedOn with the values swapped; the prompt only appears when the
            // stored value is still true.
            if (VpnService.Instance.Connected && SettingsService.Instance.LocalNetworkAccess)
            {
                MessageBoxResult choice = MessageBox.Show($"To apply the updated setting, a VPN reconnection is necessary. Would you like to reconnect now?", "RensaRix", MessageBoxButton.OKCancel, MessageBoxImage.Information);
                if (choice == MessageBoxResult.OK)
                {
                    SettingsService.Instance.LocalNetworkAccess = false;

                    await VpnService.DisconnectFromVPN(true);
                    await Task.Delay(500);
                    await VpnService.ConnectToVPN();
                }
                else
                {
                    ((ToggleSwitch)sender).IsOn = true;
                }
            }
            else
            {
                SettingsService.Instance.LocalNetworkAccess = false;
            }
        }
    }
}
