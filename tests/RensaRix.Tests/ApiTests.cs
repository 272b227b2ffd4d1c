/*
 * Drives the app's ApiService, VpnService and related singletons against an ApiServer on a
 * loopback port. xUnit builds a new ApiTests for each fact, so every test gets reset settings, a
 * freshly probed port and a new server that the API and tunnel-check URLs point to, and Dispose
 * closes that server. Tests that need an account sign in first, and several close the server
 * partway through to see how the client reads a request that gets no answer.
 */
using System.Net;
using System.Net.Sockets;
using RensaRix.Models;
using RensaRix.Services;
using RensaRix.Shared;
using RensaRix.Stubs;
using Xunit;
using AppSettings = RensaRix.Properties.Settings;

namespace RensaRix.Tests;

/// <summary>
/// The jobs that go through the RensaRix API, against its stand-in (stubs/ApiServer) on a free loopback port.
/// </summary>
public class ApiTests : IDisposable
{
    /// <summary>
    /// These have to match an account in data/api.json: ApiServer compares the password exactly and
    /// the email ignoring case.
    /// </summary>
    private const string Email = "alice@example.com", Password = "correct-horse";
    private readonly ApiServer server;
    private readonly int port;

    public ApiTests()
    {
        AppSettings.Default.Reset();
        // Port 0 lets the OS pick a free loopback port. The probe is stopped at once so ApiServer
        // can take the port, and the port is kept so the last test can restart a server there.
        TcpListener probe = new(IPAddress.Loopback, 0);
        probe.Start();
        port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        server = new ApiServer(port);
        AppSettings.Default.api_url = server.GraphQLUrl;
        AppSettings.Default.tunnel_check_url = server.TunnelCheckUrl;
        ApiService.Instance.RefreshClient();
    }

    public void Dispose() => server.Dispose();

    [Fact]
    public async Task Login_SignsInAndRefusesAWrongPassword()
    {
        // A wrong password makes ApiServer's authenticate answer null with an errors entry, which
        // must leave no login stored.
        Assert.False(await ApiService.Instance.Login(Email, "wrong-password"));
        Assert.Null(ApiService.Instance.LoginData);

        Assert.True(await ApiService.Instance.Login(Email, Password));
        Assert.Equal("Alice Walker", InfoService.Instance.ClientName);
        Assert.Equal(Email, InfoService.Instance.ClientEmail);
    }

    [Fact]
    public async Task SavedToken_BringsTheLoginBackThroughMe()
    {
        await ApiService.Instance.Login(Email, Password);
        // With the saved login cleared, RestoreLogin has to rebuild it from the token through the
        // me field, which answers only for tokens that authenticate handed out.
        AppSettings.Default.LoginData = "";
        Assert.Null(ApiService.Instance.LoginData);

        Assert.True(await ApiService.Instance.RestoreLogin());
        Assert.Equal(Email, ApiService.Instance.LoginData.email);

        AppSettings.Default.LoginData = "";
        // An unknown token makes me answer null, so the restore fails and no login is left.
        SettingsService.Instance.Token = "not-a-token";
        Assert.False(await ApiService.Instance.RestoreLogin());
        Assert.Null(ApiService.Instance.LoginData);
    }

    [Fact]
    public async Task ForgotPassword_IsTrueOnlyForAKnownEmail()
    {
        Assert.True(await ApiService.Instance.ForgotPassword(Email));
        Assert.False(await ApiService.Instance.ForgotPassword("nobody@example.com"));
    }

    [Fact]
    public async Task CurrentIp_ShowsTheCallersAddressAndLocation()
    {
        bool raised = false;
        Utilities.Notification handler = () => raised = true;
        ApiService.Instance.CurrentIpChanged += handler;
        await ApiService.Instance.CurrentIp();
        ApiService.Instance.CurrentIpChanged -= handler;

        Assert.True(raised);
        // The tunnel-check endpoint returns the caller's address as text, and currentIp reports
        // the same address, so the two must agree.
        Assert.Equal(await new HttpClient().GetStringAsync(server.TunnelCheckUrl), InfoService.Instance.CurrentIpAddress);
        Assert.Equal("Virginia, United States", InfoService.Instance.CurrentIpCountryFullName);
    }

    [Fact]
    public async Task Servers_AreListedByDistanceFromTheCaller()
    {
        VpnService.Instance.Servers = null; // ReloadServers fetches only once the cache has expired
        Assert.True(await VpnService.Instance.ReloadServers());

        List<CountryModel> countries = await VpnService.Instance.Countries();
        Assert.Equal(new[] { "United States", "United Kingdom", "Germany" }, countries.Select(c => c.Name));
        // Countries must come in ascending distance; ApiServer puts each datacenter's haversine
        // distance from the caller's location into the server list.
        Assert.Equal(countries.Select(c => c.Distance).Order(), countries.Select(c => c.Distance));
        Assert.Equal(new[] { "Ashburn", "Ashburn", "Los Angeles" }, (await VpnService.Instance.GetServersOf("US")).Select(s => s.datacenter.city));
        Assert.Equal(new[] { "Munich" }, VpnService.Instance.GetServersOf("DE", "Bavaria").Select(s => s.datacenter.city));
    }

