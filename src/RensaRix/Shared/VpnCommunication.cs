/*
 * Fixed names kept in one place: the service name, the service pipe name and TelroZaName.
 */
namespace RensaRix.Shared
{
    public static class VpnCommunication
    {
        public const string RensaRixServiceName = "RensaRix Service";
        public const string RensaRixServicePipeName = "RensaRixServicePipe";
        public const string TelroZaName = "TelroZa";
    }
}
