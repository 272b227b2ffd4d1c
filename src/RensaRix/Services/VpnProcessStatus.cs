/*
 * Lists the states of the VPN process; Idle is the first member and therefore the default value.
 */
namespace RensaRix.Services;

public enum VpnProcessStatus
{
    Idle,
    ConnectRequested,
    Connecting,
    Connected,
    Disconnecting,
    Cancelling,
    Reconnecting
}
