/*
 * Wraps the application's user settings in typed properties, through one lazily created instance.
 * Each setter writes one named settings entry and saves immediately, so every assignment is
 * persisted on its own. Enum values are stored in integer form and cast back on read, and the
 * trusted network list is kept as a JSON string. SettingChanged is raised only when the update
 * channel is set.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RensaRix.Properties;
using RensaRix.Settings;
using static RensaRix.Shared.Utilities;

namespace RensaRix.Services
{
    using Settings = RensaRix.Properties.Settings;

    internal class SettingsService
    {
        public static SettingsService Instance => Lazy.Value;

#nullable enable
        public delegate void Notification();
        /// <summary>
        /// Initialized with an empty delegate so invoking it needs no subscribers. Only the
        /// UpdateChannel setter raises it.
        /// </summary>
        public event Notification? SettingChanged = delegate { };
#nullable disable

        private SettingsService()
        {
        }

        public string PublicKey
        {
            // Entries are looked up by string key and the stored object is cast. A wrong key or a
            // changed type in the settings definition therefore fails at run time, not at compile
            // time.
            get => (string)Settings.Default["public_key"];
            set
            {
                Settings.Default["public_key"] = value;
                Save();
            }
        }

        public string PrivateKey
        {
            get => (string)Settings.Default["private_key"];
            set
            {
                Settings.Default["private_key"] = value;
                Save();
            }
        }

        public string Token
        {
            get => (string)Settings.Default["token"];
            set
            {
                Settings.Default["token"] = value;
                Save();
            }
        }

        public Malware Malware
        {
            // Written as an int and cast back to the enum on read. The stored entry has to stay an
            // int for that unboxing cast to succeed.
            get => (Malware)Settings.Default["malware"];
            set
            {
                Settings.Default["malware"] = Convert.ToInt32(value);
                Save();
            }
        }

        public bool AutoStart
        {
            get => (bool)Settings.Default["auto_start"];
            set
            {
                Settings.Default["auto_start"] = value;
                Save();
            }
        }

        public ConnectAutomatically ConnectOn
        {
            get => (ConnectAutomatically)Settings.Default["connect_on"];
            set
            {
                Settings.Default["connect_on"] = Convert.ToInt32(value);
                Save();
            }
        }

        public DefaultPort DefaultPort
        {
            get => (DefaultPort)Settings.Default["default_port"];
            set
            {
                Settings.Default["default_port"] = Convert.ToInt32(value);
                Save();
            }
        }

        public int VpnPort
        {
            get => (int)Settings.Default["vpn_port"];
            set
            {
                Settings.Default["vpn_port"] = value;
                Save();
            }
        }

        public int LastSuccessfulPort
        {
            get => (int)Settings.Default["last_successful_port"];
            set
            {
                Settings.Default["last_successful_port"] = value;
                Save();
            }
        }

        public bool LocalNetworkAccess
        {
            get => (bool)Settings.Default["local_network_access"];
            set
            {
                Settings.Default["local_network_access"] = value;
                Save();
            }
        }

        public bool StateSelection
        {
            get => (bool)Settings.Default["state_selection"];
            set
            {
                Settings.Default["state_selection"] = value;
                Save();
            }
        }

        public bool KillSwitch
        {
            get => (bool)Settings.Default["kill_switch"];
            set
            {
                Settings.Default["kill_switch"] = value;
                Save();
            }
        }

        public bool HideToTray
        {
            get => (bool)Settings.Default["hide_to_tray"];
            set
            {
                Settings.Default["hide_to_tray"] = value;
                Save();
            }
        }

        public ApiService.Channel UpdateChannel
        {
            get => (ApiService.Channel)Settings.Default["update_channel"];
            set
            {
                // Stored as uint, unlike the int-backed enums above. The broadcast follows the
                // save, so listeners see the value already persisted.
                Settings.Default["update_channel"] = (uint)value;
                Save();
                BroadcastInformationChange();
            }
        }

        public List<TrustedNetwork> TrustedNetworks
        {
            get
            {
                // An unset or empty entry yields an empty list rather than null.
                if (string.IsNullOrEmpty((string)Settings.Default["trusted_networks"]))
                {
                    return new List<TrustedNetwork>();
                }

                // Each read deserializes a new list, so adding to the returned list changes
                // nothing until the whole list is assigned back.
                return JsonConvert.DeserializeObject<List<TrustedNetwork>>((string)Settings.Default["trusted_networks"]);
            }
            set
            {
                Settings.Default["trusted_networks"] = JsonConvert.SerializeObject(value);
                Save();
            }
        }

        /// <summary>
        /// Settings.Default.Save persists every pending settings change, not only the one just set.
        /// </summary>
        public void Save() => Settings.Default.Save();
        private void BroadcastInformationChange() => SettingChanged?.Invoke();

        private static readonly Lazy<SettingsService> Lazy = new(() => new SettingsService());
    }
}
