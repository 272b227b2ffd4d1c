using Newtonsoft.Json;

namespace RensaRix.Shared
{
    /// <summary>
    /// Immutable command message: Cmd and Data are set only by the constructor.
    /// </summary>
    public class VpnCommand
    {
        public enum Command
        {
            Connect,
            Disconnect,
            SetConnectAutomatically
        }

        // A member can't share the name of the nested enum, so the property is written out under the name "Command"
        [JsonProperty("Command")]
        public Command Cmd { get; }

        public string Data { get; }

        /// <summary>
        /// Newtonsoft binds the JSON "Command" and "Data" values to these parameters by name,
        /// ignoring case.
        /// </summary>
        public VpnCommand(Command command, string data)
        {
            Cmd = command;
            Data = data;
        }
    }
}
