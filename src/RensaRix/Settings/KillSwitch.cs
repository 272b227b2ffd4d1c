/*
 * Shows a toggle switch for the kill switch. The switch starts from
 * SettingsService.Instance.KillSwitch and writes true or false back on each switch event.
 */
using System.Windows;
using RensaRix.Services;
using RensaRix.Views.Components;
using static RensaRix.Services.ApiService;

namespace RensaRix.Settings
{
    internal class KillSwitch : ISettingsComponent
    {
        public string Title => "Kill Switch";
        public string Description => "Prevent IP leakage when internet connection is lost.";

        public SubscriptionServices RequiredSubscriptionServices => SubscriptionServices.VPN;

        public KillSwitch()
        {
        }

        public UIElement Render()
        {
            var Switch = new ToggleSwitch();
            // The handlers are attached before IsOn is set. If setting IsOn raises an event, it
            // only writes back the value just read from the settings.
            Switch.SwitchOn += SwitchTurnedOn;
            Switch.SwitchOff += SwitchTurnedOff;
            Switch.IsOn = SettingsService.Instance.KillSwitch;
            return Switch;
        }

        private void SwitchTurnedOn(object sender, RoutedEventArgs e)
        {
            SettingsService.Instance.KillSwitch = true;
        }

        private void SwitchTurnedOff(object sender, RoutedEventArgs e)
        {
            SettingsService.Instance.KillSwitch = false;
        }
    }
}
