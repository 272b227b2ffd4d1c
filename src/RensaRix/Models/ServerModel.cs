/*
 * Server record with id, public key, endpoint IP, DNS map, status, allowed IPs and its datacenter.
 * ServerResponse wraps a list of these.
 */
namespace RensaRix.Models;

public class ServerModel
{
    public string id;
    public string publicKey;
    public string endpointIp;
    public Dictionary<string, string> dns;
    public string status;
    public List<string> allowedIps;
    public DatacenterModel datacenter;
    /// <summary>
    /// Recomputed on every read. For example, datacenter name dc1, countryName Canada and state
    /// Ontario give "(dc1): Canada: Ontario". Reading Name with a null datacenter throws
    /// NullReferenceException.
    /// </summary>
    public string Name => $"({datacenter.name}): {datacenter.countryName}: {datacenter.state}";
    public ServerModel(string id, string publicKey, string endpointIp, Dictionary<string, string> dns, string status, List<string> allowedIps, DatacenterModel datacenter)
    {
        this.id = id;
        this.publicKey = publicKey;
        this.endpointIp = endpointIp;
        this.dns = dns;
        this.status = status;
        this.allowedIps = allowedIps;
        this.datacenter = datacenter;
    }
}

public class ServerResponse
{
    public List<ServerModel> servers;
}
