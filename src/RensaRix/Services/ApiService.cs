using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RensaRix.Models;
using RensaRix.Shared;
using static RensaRix.Shared.Utilities;

#nullable enable
namespace RensaRix.Services
{
    using Settings = RensaRix.Properties.Settings;

    /// <summary>
    /// The client of the RensaRix GraphQL API; its address is the api_url setting.
    /// </summary>
    public class ApiService
    {
        private static readonly Lazy<ApiService> Lazy = new(() => new ApiService());

        public static ApiService Instance => Lazy.Value;

        public enum Channel : uint
        {
            Stable = 0,
            Alpha = 1,
            Beta = 2,
        }

        [Flags]
        public enum SubscriptionServices
        {
            None = 0,
            VPN = 1,
            Antivirus = 2,
            IdentityProtection = 4,
        }

        public enum SubscriptionTier
        {
            VPN_BASIC,
            VPN_PLUS,
            VS_ONE,
            FREE_RETENTION,
        }

        private const string UserFields = "id token name firstName lastName email authyEnabled";

        private HttpClient client = new();

        public event Notification CurrentIpChanged = () => { };
        public event Notification SubscriptionAccessChanged = () => { };

        public CurrentIpModel? CurrentIpData { get; private set; }

        public SubscriptionState SubscriptionState { get; private set; } = SubscriptionState.Undetermined;
        public SubscriptionTier SubscriptionTierName { get; private set; }
        public SubscriptionServices SubscribedServices { get; private set; } = SubscriptionServices.None;

        /// <summary>
        /// The signed-in user, kept in the LoginData setting so that a restart stays logged in
        /// </summary>
        public AuthenticationModel? LoginData
        {
            get => string.IsNullOrEmpty(Settings.Default.LoginData) ? null : JsonConvert.DeserializeObject<AuthenticationModel>(Settings.Default.LoginData);
            set
            {
                Settings.Default.LoginData = value == null ? "" : JsonConvert.SerializeObject(value);
                Settings.Default.Save();
            }
        }

        private ApiService()
        {
        }

        /// <summary>
        /// Posts a GraphQL request and reads its data, null when the API did not answer it
        /// </summary>
        private async Task<T?> Query<T>(string query, object? variables = null) where T : class
        {
            try
            {
                using HttpRequestMessage request = new(HttpMethod.Post, Settings.Default.api_url);
                request.Content = new StringContent(JsonConvert.SerializeObject(new { query, variables }), Encoding.UTF8, "application/json");
                if (!string.IsNullOrEmpty(SettingsService.Instance.Token))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", SettingsService.Instance.Token);
                }

                using HttpResponseMessage response = await client.SendAsync(request);
                JToken? data = JObject.Parse(await response.Content.ReadAsStringAsync())["data"];
                return data == null || data.Type == JTokenType.Null ? null : data.ToObject<T>();
            }
            catch (Exception ex)
            {
                Logger.Log(typeof(ApiService), ex);
                return null;
            }
        }

        public async Task<bool> Login(string email, string password)
        {
            AuthenticationModel? auth = (await Query<AuthenticationResponse>($"mutation ($email: String!, $password: String!) {{ authenticate(email: $email, password: $password) {{ {UserFields} }} }}", new { email, password }))?.authenticate;
            if (string.IsNullOrEmpty(auth?.token)) return false;

            SettingsService.Instance.Token = auth.token;
            LoginData = auth;
            return true;
        }

        /// <summary>
        /// Asks `me` with the saved token; when it answers, the user is signed in again
        /// </summary>
        public async Task<bool> RestoreLogin()
        {
            if (string.IsNullOrEmpty(SettingsService.Instance.Token)) return false;

            AuthenticationModel? me = (await Query<CurrentUserAuthDetailsResponse>($"query {{ me {{ {UserFields} }} }}"))?.me;
            if (me == null) return false;

            LoginData = me;
            return true;
        }

        public async Task<bool?> ForgotPassword(string email)
        {
            return (await Query<PasswordResponse>("mutation ($email: String!) { forgotPassword(email: $email) }", new { email }))?.forgotPassword;
        }

