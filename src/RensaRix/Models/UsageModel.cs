/*
 * Collects per-service usage counters, each a TrackerLimitModel, for users, VPN, VPN plus,
 * identity protection and antivirus, alongside a list of strings. AccountModel holds one in its
 * usage field.
 */
namespace RensaRix.Models;

public class UsageModel
{
    public List<string> list;
    public TrackerLimitModel users;
    public TrackerLimitModel vpn;
    public TrackerLimitModel vpnPlus;
    public TrackerLimitModel identityProtection;
    public TrackerLimitModel antivirus;
    public UsageModel(
        List<string> list,
        TrackerLimitModel users,
        TrackerLimitModel vpn,
        TrackerLimitModel vpnPlus,
        TrackerLimitModel identityProtection,
        TrackerLimitModel antivirus
    )
    {
        this.list = list;
        this.users = users;
        this.vpn = vpn;
        this.vpnPlus = vpnPlus;
        this.identityProtection = identityProtection;
        this.antivirus = antivirus;
    }
}
