/*
 * Holds a tunnel IP; TunnelResponse wraps one TunnelModel under requestDetails.
 */
namespace RensaRix.Models;

public class TunnelModel
{
    public string tunnelIp;
    public TunnelModel(string tunnelIp)
    {
        this.tunnelIp = tunnelIp;
    }
}

public class TunnelResponse
{
    public TunnelModel requestDetails;
}
