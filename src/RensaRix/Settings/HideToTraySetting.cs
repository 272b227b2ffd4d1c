/*
 * Shows a toggle switch for keeping the app in the system tray when the window closes. The switch
 * starts from SettingsService.Instance.HideToTray, and each on or off event writes the new value
 * back.
 */
using System.Windows;
using RensaRix.Services;
using RensaRix.Views.Components;
using static RensaRix.Services.ApiService;

namespace RensaRix.Settings
{
    internal class HideToTraySetting : ISettingsComponent
    {
        public string Title => "Hide to Tray";
        public string Description => "Keep application running in system tray when closing the window.";

        public SubscriptionServices RequiredSubscriptionServices => SubscriptionServices.VPN;

        public HideToTraySetting()
        {
        }

        public UIElement Render()
        {
            var Switch = new ToggleSwitch();
            // The handlers are attached before IsOn is set. If setting IsOn raises an event, it
            // only writes back the value just read.
            Switch.SwitchOn += SwitchTurnedOn;
            Switch.SwitchOff += SwitchTurnedOff;
            Switch.IsOn = SettingsService.Instance.HideToTray;
            return Switch;
        }

        private void SwitchTurnedOff(object sender, RoutedEventArgs e)
        {
            SettingsService.Instance.HideToTray = false;
        }

        private void SwitchTurnedOn(object sender, RoutedEventArgs e)
        {
            SettingsService.Instance.HideToTray = true;
        }
    }
}
