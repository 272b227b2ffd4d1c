/*
 * Checks that user.config files from versions 4 and 5 are imported into the settings, including
 * the fallback values when a version 5 port value cannot be parsed. It also checks that key
 * generation stores a matching X25519 key pair and its generation date. Each test instance resets
 * the shared settings singleton and points XDG_DATA_HOME at its own temporary folder. On Unix,
 * .NET resolves LocalApplicationData from XDG_DATA_HOME, so the config files these tests write go
 * into that folder, which Dispose deletes.
 */
using Newtonsoft.Json;
using Org.BouncyCastle.Crypto.Parameters;
using RensaRix.Services;
using RensaRix.Settings;
using RensaRix.Shared;
using Xunit;
using static RensaRix.Shared.Utilities;
using AppSettings = RensaRix.Properties.Settings;

namespace RensaRix.Tests;

public class ImportAndKeysTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own folder because xUnit creates a new instance for every test,
    /// so config files from one test do not reach another.
    /// </summary>
    private readonly string localAppData = Path.Combine(Path.GetTempPath(), "rr" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Saved so Dispose can restore the variable. Null means it was unset, and restoring null
    /// removes it again.
    /// </summary>
    private readonly string previousDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

    public ImportAndKeysTests()
    {
        // The settings are a process-wide singleton, so values from earlier tests are cleared
        // before this test runs.
        AppSettings.Default.Reset();
        Directory.CreateDirectory(localAppData);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", localAppData);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", previousDataHome);
        // Deletes the folder recursively, together with every user.config written beneath it.
        Directory.Delete(localAppData, true);
    }

    /// <summary>
    /// Writes one user.config for the given version folder. Each pair becomes a string-serialized
    /// setting element inside the named userSettings section. Values go into the XML unescaped, so
    /// callers must escape them where needed.
    /// </summary>
    private void WriteUserConfig(string version, string section, params (string Name, string Value)[] settings)
    {
        string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RensaRix", "RensaRix_Url_test", version);
        Directory.CreateDirectory(folder);
        string items = string.Concat(settings.Select(s => $"<setting name=\"{s.Name}\" serializeAs=\"String\"><value>{s.Value}</value></setting>"));
        File.WriteAllText(Path.Combine(folder, "user.config"),
            $"<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><userSettings><{section}>{items}</{section}></userSettings></configuration>");
    }

    [Fact]
    public void Import_LeavesVersion4And5SettingsInTheSettings()
    {
        // Version 4 settings sit in a section with a different settings class name than version 5.
        WriteUserConfig("4.1.0", "RensaRixUI.Properties.Settings", ("StateSelection", "True"), ("HideToTray", "True"));
        // The JSON contains quotes, so it is XML-escaped before it goes into the value element.
        string trusted = JsonConvert.SerializeObject(new List<TrustedNetwork> { new("Home", System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211) });
        // The numbers traced through the asserts below: malware 2 becomes BlockMalware, connect_on
        // 2 becomes OnUntrustedNetworks, default_port 1 becomes Custom, and update_channel 2
        // becomes Beta.
        WriteUserConfig("5.2.0", "RensaRix.Properties.Settings", ("token", "saved-token"), ("malware", "2"), ("connect_on", "2"),
            ("default_port", "1"), ("vpn_port", "2049"), ("trusted_networks", System.Security.SecurityElement.Escape(trusted)), ("update_channel", "2"),
            ("VPN_FavoriteRegions", "<ArrayOfString xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><string>US</string><string>DE</string></ArrayOfString>"));

        XMLParser.ImportVersion4Settings();
        XMLParser.TransferVersion5Settings();

        var settings = SettingsService.Instance;
        Assert.True(settings.StateSelection);
        Assert.True(settings.HideToTray);
        Assert.Equal("saved-token", settings.Token);
        Assert.Equal(Malware.BlockMalware, settings.Malware);
        Assert.Equal(ConnectAutomatically.OnUntrustedNetworks, settings.ConnectOn);
        Assert.Equal(DefaultPort.Custom, settings.DefaultPort);
        Assert.Equal(2049, settings.VpnPort);
        Assert.Equal("Home", Assert.Single(settings.TrustedNetworks).NetworkName);
        Assert.Equal(ApiService.Channel.Beta, settings.UpdateChannel);
        Assert.Equal(new[] { "US", "DE" }, AppSettings.Default.VPN_FavoriteRegions.Cast<string>());
    }

    [Fact]
    public void Import_BrokenVersion5PortsKeepTheDefaultsTheCodeSets()
    {
        // These non-default values are set first, so the asserts show that the import replaced
        // them.
        SettingsService.Instance.DefaultPort = DefaultPort.Custom;
        SettingsService.Instance.LastSuccessfulPort = 2049;
        // Neither "custom" nor "none" is a number. The expected results are LastSuccessful and the
        // first entry of AvailablePorts.
        WriteUserConfig("5.2.0", "RensaRix.Properties.Settings", ("default_port", "custom"), ("last_successful_port", "none"));

        XMLParser.TransferVersion5Settings();

        Assert.Equal(DefaultPort.LastSuccessful, SettingsService.Instance.DefaultPort);
        Assert.Equal(VpnService.AvailablePorts[0], SettingsService.Instance.LastSuccessfulPort);
    }

    [Fact]
    public void GenerateKeys_StoresANewX25519PairAndTheDate()
    {
        string previousPublic = SettingsService.Instance.PublicKey;
        // Subtracting one second leaves room for clock granularity in the range check below.
        DateTime before = DateTime.Now.AddSeconds(-1);

        VpnService.Instance.GenerateKeys();

        byte[] privateKey = Convert.FromBase64String(SettingsService.Instance.PrivateKey);
        byte[] publicKey = Convert.FromBase64String(SettingsService.Instance.PublicKey);
        Assert.Equal(32, privateKey.Length);
        // Recomputes the public key from the stored private key with BouncyCastle. It must match
        // the stored public key byte for byte.
        Assert.Equal(publicKey, new X25519PrivateKeyParameters(privateKey, 0).GeneratePublicKey().GetEncoded());
        Assert.NotEqual(previousPublic, SettingsService.Instance.PublicKey);
        Assert.InRange(VpnService.Instance.KeyGenerationDate, before, DateTime.Now);
    }
}