    [Fact]
    public async Task Subscription_IsExpiredUntilPaid()
    {
        await ApiService.Instance.Login(Email, Password);
        await ApiService.Instance.LoadSubscription();
        // Before MarkPaid, the account field answers active false, with no plan and empty
        // services.
        Assert.Equal(SubscriptionState.Expired, ApiService.Instance.SubscriptionState);
        Assert.False(ApiService.Instance.SubscribedServices.HasFlag(ApiService.SubscriptionServices.VPN));
        Assert.False(AntivirusService.Instance.IsOn);

        bool raised = false;
        Utilities.Notification handler = () => raised = true;
        ApiService.Instance.SubscriptionAccessChanged += handler;
        server.MarkPaid(Email, "VS_ONE");
        await ApiService.Instance.LoadSubscription();
        ApiService.Instance.SubscriptionAccessChanged -= handler;

        Assert.True(raised);
        Assert.Equal(SubscriptionState.Active, ApiService.Instance.SubscriptionState);
        Assert.True(ApiService.Instance.SubscribedServices.HasFlag(ApiService.SubscriptionServices.VPN));
        Assert.Equal(ApiService.SubscriptionTier.VS_ONE, ApiService.Instance.SubscriptionTierName);
        Assert.True(AntivirusService.Instance.IsOn);

        // no answer is not an expiry: the services stay as they were
        server.Dispose();
        await ApiService.Instance.LoadSubscription();
        Assert.Equal(SubscriptionState.Undetermined, ApiService.Instance.SubscriptionState);
        Assert.True(ApiService.Instance.SubscribedServices.HasFlag(ApiService.SubscriptionServices.VPN));
    }

    [Fact]
    public async Task Tunnel_GivesAPaidAccountOneAddressPerKey()
    {
        await ApiService.Instance.Login(Email, Password);
        ServerModel target = (await ApiService.Instance.Servers())[0];
        string key = Tunnel.Keypair.Generate().Public;
        // ApiServer refuses requestDetails until the account has a plan, so the unpaid tunnel
        // request yields null.
        Assert.Null(await ApiService.Instance.Tunnel(target, key));

        server.MarkPaid(Email, "VPN_PLUS");
        // Addresses are handed out in the order keys first appear: the first key gets
        // tunnelNetwork followed by 0.2/32 and the next gets 0.3/32. A repeated key gets its
        // stored address back, and a new key gets a different one.
        string address = (await ApiService.Instance.Tunnel(target, key)).tunnelIp;
        Assert.False(string.IsNullOrEmpty(address));
        Assert.Equal(address, (await ApiService.Instance.Tunnel(target, key)).tunnelIp);
        Assert.NotEqual(address, (await ApiService.Instance.Tunnel(target, Tunnel.Keypair.Generate().Public)).tunnelIp);
    }

    [Fact]
    public async Task Update_DownloadsTheChannelsFileWithItsChecksum()
    {
        SettingsService.Instance.UpdateChannel = ApiService.Channel.Beta;
        AppModel app = await ApiService.Instance.AppVersion(InfoService.Instance.SelectedUpdateChannel);
        // The app answer comes from the channel's entry, with updateUrl under /files/ and the
        // file's lowercase hex SHA-256 as the checksum.
        Assert.Equal("6.2.0", app.version);

        string path = Path.GetTempFileName();
        List<double?> progress = new();
        using (var download = new Utilities.HttpClientDownloadWithProgress(app.updateUrl, path))
        {
            download.ProgressChanged += (total, downloaded, percent) => progress.Add(percent);
            await download.StartDownload();
        }

        // The last progress report must be 100 percent, and the downloaded file must hash to the
        // advertised checksum.
        Assert.Equal(100, progress.Last());
        Assert.Equal(app.checksum, Utilities.Sha256FileChecksum(path));
        File.Delete(path);
    }

    [Fact]
    public async Task TunnelCheckAndInternet_NeedTheApiUp()
    {
        // without a tunnel the API sees our own address; through one it would see the VPN server's endpoint
        string seen = (await ApiService.Instance.CurrentIp()).ip;
        ServerModel vpnServer = (await ApiService.Instance.Servers())[0];
        Assert.True(await ApiService.Instance.ClientHasInternet());
        Assert.True(await ApiService.Instance.VpnIP_Async(seen, true));
        Assert.True(await ApiService.Instance.VpnIP_Async(seen, false));
        // The API sees the loopback caller rather than the endpoint, so false is expected;
        // WaitAsync throws a TimeoutException if the check runs past 15 s.
        Assert.False(await ApiService.Instance.VpnIP_Async(vpnServer.endpointIp, true).WaitAsync(TimeSpan.FromSeconds(15))); // within Connect's 15 s

        server.Dispose();
        Assert.False(await ApiService.Instance.ClientHasInternet());
        Assert.False(await ApiService.Instance.VpnIP_Async(seen, true));

        // the check keeps asking while the tunnel comes up: refused requests count as "not yet"
        Task<bool> check = ApiService.Instance.VpnIP_Async(seen, true);
        await Task.Delay(2000);
        using ApiServer back = new(port);
        Assert.True(await check);
    }
}
