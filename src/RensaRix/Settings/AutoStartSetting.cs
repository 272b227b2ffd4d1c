using System;
using System.Windows;
using Microsoft.Win32;
using RensaRix.Services;
using RensaRix.Views.Components;
using static RensaRix.Services.ApiService;

namespace RensaRix.Settings
{
    internal class AutoStartSetting : ISettingsComponent
    {
        /// <summary>
        /// The switch reflects only the stored AutoStart flag; the registry Run value is never read
        /// back to set it.
        /// </summary>
        public string Title => "Launch at Startup";
        public string Description => "Start the application automatically when you sign in to Windows.";

        public SubscriptionServices RequiredSubscriptionServices => SubscriptionServices.VPN;

        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        public AutoStartSetting()
        {
        }

        public UIElement Render()
        {
            var Switch = new ToggleSwitch();
            Switch.SwitchOn += SwitchTurnedOn;
            Switch.SwitchOff += SwitchTurnedOff;
            Switch.IsOn = SettingsService.Instance.AutoStart;
            return Switch;
        }

        private void SwitchTurnedOn(object sender, RoutedEventArgs e)
        {
            SettingsService.Instance.AutoStart = true;
            // CreateSubKey opens the Run key, or creates it if it is missing. The path is quoted
            // so that an install path with spaces is read as a single executable.
            using var key = Registry.CurrentUser.CreateSubKey(RunKey);
            key.SetValue("RensaRix", "\"" + Environment.ProcessPath + "\"");
        }

        private void SwitchTurnedOff(object sender, RoutedEventArgs e)
        {
            SettingsService.Instance.AutoStart = false;
            using var key = Registry.CurrentUser.CreateSubKey(RunKey);
            // Passing false means no exception is thrown when the value is already absent, so
            // turning the switch off repeatedly is harmless.
            key.DeleteValue("RensaRix", false);
        }
    }
}
