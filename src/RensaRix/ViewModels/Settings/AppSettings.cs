/*
 * Supplies display strings for a settings panel: app and service versions, the update channel
 * label, the environment mode and an OS description. Each string is rebuilt on every read from
 * Shared.Utilities or SettingsService. Only ReleaseChannelText is re-announced, when
 * SettingsService raises SettingChanged; the other strings get no change notice here. VpnSettings
 * is an empty view model declared alongside.
 */
using System;
using Microsoft.Win32;
using System.Diagnostics;
using Forms = System.Windows.Forms;

using RensaRix.Commands;
using RensaRix.Services;
using RensaRix.Views.Settings;
using RensaRix.Views.Vpn;
using RensaRix.Properties;

namespace RensaRix.ViewModels.Settings
{
    public class AppSettings : BaseViewModel
    {
        public AppSettings()
        {
            SettingsService.Instance.SettingChanged += OnSettingChanged;
        }

        public string AppVersionText
        {
            get
            {
                return "App Version: " + Shared.Utilities.Version.ToString(4);
            }
        }

        public string ServiceVersionText
        {
            get
            {
                return "Service Version: " + Shared.Utilities.ServiceVersion().ToString(4);
            }
        }

        public string ReleaseChannelText
        {
            get
            {
                string channel = string.Empty;

                // Maps the channel enum to a plain label; any value not listed in the cases falls
                // to the default and is shown as Stable.
                switch (SettingsService.Instance.UpdateChannel)
                {
                    case ApiService.Channel.Beta:
                        channel = "Beta";
                        break;
                    case ApiService.Channel.Alpha:
                        channel = "Alpha";
                        break;
                    case ApiService.Channel.Stable:
                        channel = "Stable";
                        break;
                    default:
                        channel = "Stable";
                        break;
                }

                return channel;
            }
        }

        public string EnvironmentText
        {
            get
            {
                string mode = Shared.Utilities.Debug ? "Development" : "Production";
                return "Environment: " + mode;
            }
        }

        public string OSText
        {
            get
            {
                // Any architecture string other than exactly "x64", null included, is labelled
                // 32-bit; the OS version is cut to three fields, giving for example "OS: <name>
                // 64-bit (10.0.1)".
                string arch = Shared.Utilities.Architecture == "x64" ? "64-bit" : "32-bit";
                return $"OS: {Shared.Utilities.OSFullName} {arch} ({Shared.Utilities.GetOSVersion().ToString(3)})";
            }
        }

        /// <summary>
        /// Runs for every SettingChanged event, whichever setting changed, but refreshes only the
        /// channel label.
        /// </summary>
        private void OnSettingChanged()
        {
            OnPropertyChanged("ReleaseChannelText");
        }
    }

    public class VpnSettings : BaseViewModel
    {
        public VpnSettings() { }
    }
}
