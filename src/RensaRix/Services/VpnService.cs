using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json;
using RensaRix.Models;
using RensaRix.Shared;
using RensaRix.ViewModels.Vpn;
using static RensaRix.Shared.Utilities;

#nullable enable
namespace RensaRix.Services
{
    /// <summary>
    /// Singleton that owns the tunnel state and the server list. Its constructor starts three
    /// endless background loops: server refresh, tunnel watch and internet check.
    /// </summary>
    public class VpnService
    {
        private static readonly Lazy<VpnService> Lazy = new(() => new VpnService());

        public static VpnService Instance => Lazy.Value;

        private static readonly int NUM_SERVERS_TO_TRY = 3;
        private static readonly int MINUTES_WAIT_TO_FETCH_SERVERS = 5;

        /// <summary>
        /// Order matters. A failed verification moves LastSuccessfulPort to the next entry and
        /// wraps around to the first.
        /// </summary>
        public static readonly List<int> AvailablePorts = new() { 51820, 1194, 2049, 2050, 30587, 41893, 48574, 58237 };

        /// <summary>
        /// Counts the automatic connects made by the internet loop. It is reset only after a
        /// successful connect, and the loop stops trying once it reaches MaxReconnectAttempts.
        /// </summary>
        public int AutomaticReconnectAttempts = 0;
        public readonly int MaxReconnectAttempts = 3;

        public bool InternetConnected = true;
        public bool Connected = false;

        /// <summary>
        /// Set by a user disconnect, and it blocks automatic connects. Only a successful connect
        /// clears it.
        /// </summary>
        public bool UserActionDisconnection = false;

        public VpnProcessStatus VpnProcessStage { get; set; }

        private readonly bool use_fixed_address = true;

        private static readonly string ConfigFile = Path.Combine(Utilities.ConfigFolder, "RensaRix.conf");

        public DateTime KeyGenerationDate
        {
            get
            {
                return (DateTime)Properties.Settings.Default["key_generation_date"];
            }
            set
            {
                Properties.Settings.Default["key_generation_date"] = value;
                Properties.Settings.Default.Save();
            }
        }

        public ServerModel? ConnectedServer { get; set; }

        /// <summary>
        /// Starts with no data and a zero lifetime, so the first ReloadServers finds it expired and
        /// fetches.
        /// </summary>
        private TimedCache<List<ServerModel>> _FreshServers = new(null, new(0, 0, 0));

        public List<ServerModel>? Servers
        {
            get
            {
                return _FreshServers.Data;
            }
            set
            {
                // The lifetime is 4 min 59 s, one second under the 5-minute poll, so each
                // background reload finds the cache expired and fetches again.
                _FreshServers = new(value, new(0, MINUTES_WAIT_TO_FETCH_SERVERS - 1, 59));
            }
        }

        public List<ServerModel>? Servers_StaleFresh
        {
            get
            {
                return _FreshServers.GetData();
            }
        }

        public event Notification ConnectionChanged = () => { };
        public event Notification ConnectionProcessStageChanged = () => { };
        public event Notification InternetConnectionChanged = () => { };

        public event Notification ServersChanged = () => { };

        private HashSet<string>? ServersChangedHooks = new();

        /// <summary>
        /// Adds a handler to the ServersChanged event; but only if no handler with the same signature has been added before.
        /// </summary>
        /// <param name="handler"></param>
        public void AddServersChangedHook(Notification handler)
        {
            if (ServersChangedHooks != null)
            {
                // The key is the method name plus the declaring type. A second instance of the
                // same class hooking the same method is therefore skipped.
                string name = handler.Method.Name + handler.Method.DeclaringType?.ToString();
                if (!ServersChangedHooks.Contains(name))
                {
                    ServersChangedHooks.Add(name);
                    ServersChanged += handler;
                }
            }
        }

