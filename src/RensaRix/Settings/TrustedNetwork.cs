using System.Net.NetworkInformation;

namespace RensaRix.Settings
{
    /// <summary>
    /// A network identified by name and interface type. Both are fixed at construction.
    /// </summary>
    public class TrustedNetwork
    {
        public string NetworkName { get; }
        public NetworkInterfaceType NetworkType { get; }

        // Parameter names match the properties so Newtonsoft can read the stored JSON back
        public TrustedNetwork(string networkName, NetworkInterfaceType networkType)
        {
            NetworkName = networkName;
            NetworkType = networkType;
        }
    }
}
