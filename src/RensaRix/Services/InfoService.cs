/*
 * Exposes display strings about the current network, public IP, account and connected server,
 * through one lazily created instance. Most getters read live data from the API and VPN services
 * and copy it into a matching previous_ field. When the source is missing, they return that
 * remembered value instead, or an empty string if nothing has been stored yet. The shown values
 * therefore keep the last known data while IP data is absent. Two properties work with application
 * settings: one reads and writes the confirmed region, the other reads the update channel.
 */
using System;
using Newtonsoft.Json;
using RensaRix.Properties;
using RensaRix.Shared;
using RensaRix.ViewModels.Vpn;

namespace RensaRix.Services
{
    using Settings = RensaRix.Properties.Settings;

    internal class InfoService
    {
        public static InfoService Instance => Lazy.Value;

        private InfoService()
        {
        }

        /// <summary>
        /// Cache for CurrentIpAddress. It is null until the getter runs, and the fallback replaces
        /// that null with an empty string.
        /// </summary>
        private string previous_CurrentIpAddress = null;
        public string CurrentIpAddress
        {
            get
            {
                if (ApiService.Instance.CurrentIpData is null)
                {
                    // Only null actually needs replacing; an empty string passes through the
                    // coalesce unchanged.
                    if (string.IsNullOrEmpty(previous_CurrentIpAddress))
                    {
                        previous_CurrentIpAddress = previous_CurrentIpAddress ?? "";
                    }
                    return previous_CurrentIpAddress;
                }

                // Each read with IP data present overwrites the cache, so the fallback returns the
                // most recent value seen.
                previous_CurrentIpAddress = ApiService.Instance.CurrentIpData.ip;
                return previous_CurrentIpAddress;
            }
        }

        private string previous_CurrentIpCountryFullName = null;
        public string CurrentIpCountryFullName
        {
            get
            {
                if (ApiService.Instance.CurrentIpData is null)
                {
                    if (string.IsNullOrEmpty(previous_CurrentIpCountryFullName))
                    {
                        previous_CurrentIpCountryFullName = previous_CurrentIpCountryFullName ?? "";
                    }
                    return previous_CurrentIpCountryFullName;
                }

                // With a state, for example state "Ontario" and country "Canada", this yields
                // "Ontario, Canada". Without a state, only the country name is returned.
                if (!string.IsNullOrEmpty(ApiService.Instance.CurrentIpData.state))
                {
                    previous_CurrentIpCountryFullName = ApiService.Instance.CurrentIpData.state + ", " + ApiService.Instance.CurrentIpData.countryName;
                    return previous_CurrentIpCountryFullName;
                }

                previous_CurrentIpCountryFullName = ApiService.Instance.CurrentIpData.countryName;
                return previous_CurrentIpCountryFullName;
            }
        }

        private string previous_CurrentIpCountryCode = null;
        public string CurrentIpCountryCode
        {
            get
            {
                if (ApiService.Instance.CurrentIpData is null)
                {
                    if (string.IsNullOrEmpty(previous_CurrentIpCountryCode))
                    {
                        previous_CurrentIpCountryCode = previous_CurrentIpCountryCode ?? "";
                    }
                    return previous_CurrentIpCountryCode;
                }

                previous_CurrentIpCountryCode = ApiService.Instance.CurrentIpData.country;
                return previous_CurrentIpCountryCode;
            }
        }

        private string previous_ISPName = null;
        public string ISPName
        {
            get
            {
                // While connected, the provider name is fixed and the cache is neither read nor
                // updated. After disconnecting, the ISP cached before the connection is returned
                // until IP data is present again.
                if (VpnService.Instance.Connected)
                {
                    return "RensaRix";
                }

                if (ApiService.Instance.CurrentIpData is null)
                {
                    if (string.IsNullOrEmpty(previous_ISPName))
                    {
                        previous_ISPName = previous_ISPName ?? "";
                    }
                    return previous_ISPName;
                }

                previous_ISPName = ApiService.Instance.CurrentIpData.isp;
                return previous_ISPName;
            }
        }

        private string previous_SelectedOrDetectedCountryName = null;
        public string SelectedOrDetectedCountryName
        {
            get
            {
                // A connected server's datacenter country takes priority over the IP lookup. If
                // Connected is true but no server is set, it falls through to the IP data.
                if (VpnService.Instance.Connected && VpnService.Instance.ConnectedServer is not null)
                {
                    previous_SelectedOrDetectedCountryName = VpnService.Instance.ConnectedServer.datacenter.countryName;
                    return previous_SelectedOrDetectedCountryName;
                }

                if (ApiService.Instance.CurrentIpData is null)
                {
                    if (string.IsNullOrEmpty(previous_SelectedOrDetectedCountryName))
                    {
                        previous_SelectedOrDetectedCountryName = previous_SelectedOrDetectedCountryName ?? "";
                    }
                    return previous_SelectedOrDetectedCountryName;
                }

                previous_SelectedOrDetectedCountryName = ApiService.Instance.CurrentIpData.countryName;
                return previous_SelectedOrDetectedCountryName;
            }
        }

