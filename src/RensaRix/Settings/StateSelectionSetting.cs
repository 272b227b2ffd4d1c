using System.Windows;
using RensaRix.Services;
using RensaRix.Views.Components;
using static RensaRix.Services.ApiService;

namespace RensaRix.Settings
{
    /// <summary>
    /// Settings row bound straight to SettingsService.Instance.StateSelection. Each Render creates
    /// a fresh switch.
    /// </summary>
    internal class StateSelectionSetting : ISettingsComponent
    {
        public string Title => "State Selection";
        public string Description => "Choose a state or city within a country when selecting a region.";

        public SubscriptionServices RequiredSubscriptionServices => SubscriptionServices.VPN;

        public StateSelectionSetting()
        {
        }

        public UIElement Render()
        {
            var Switch = new ToggleSwitch();
            Switch.SwitchOn += SwitchTurnedOn;
            Switch.SwitchOff += SwitchTurnedOff;
            // Handlers are wired before IsOn is set, so any event this raises only rewrites the
            // value just read.
            Switch.IsOn = SettingsService.Instance.StateSelection;
            return Switch;
        }

        private void SwitchTurnedOn(object sender, RoutedEventArgs e)
        {
            SettingsService.Instance.StateSelection = true;
        }

        private void SwitchTurnedOff(object sender, RoutedEventArgs e)
        {
            SettingsService.Instance.StateSelection = false;
        }
    }
}