        public async Task<List<ServerModel>?> Servers()
        {
            return (await Query<ServerResponse>("query { servers { id publicKey endpointIp dns status allowedIps datacenter { name country countryName state city distance } } }"))?.servers;
        }

        public async Task<CurrentIpModel?> CurrentIp()
        {
            CurrentIpModel? ip = (await Query<CurrentIpResponse>("query { currentIp { ip country state city countryName isSecure isp } }"))?.currentIp;
            if (ip != null)
            {
                CurrentIpData = ip;
                CurrentIpChanged?.Invoke();
            }
            return ip;
        }

        public async Task<TunnelModel?> Tunnel(ServerModel server, string publicKey)
        {
            return (await Query<TunnelResponse>("mutation ($serverId: ID!, $publicKey: String!) { requestDetails(serverId: $serverId, publicKey: $publicKey) { tunnelIp } }", new { serverId = server.id, publicKey }))?.requestDetails;
        }

        public async Task<AppModel?> AppVersion(string channelName)
        {
            return (await Query<AppModel.AppVersionResponse>("query ($channel: String!) { app(channel: $channel) { id key name version checksum updateUrl } }", new { channel = channelName }))?.app;
        }

        /// <summary>
        /// Fetches the account's subscription, then tells who listens
        /// </summary>
        public async Task LoadSubscription()
        {
            AccountModel? account = (await Query<SubscriptionAccessResponse>("query { account { id active planName services subscriptions { status } } }"))?.account;
            if (account == null)
            {
                // no answer (API down or the request refused) is not an expired subscription: keep what we had
                SubscriptionState = SubscriptionState.Undetermined;
                SubscriptionAccessChanged?.Invoke();
                return;
            }

            bool active = account?.subscriptions?.Any(s => s.status is ChargebeeSubscriptionStatus.ACTIVE or ChargebeeSubscriptionStatus.IN_TRIAL or ChargebeeSubscriptionStatus.NON_RENEWING) == true;

            SubscriptionState = active ? SubscriptionState.Active : SubscriptionState.Expired;
            SubscriptionTierName = Enum.TryParse(account?.planName, true, out SubscriptionTier tier) ? tier : default;
            SubscribedServices = !active ? SubscriptionServices.None : (account!.services ?? Array.Empty<string>())
                .Aggregate(SubscriptionServices.None, (all, s) => all | (Enum.TryParse(s.Replace("_", ""), true, out SubscriptionServices one) ? one : SubscriptionServices.None));

            SubscriptionAccessChanged?.Invoke();
        }

        /// <summary>
        /// Whether our traffic goes through the VPN server: the address the other side sees is the server's endpoint.
        /// The tunnel comes up after the connect command, so it asks about once a second, and gives up within the 15 seconds Connect allows
        /// </summary>
        public async Task<bool> VpnIP_Async(string endpointIp, bool useFixedAddress)
        {
            using CancellationTokenSource giveUp = new(TimeSpan.FromSeconds(14));
            while (!giveUp.IsCancellationRequested)
            {
                try
                {
                    // a new connection each time: one opened before the tunnel was up does not go through it
                    RefreshClient();
                    string? seen = useFixedAddress ? (await client.GetStringAsync(Settings.Default.tunnel_check_url, giveUp.Token)).Trim() : (await CurrentIp().WaitAsync(giveUp.Token))?.ip;
                    if (seen == endpointIp) return true;
                }
                catch (Exception ex)
                {
                    // refused or failed: not yet
                    Logger.Log(typeof(ApiService), ex);
                }
                await Task.Delay(1000, giveUp.Token).ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);
            }
            return false;
        }

        /// <summary>
        /// Whether the API can be reached
        /// </summary>
        public async Task<bool> ClientHasInternet()
        {
            try
            {
                using HttpResponseMessage response = await client.GetAsync(Settings.Default.api_url);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A new client, so that no connection made before a connection change is reused
        /// </summary>
        public void RefreshClient()
        {
            client = new HttpClient();
        }
    }
}