        private string previous_NetworkName = null;
        /// <summary>
        /// Read-only view of the cache, giving the last stored network name without running a new
        /// lookup.
        /// </summary>
        public string Previous_NetworkName => previous_NetworkName;
        public string NetworkName
        {
            get
            {
                // A null or empty lookup result keeps the previous name instead of clearing it.
                var currentName = Utilities.GetConnectedNetworkName();
                if (!string.IsNullOrEmpty(currentName))
                {
                    previous_NetworkName = currentName;
                    return currentName;
                }

                if (string.IsNullOrEmpty(previous_NetworkName))
                {
                    previous_NetworkName = previous_NetworkName ?? "";
                }
                return previous_NetworkName;
            }
        }


        private string previous_ConnectionLocationName = null;
        public string ConnectionLocationName
        {
            get
            {
                // Depends only on ConnectedServer being non-null, unlike
                // SelectedOrDetectedCountryName, which also checks Connected.
                if (VpnService.Instance.ConnectedServer is null)
                {
                    if (string.IsNullOrEmpty(previous_ConnectionLocationName))
                    {
                        previous_ConnectionLocationName = previous_ConnectionLocationName ?? "";
                    }
                    return previous_ConnectionLocationName;
                }

                previous_ConnectionLocationName = VpnService.Instance.ConnectedServer.datacenter.city + ",  " + VpnService.Instance.ConnectedServer.datacenter.countryName;
                return previous_ConnectionLocationName;
            }
        }


        private string previous_ClientName;
        public string ClientName
        {
            get
            {
                // Unlike the other fallbacks, ClientName and ClientEmail overwrite their cache
                // with a fixed default when there is no login data, so no previous account's
                // values are carried forward.
                if (ApiService.Instance.LoginData is null)
                {
                    previous_ClientName = "Valued Customer";
                    return previous_ClientName;
                }

                // String concatenation turns a null first or last name into empty text, so a
                // missing part leaves a trailing or leading space rather than throwing.
                previous_ClientName = ApiService.Instance.LoginData.firstName + " " + ApiService.Instance.LoginData.lastName;
                return previous_ClientName;
            }
        }

        private string previous_ClientEmail;
        public string ClientEmail
        {
            get
            {
                if (ApiService.Instance.LoginData is null)
                {
                    previous_ClientEmail = "";
                    return previous_ClientEmail;
                }

                // Falls back to an empty string when the login data has no email.
                previous_ClientEmail = ApiService.Instance.LoginData.email ?? "";
                return previous_ClientEmail;
            }
        }

        public Region ConfirmedSelectedRegion
        {
            get
            {
                // On first use, the Fastest region is serialized and saved so there is JSON to
                // read.
                if (string.IsNullOrEmpty(Settings.Default.VPN_ConfirmedSelectedRegion))
                {
                    Settings.Default.VPN_ConfirmedSelectedRegion = JsonConvert.SerializeObject(RegionSelection.Fastest);
                    Settings.Default.Save();
                }

                // Each read deserializes a new Region, so changing the returned object does not
                // persist until it is assigned back through the setter, which saves at once.
                return JsonConvert.DeserializeObject<Region>(Settings.Default.VPN_ConfirmedSelectedRegion);
            }
            set
            {
                Settings.Default.VPN_ConfirmedSelectedRegion = JsonConvert.SerializeObject(value);
                Settings.Default.Save();
            }
        }

        public string SelectedUpdateChannel
        {
            get
            {
                // Any unknown stored number maps to STABLE, the same as Stable itself.
                // UpdateService passes this string to the API when looking for new versions.
                return (ApiService.Channel)Settings.Default.update_channel switch
                {
                    ApiService.Channel.Stable => "STABLE",
                    ApiService.Channel.Alpha => "ALPHA",
                    ApiService.Channel.Beta => "BETA",
                    _ => "STABLE",
                };
            }
        }

        /// <summary>
        /// Lazy&lt;T&gt; defaults to thread-safe initialization, so every read of Instance returns
        /// the same object.
        /// </summary>
        private static readonly Lazy<InfoService> Lazy = new(() => new InfoService());
    }
}
