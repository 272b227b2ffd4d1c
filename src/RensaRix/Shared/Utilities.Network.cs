using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace RensaRix.Shared
{
    public partial class Utilities
    {
        public delegate void Notification();

        public static string ConfigFolder
        {
            get
            {
                // The Create option and CreateDirectory make sure the folder exists on every
                // access.
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "RensaRix");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        public static string AppRoot => AppContext.BaseDirectory;

        private static readonly Regex EmailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public static bool IsEmailValid(string email)
        {
            // Null is treated as empty and never matches.
            return EmailRegex.IsMatch(email ?? "");
        }

        public static void OpenInDefaultBrowser(string url)
        {
            // UseShellExecute must be true for a URL to open in the default browser, because .NET
            // Core defaults it to false.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }

        /// <summary>
        /// the interface that is up, is no loopback or tunnel, and has a gateway: the network the machine is connected through
        /// </summary>
        private static NetworkInterface ConnectedNetworkInterface()
        {
            // Takes the first match in enumeration order, or null when none qualifies. With
            // several qualifying adapters, the enumeration order decides which one is used.
            return NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n =>
                n.OperationalStatus == OperationalStatus.Up &&
                n.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                n.NetworkInterfaceType != NetworkInterfaceType.Tunnel &&
                n.GetIPProperties().GatewayAddresses.Count > 0);
        }

        /// <summary>
        /// the name Windows gives the network the machine is connected through (for Wi-Fi, its SSID); where it gives none, the interface's name
        /// </summary>
        public static string GetConnectedNetworkName()
        {
            NetworkInterface adapter = ConnectedNetworkInterface();
            // Falls back from the Windows network name to the adapter name, then to an empty
            // string when no adapter qualifies. Never null.
            return (adapter == null ? null : WindowsNetworkName(adapter)) ?? adapter?.Name ?? string.Empty;
        }

        /// <summary>
        /// the Network List Manager's name of the network connected through this adapter; null where there is none
        /// </summary>
        private static string WindowsNetworkName(NetworkInterface adapter)
        {
            // Network List Manager connections are matched by adapter GUID. A non-Windows system
            // or an adapter Id that is not a GUID returns null.
            if (!OperatingSystem.IsWindows() || !Guid.TryParse(adapter.Id, out Guid adapterId))
                return null;
            try
            {
                var manager = (INetworkListManager)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("DCB00C01-570F-4A9B-8D69-199FDBA5723B")));
                IEnumNetworkConnections connections = manager.GetNetworkConnections();
                // Next returns 0 (S_OK) only when the one requested connection was fetched. Any
                // other result, or fetched 0, ends the loop.
                while (connections.Next(1, out INetworkConnection connection, out uint fetched) == 0 && fetched == 1)
                {
                    if (connection.GetAdapterId() == adapterId)
                        return connection.GetNetwork().GetName();
                }
            }
            catch (Exception)
            {
                // no Network List Manager to ask
            }
            return null;
        }

        // The Network List Manager's COM interfaces (netlistmgr.h), up to the last method called, in their vtable order
        [ComImport, Guid("DCB00000-570F-4A9B-8D69-199FDBA5723B"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
        private interface INetworkListManager
        {
            /// <summary>
            /// Declared only to hold its vtable slot. COM calls by slot, so these methods cannot be
            /// removed or reordered while a later one is called.
            /// </summary>
            [return: MarshalAs(UnmanagedType.Interface)] object GetNetworks(int flags);
            INetwork GetNetwork(Guid networkId);
            IEnumNetworkConnections GetNetworkConnections();
        }

        [ComImport, Guid("DCB00006-570F-4A9B-8D69-199FDBA5723B"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
        private interface IEnumNetworkConnections
        {
            /// <summary>
            /// Holds the slot before Next.
            /// </summary>
            [return: MarshalAs(UnmanagedType.Interface)] object GetNewEnum();
            /// <summary>
            /// PreserveSig returns the HRESULT directly, so the enumeration's end does not raise an
            /// exception.
            /// </summary>
            [PreserveSig] int Next(uint count, out INetworkConnection connection, out uint fetched);
        }

        [ComImport, Guid("DCB00005-570F-4A9B-8D69-199FDBA5723B"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
        private interface INetworkConnection
        {
            /// <summary>
            /// These five methods precede GetAdapterId in the vtable and must stay in this order.
            /// </summary>
            INetwork GetNetwork();
            short IsConnectedToInternet();
            short IsConnected();
            int GetConnectivity();
            Guid GetConnectionId();
            Guid GetAdapterId();
        }

        [ComImport, Guid("DCB00002-570F-4A9B-8D69-199FDBA5723B"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
        private interface INetwork
        {
            /// <summary>
            /// First method of INetwork after the IDispatch members.
            /// </summary>
            string GetName();
        }

        public static NetworkInterfaceType GetConnectedNetworkType()
        {
            // Unknown when no adapter qualifies.
            return ConnectedNetworkInterface()?.NetworkInterfaceType ?? NetworkInterfaceType.Unknown;
        }

        /// <summary>
        /// lower-case hex SHA-256 of the file
        /// </summary>
        public static string Sha256FileChecksum(string path)
        {
            using var stream = File.OpenRead(path);
            return Convert.ToHexStringLower(SHA256.HashData(stream));
        }

        /// <summary>
        /// Owns its HttpClient, which is disposed with this object.
        /// </summary>
        public class HttpClientDownloadWithProgress : IDisposable
        {
            public delegate void ProgressChangedHandler(long? totalFileSize, long totalBytesDownloaded, double? progressPercentage);
            public event ProgressChangedHandler ProgressChanged;

            private readonly string downloadUrl;
            private readonly string destinationPath;
            private readonly HttpClient httpClient = new HttpClient();

            public HttpClientDownloadWithProgress(string downloadUrl, string destinationPath)
            {
                this.downloadUrl = downloadUrl;
                this.destinationPath = destinationPath;
            }

            public async Task StartDownload()
            {
                // ResponseHeadersRead returns once headers arrive, so the body is streamed to disk
                // rather than buffered in memory.
                using var response = await httpClient.GetAsync(downloadUrl, HttpCompletionOption.ResponseHeadersRead);
                response.EnsureSuccessStatusCode();
                // Null when the server sends no Content-Length.
                long? totalFileSize = response.Content.Headers.ContentLength;

                using var content = await response.Content.ReadAsStreamAsync();
                // FileMode.Create truncates an existing file at this path.
                using var file = new FileStream(destinationPath, FileMode.Create, FileAccess.Write, FileShare.None);
                // 81920 bytes matches the default buffer size of Stream.CopyTo.
                var buffer = new byte[81920];
                long totalBytesDownloaded = 0;
                int lastWholePercent = -1;
                int read;
                while ((read = await content.ReadAsync(buffer)) > 0)
                {
                    await file.WriteAsync(buffer.AsMemory(0, read));
                    totalBytesDownloaded += read;

                    // With 40,000,000 total bytes and 10,000,000 read, the result is 25.0. An
                    // unknown or zero size gives null.
                    double? progressPercentage = totalFileSize > 0 ? Math.Round(100.0 * totalBytesDownloaded / totalFileSize.Value, 2) : null;
                    // raised once per whole percent when the size is known, else for every chunk
                    if (progressPercentage is null || (int)progressPercentage > lastWholePercent)
                    {
                        // For example, after 25.0 is reported, 25.3 truncates to 25 and is
                        // skipped, while 26.01 is reported. A null percentage resets the counter
                        // to -1.
                        lastWholePercent = (int)(progressPercentage ?? -1);
                        ProgressChanged?.Invoke(totalFileSize, totalBytesDownloaded, progressPercentage);
                    }
                }
            }

            public void Dispose()
            {
                httpClient.Dispose();
            }
        }
    }
}