        /// <summary>
        /// Creates keys when none are stored, adopts a tunnel that is already running, and then
        /// starts the background loops.
        /// </summary>
        private VpnService()
        {
            if (string.IsNullOrEmpty(SettingsService.Instance.PublicKey))
            {
                GenerateKeys();
            }

            try
            {
                // A tunnel service left running from an earlier session makes the app start in the
                // connected state.
                if (Tunnel.Service.WGServiceIsRunning())
                {
                    ChangeConnectionStatus(true);
                    ChangeConnectionProcessStatus(VpnProcessStatus.Connected);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(typeof(VpnService), ex);
            }

            // get servers from api every 5 minutes
            try
            {
                // Each pass waits five minutes inside CheckServer, so this loop does not spin.
                _ = Task.Run(() =>
                {
                    while (true)
                    {
                        CheckServer();
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.Log(typeof(VpnService), ex);
            }

            // check if tunnel is running
            try
            {
                _ = Task.Run(() =>
                {
                    while (true)
                    {
                        // The check runs only while the config file exists; Connect writes it and
                        // Disconnect deletes it.
                        if (File.Exists(ConfigFile))
                        {
                            // check if service is really running or not
                            if (Connected && !Tunnel.Service.WGServiceIsRunning())
                            {
                                // wait for little bit
                                Thread.Sleep(500);

                                // check again
                                if (Connected && !Tunnel.Service.WGServiceIsRunning())
                                {
                                    // service is not running but our status is connected, update it
                                    ChangeConnectionStatus(false);
                                    // The service has to be seen down twice, 500 ms apart, before
                                    // the state flips, so one transient read does not disconnect
                                    // the UI.
                                    ChangeConnectionProcessStatus(VpnProcessStatus.Idle);
                                }
                            }
                        }

                        Thread.Sleep(5000);
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.Log(typeof(VpnService), ex);
            }

            // check for internet connection
            bool internet_issue_message_shown = false;
            try
            {
                _ = Task.Run(() =>
                {
                    while (true)
                    {
                        // Blocks a pool thread on the async check. A pass takes about 5 s plus the
                        // check time, or 6 s plus two checks when offline.
                        bool has_internet = ApiService.Instance.ClientHasInternet().Result;
                        if (!has_internet)
                        {
                            // wait and re-check for 1 second
                            Thread.Sleep(1000);
                            has_internet = ApiService.Instance.ClientHasInternet().Result;

                            if (!has_internet)
                            {
                                // user lost the connection, warn them once
                                if (Connected && Tunnel.Service.WGServiceIsRunning() && !SettingsService.Instance.KillSwitch)
                                {
                                    // Without the kill switch the tunnel is torn down when the
                                    // internet is lost. userAction false keeps automatic reconnect
                                    // allowed afterwards.
                                    DisconnectFromVPN(false).Wait();
                                }

                                InternetConnected = has_internet;
                                InternetConnectionChanged?.Invoke();

                                // show the message only once
                                if (!internet_issue_message_shown)
                                {
                                    // The flag is reset whenever internet is seen again, so the
                                    // warning shows once per outage.
                                    MessageBox.Show("You have lost internet connection. Please check your network settings.", "No Internet Connection", MessageBoxButton.OK, MessageBoxImage.Warning);
                                    internet_issue_message_shown = true;
                                }
                            }
                            else
                            {
                                // reset so we can show again if this happens multiple times
                                internet_issue_message_shown = false;
                                InternetConnected = has_internet;
                                InternetConnectionChanged?.Invoke();
                            }
                        }
                        else
                        {
                            // reset so we can show again if this happens multiple times
                            internet_issue_message_shown = false;
                            InternetConnected = has_internet;
                            InternetConnectionChanged?.Invoke();
                        }

                        // connect automatically where the user's Connect Automatically setting allows this network, once signed in to a subscription with VPN
                        if (has_internet && !Connected && VpnProcessStage == VpnProcessStatus.Idle && !UserActionDisconnection &&
                            AutomaticReconnectAttempts < MaxReconnectAttempts && ConnectOnAllowsNetwork() &&
                            ApiService.Instance.SubscribedServices.HasFlag(ApiService.SubscriptionServices.VPN))
                        {
                            // The attempt is counted before connecting, so failed attempts add up.
                            // Three failures stop automatic connects until a success resets the
                            // counter.
                            RegisterAutomaticReconnectAttempt();
                            ConnectToVPN().Wait();
                        }

                        Thread.Sleep(5000);
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.Log(typeof(VpnService), ex);
            }
        }

        /// <summary>
        /// Whether the Connect Automatically setting allows connecting on the current network
        /// </summary>
        public static bool ConnectOnAllowsNetwork()
        {
            // Any other setting value never allows an automatic connect. Untrusted means the
            // current network name matches no trusted network name exactly.
            return SettingsService.Instance.ConnectOn switch
            {
                ConnectAutomatically.Always => true,
                ConnectAutomatically.OnWirelessNetwork => IsConnectedNetworkWiFi(),
                ConnectAutomatically.OnUntrustedNetworks => !SettingsService.Instance.TrustedNetworks.Any(n => n.NetworkName == InfoService.Instance.NetworkName),
                _ => false,
            };
        }

        public void ResetAutomaticReconnectAttempts()
        {
            AutomaticReconnectAttempts = 0;
        }

        public void RegisterAutomaticReconnectAttempt()
        {
            AutomaticReconnectAttempts++;
        }

        public async Task<bool> CheckInternetConnection()
        {
            InternetConnected = await ApiService.Instance.ClientHasInternet();
            InternetConnectionChanged?.Invoke();
            return InternetConnected;
        }

        private async Task CheckServer_Async()
        {
            await Task.Delay(60000 * MINUTES_WAIT_TO_FETCH_SERVERS);
            if (!Instance.Connected)
            {
                await Instance.ReloadServers();
            }
        }

        /// <summary>
        /// Waits, then reloads the servers if we are not connected
        /// </summary>
        private void CheckServer()
        {
            // Blocks the calling thread for five minutes. Reloads only while disconnected, so the
            // list is not replaced under an active connection.
            Task.Delay(60000 * MINUTES_WAIT_TO_FETCH_SERVERS).Wait();
            if (!Instance.Connected)
            {
                Instance.ReloadServers().Wait();
            }
        }

        /// <summary>
        /// Going to disconnected clears ConnectedServer and refreshes the client and the server
        /// list. The current IP is refreshed in both cases, and ConnectionChanged fires only after
        /// those tasks finish.
        /// </summary>
        private async void ChangeConnectionStatus(bool connectionStatus)
        {
            try
            {
                Connected = connectionStatus;

                List<Task> to_await = new();

                if (!Connected)
                {
                    ConnectedServer = null;
                    ApiService.Instance.RefreshClient();
                    to_await.Add(Task.Run(async () => await ReloadServers()));
                }

                Logger.Log(typeof(VpnService), $"Connection status changed to {Connected}", Debug, false, null, nameof(ChangeConnectionStatus), !Debug);

                to_await.Add(Task.Run(async () => await ApiService.Instance.CurrentIp()));

                await Task.WhenAll(to_await.ToArray());

                ConnectionChanged?.Invoke();
            }
            catch (Exception ex)
            {
                Logger.Log(typeof(VpnService), ex);
            }
        }

        private async void ChangeConnectionProcessStatus(VpnProcessStatus stage)
        {
            try
            {
                VpnProcessStage = stage;
                Logger.Log(typeof(VpnService), $"Connection process status changed to {VpnProcessStage}", Debug, false, null, nameof(ChangeConnectionProcessStatus), !Debug);
                ConnectionProcessStageChanged?.Invoke();
            }
            catch (Exception ex)
            {
                Logger.Log(typeof(VpnService), ex);
            }
        }

        /// <summary>
        /// retry applies to IOException only: up to 3 more attempts, 1 s apart. Whenever the config
        /// is written and the connect command sent, the result is true even if verification fails.
        /// Callers read Connected for the real outcome.
        /// </summary>
        private async Task<bool> Connect(ServerModel server, int retry = 3)
        {
            try
            {
                Logger.Log(typeof(VpnService), $"Connect to server {JsonConvert.SerializeObject(server)}", filter: false, include_tab: false);

                if (string.IsNullOrEmpty(SettingsService.Instance.PublicKey))
                {
                    GenerateKeys();
                }

                // Tunnel IP
                TunnelModel? tunnel = await ApiService.Instance.Tunnel(server, SettingsService.Instance.PublicKey);
                if (tunnel == null) return false;
                string tunnel_ip = tunnel.tunnelIp;

                // Public Key
                string tunnel_public_key = server.publicKey;

                // Make sure last successful port is still available, if not, reset to the first available port
                if (!AvailablePorts.Contains(SettingsService.Instance.LastSuccessfulPort))
                {
                    // If the saved port is no longer in the list, it falls back to the first
                    // entry, 51820.
                    SettingsService.Instance.LastSuccessfulPort = AvailablePorts[0];
                }

                // Endpoint
                int port = SettingsService.Instance.DefaultPort switch
                {
                    DefaultPort.LastSuccessful => SettingsService.Instance.LastSuccessfulPort,
                    DefaultPort.Custom => SettingsService.Instance.VpnPort,
                    _ => AvailablePorts[0],
                };

                string endpoint = server.endpointIp + ":" + port;

                // Dns
                string? dns = SettingsService.Instance.Malware switch
                {
                    Malware.Off => server.dns["default"],
                    Malware.BlockAds => server.dns["ad_blocking"],
                    Malware.BlockMalware => server.dns["malware_blocking"],
                    Malware.BlockBoth => server.dns["ad_malware_blocking"],
                    _ => "1.1.1.1",
                };

                // AllowedIPs
                string allowedIPs = SettingsService.Instance.LocalNetworkAccess ?
                    string.Join(", ", server.allowedIps) :
                    "0.0.0.0/0, ::/0";

                // We cannot send external requests to countries other than the current location of our client address
                // To work around that, we can just add a new AllowedIP which our api would respond to for the vpn connection check
                // This IP is specific to Google Cloud server, it responds to our metadata request (http://169.254.169.254/computeMetadata/v1/instance/zone)
                // with the zone name we wish it did (if we change our zone internally on the client)
                if (use_fixed_address)
                {
                    allowedIPs += ", 169.254.100.200/32";
                }

                // Build config
                List<(string, string)> interfaceSection = new()
                {
                    ("PrivateKey", SettingsService.Instance.PrivateKey),
                    ("Address", tunnel_ip),
                    ("DNS", dns),
                };

                List<(string, string)> peerSection = new()
                {
                    ("PublicKey", tunnel_public_key),
                    ("Endpoint", endpoint),
                    ("AllowedIPs", allowedIPs),
                };

                // Each entry becomes a "Key = value" line, and the two sections are separated by a
                // blank line, as the WireGuard config format expects.
                string interfaceSectionContent = string.Join("\n", interfaceSection.Select(t => string.Format("{0} = {1}", t.Item1, t.Item2)));
                string peerSectionContent = string.Join("\n", peerSection.Select(t => string.Format("{0} = {1}", t.Item1, t.Item2)));

                string configString = string.Format("[Interface]\n{0}\n\n[Peer]\n{1}", interfaceSectionContent, peerSectionContent);

                // The private key is masked before the config is logged.
                string logConfigString = configString.Replace("PrivateKey = " + SettingsService.Instance.PrivateKey, "PrivateKey = (hidden)");
                Logger.Log(typeof(VpnService), "Write config to file " + ConfigFile + ": " + logConfigString, filter: false, include_tab: false);

                // Write config into file
                await File.WriteAllBytesAsync(ConfigFile, Encoding.UTF8.GetBytes(configString));

                Logger.Log(typeof(VpnService), "Connect to the server with above config", filter: false, include_tab: false);

                // Connect to the server
                await CommunicationService.Instance.SendConnectCommandAsync(ConfigFile, false);
                ApiService.Instance.RefreshClient();
                ConnectedServer = server;

                // ping api server to check internet connection
                Task timeout = Task.Delay(15_000);
                Task<bool> vpnVerificationTask = IsVPNConnectionVerified(use_fixed_address);
                await Task.WhenAny(timeout, vpnVerificationTask);
                bool vpnVerified = vpnVerificationTask.IsCompleted ? await vpnVerificationTask : false;

                if (!vpnVerified)
                {
                    // failed to connect, stop the vpn
                    await Disconnect();

                    // Adjust last successful port if the default port is set to last successful
                    if (SettingsService.Instance.DefaultPort == DefaultPort.LastSuccessful)
                    {
                        // Moves to the next port for the next try. For example, 1194 at index 1
                        // becomes 2049, and 58237 at index 7 wraps to 51820.
                        SettingsService.Instance.LastSuccessfulPort = AvailablePorts[(AvailablePorts.IndexOf(SettingsService.Instance.LastSuccessfulPort) + 1) % AvailablePorts.Count];
                    }
                }

                ChangeConnectionStatus(vpnVerified);
                Logger.Log(typeof(VpnService), $"Connect, IsVPNConnectionVerified() {Connected}", filter: false, include_tab: false);

                return true;
            }
            catch (Win32Exception e) when (e.Message.Contains("Not enough quota is available to process this command."))
            {
                if (e.Message.Contains("Not enough quota is available to process this command."))
                {
                    Logger.Log(typeof(VpnService), "Exception in Connect, message " + e.Message + " | System is running low on resources.", filter: false, include_tab: false);
                    MessageBox.Show("System is running low on resources. Please close some applications, delete files or restart the computer then try again.", "Low System Resources", MessageBoxButton.OK, MessageBoxImage.Warning);
                } 
            }
            catch (IOException e)
            {
                // After the last retry, the tunnel is stopped and the config deleted so no
                // half-written file is left behind.
                if (retry > 0)
                {
                    await Task.Delay(1_000);
                    return await Connect(server, retry - 1);
                }
                else
                {
                    // something is wrong with this connection, drop it

                    Logger.Log(typeof(VpnService), "IOException in Connect, attempted a few times to write the config file but failed. Message: " + e.Message + " | Trying to delete the config file", filter: false, include_tab: true);

                    try
                    {
                        Tunnel.Service.StopWGService();
                        File.Delete(ConfigFile);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(typeof(VpnService), ex);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(typeof(VpnService), "Exception in Connect, message " + e.Message + " | Trying to delete the config file", filter: false, include_tab: false);

                try
                {
                    Tunnel.Service.StopWGService();
                    File.Delete(ConfigFile);
                }
                catch (Exception ex)
                {
                    Logger.Log(typeof(VpnService), ex);
                }
            }

            return false;
        }

        /// <summary>
        /// Always returns true. A failure to delete the config is only logged.
        /// </summary>
        private async Task<bool> Disconnect()
        {
            // Disconnect from the VPN server
            await CommunicationService.Instance.SendDisconnectCommandAsync(ConfigFile, true);

            try
            {
                File.Delete(ConfigFile);
            }
            catch (Exception e)
            {
                Logger.Log(typeof(VpnService), "Exception in Disconnect while trying to delete the config file, message " + e.Message, filter: false, include_tab: true);
            }

            ChangeConnectionStatus(false);

            return true;
        }

        /// <summary>
        /// Replaces both keys and records the date. Later tunnel requests send the new public key.
        /// </summary>
        public void GenerateKeys()
        {
            Tunnel.Keypair key = Tunnel.Keypair.Generate();
            SettingsService.Instance.PublicKey = key.Public;
            SettingsService.Instance.PrivateKey = key.Private;
            KeyGenerationDate = DateTime.Now;
        }

        /// <summary>
        /// Fetches only when the cache has expired; otherwise it returns true without fetching. A
        /// null or empty response keeps the old list and returns false.
        /// </summary>
        public async Task<bool> ReloadServers()
        {
            if (_FreshServers.IsExpired())
            {
                List<ServerModel>? servers = await ApiService.Instance.Servers();
                if (servers == null || servers.Count == 0) return false;
                // Each assignment restarts the cache lifetime.
                Servers = servers;

                // sort Servers by Name
                Servers = Servers
                    .OrderBy(x => x.Name)
                    .ToList();

                // Fires only after a real fetch, never on a cache hit.
                ServersChanged?.Invoke();
                return true;
            } 
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Groups servers by countryName and orders the groups by ascending distance. A country's
        /// distance comes from the first server seen for it.
        /// </summary>
        public async Task<List<CountryModel>> Countries()
        {
            Dictionary<string, CountryModel> dict = new();
            List<CountryModel> list = new();

            await Task.Run(() =>
            {
                if (Servers != null)
                {
                    foreach (ServerModel item in Servers)
                    {
                        if (!dict.ContainsKey(item.datacenter.countryName))
                        {
                            dict.Add(item.datacenter.countryName, new(item.datacenter.countryName, item.datacenter.distance));
                        }
                        dict[item.datacenter.countryName].Servers.Add(item);
                    }
                }
                list = dict.Values.ToList().OrderBy(x => x.Distance).ToList();
            }
            );

            return list;
        }

        public async Task<List<ServerModel>> GetServersOf(string country)
        {
            if (Servers == null)
            {
                return new();
            }

            // "Fastest" means servers in the country of the current IP, nearest first. If there
            // are none, all servers are returned, nearest first.
            if (country == RegionSelection.Fastest.Code)
            {
                if (ApiService.Instance.CurrentIpData == null)
                {
                    await ApiService.Instance.CurrentIp();
                }

                List<ServerModel> ret = Servers.Where(x => x.datacenter.country == ApiService.Instance.CurrentIpData?.country).OrderBy(x => x.datacenter.distance).ToList();

                // if we did not find any servers in this country, that means we don't have any servers, then use the closest server we have
                if (ret.Count > 0)
                {
                    return ret;
                } 
                else
                {
                    return Servers.OrderBy(x => x.datacenter.distance).ToList();
                }
            }

            return Servers.Where(x => x.datacenter.country == country).OrderBy(x => x.datacenter.distance).ToList();
        }

        public List<ServerModel> GetServersOf(string country, string state)
        {
            if (Servers == null)
            {
                return new();
            }

            return Servers.Where(x => x.datacenter.country == country && x.datacenter.state == state).OrderBy(x => x.datacenter.distance).ToList();
        }

        public async Task<bool> IsVPNConnectionVerified(bool use_fixed_address = false)
        {
            if (ConnectedServer == null) return false;
            return await ApiService.Instance.VpnIP_Async(ConnectedServer.endpointIp, use_fixed_address);
        }

        private async Task<bool> CheckVpnHealth()
        {
            return ServiceControl.IsServiceRunning(VpnCommunication.RensaRixServiceName)
                && Tunnel.Service.GetAdapter(ConfigFile) != null
                && await IsVPNConnectionVerified(use_fixed_address);
        }

        /// <summary>
        /// try to establish vpn connection for the currently selected region
        /// </summary>
        /// <returns></returns>
        public static async Task ConnectToVPN()
        {
            Instance.ChangeConnectionProcessStatus(VpnProcessStatus.ConnectRequested);

            Region selectedRegion = InfoService.Instance.ConfirmedSelectedRegion;

            Logger.Log(typeof(VpnService), "ConnectToVPN, checking if connected already", filter: false, include_tab: false);
            if (Instance.Connected)
            {
                Logger.Log(typeof(VpnService), "ConnectToVPN, connected already", filter: false, include_tab: false);

                Instance.ChangeConnectionProcessStatus(VpnProcessStatus.Reconnecting);
                await Instance.Disconnect();

                // ReloadServers fetches only when the cache has expired.
                if (selectedRegion.RegionName.Equals("Fastest"))
                {
                    await Instance.ReloadServers();
                }
                else
                {
                    // wait briefly after disconnecting
                    await Task.Delay(200);
                }
            }

            // if servers are null or count is 0, try to reload from api
            if (Instance.Servers == null || Instance.Servers.Count == 0)
            {
                if (!await Instance.ReloadServers())
                {
                    MessageBox.Show("We can't reach our servers right now. Please try again later.", "No Servers Found", MessageBoxButton.OK, MessageBoxImage.Error);
                    Instance.ChangeConnectionProcessStatus(VpnProcessStatus.Idle);
                    return;
                }
            }

            Instance.ChangeConnectionProcessStatus(VpnProcessStatus.Connecting);
            Logger.Log(typeof(VpnService), "ConnectToVPN, not connected already, picking server to connect", filter: false, include_tab: false);

            try
            {
                // no need to check for null or anything as all CountryListDataSource constructs never pass nulls
                string country = selectedRegion.Code;
                string state = selectedRegion.SubRegionName;

                List<ServerModel> connectableServers;

                if (string.IsNullOrEmpty(state))
                {
                    List<ServerModel> servers = await Instance.GetServersOf(country);
                    // At most three servers are tried, nearest first. The loop below stops at the
                    // first one that leaves Connected true.
                    connectableServers = servers.Take(NUM_SERVERS_TO_TRY).ToList();
                }
                else
                {
                    connectableServers = Instance.GetServersOf(country, state).Take(NUM_SERVERS_TO_TRY).ToList();
                }

                for (int i = 0; !Instance.Connected && i < connectableServers.Count() && i < NUM_SERVERS_TO_TRY; i++)
                {
                    await Instance.Connect(connectableServers.ElementAt(i));
                }
            }
            catch (Exception ex)
            {
                Logger.Log(typeof(VPN), ex);
            }
            finally
            {
                if (Instance.Connected)
                {
                    // A success clears the user-disconnect flag and the attempt counter, so
                    // automatic reconnect is available again.
                    Instance.ChangeConnectionProcessStatus(VpnProcessStatus.Connected);
                    Instance.UserActionDisconnection = false;
                    Instance.ResetAutomaticReconnectAttempts();
                }
                else
                {
                    Instance.ChangeConnectionProcessStatus(VpnProcessStatus.Idle);
                }
            }
        }

        /// <summary>
        /// userAction false, used by the internet loop, keeps automatic reconnect allowed; true
        /// blocks it until the next successful connect.
        /// </summary>
        public static async Task DisconnectFromVPN(bool userAction = true)
        {
            try
            {
                if (Instance.Connected)
                {
                    Instance.ChangeConnectionProcessStatus(VpnProcessStatus.Disconnecting);
                    await Instance.Disconnect();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(typeof(VPN), ex);
            }
            finally
            {
                if (Instance.Connected)
                {
                    Instance.ChangeConnectionProcessStatus(VpnProcessStatus.Connected);
                }
                else
                {
                    Instance.ChangeConnectionProcessStatus(VpnProcessStatus.Idle);
                    // The flag is set only when the tunnel is actually down.
                    Instance.UserActionDisconnection = userAction;
                }
            }
        }

        public static void ResetVpnProcessStatusToIdle()
        {
            // Sets the stage without raising ConnectionProcessStageChanged.
            Instance.VpnProcessStage = VpnProcessStatus.Idle;
        }
    }
}
