/*
 * Checks that the update channel setting is stored as a number and raises a change notification,
 * and that the ConnectOn mode decides whether the current network allows auto-connect. Each test
 * resets the shared settings in the constructor.
 */
using RensaRix.Services;
using RensaRix.Settings;
using Xunit;
using static RensaRix.Shared.Utilities;
using AppSettings = RensaRix.Properties.Settings;

namespace RensaRix.Tests;

public class SettingsTests
{
    public SettingsTests() => AppSettings.Default.Reset();

    [Fact]
    public void UpdateChannel_ReadsTheUintSettingAsTheChannel()
    {
        // The stored value 2 reads back as Beta.
        AppSettings.Default.update_channel = 2u;
        Assert.Equal(ApiService.Channel.Beta, SettingsService.Instance.UpdateChannel);

        bool changed = false;
        SettingsService.Notification handler = () => changed = true;
        SettingsService.Instance.SettingChanged += handler;
        SettingsService.Instance.UpdateChannel = ApiService.Channel.Alpha;
        // The handler is removed before the asserts so the singleton keeps no reference to it
        // after this test.
        SettingsService.Instance.SettingChanged -= handler;

        Assert.True(changed);
        Assert.Equal(1u, AppSettings.Default.update_channel);
        // After setting Alpha, InfoService reports the channel name in upper case.
        Assert.Equal("ALPHA", InfoService.Instance.SelectedUpdateChannel);
    }

    [Fact]
    public void ConnectOn_AllowsTheNetworkAsTheSettingSays()
    {
        SettingsService.Instance.ConnectOn = ConnectAutomatically.Off;
        Assert.False(VpnService.ConnectOnAllowsNetwork());

        SettingsService.Instance.ConnectOn = ConnectAutomatically.Always;
        Assert.True(VpnService.ConnectOnAllowsNetwork());

        // This passes while no network is trusted, and fails once the current network is trusted.
        SettingsService.Instance.ConnectOn = ConnectAutomatically.OnUntrustedNetworks;
        Assert.True(VpnService.ConnectOnAllowsNetwork());

        // The trusted entry is built from the name and type of the network that is connected right
        // now.
        SettingsService.Instance.TrustedNetworks = new() { new TrustedNetwork(InfoService.Instance.NetworkName, GetConnectedNetworkType()) };
        Assert.False(VpnService.ConnectOnAllowsNetwork());
    }
}
