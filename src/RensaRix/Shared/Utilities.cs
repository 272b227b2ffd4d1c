using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace RensaRix.Shared
{
    public partial class Utilities
    {
        #region Architecture & OS version
        public static string Architecture
        {
            get
            {
                if (!Environment.Is64BitOperatingSystem)
                    return "x86";
                return "x64";
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static System.Version GetOSVersion()
        {
            return Environment.OSVersion.Version;
        }

        public static bool IsWindows7OrEarlier
        {
            get
            {
                var win_ver = Environment.OSVersion.Version;
                if (win_ver.Major > 6)
                {
                    return false;
                }
                else if ((win_ver.Major == 6 && win_ver.Minor > 1))
                {
                    return false;
                }

                return true;
            }
        }

        public static bool IsWindows8Plus
        {
            get
            {
                var win_ver = Environment.OSVersion.Version;
                if (win_ver.Major > 6)
                {
                    return true;
                }
                else if ((win_ver.Major == 6 && win_ver.Minor > 1))
                { 
                    return true;
                }
                
                return false;
            }
        }

        public static bool IsWindows10Plus
        {
            get
            {
                if (Environment.OSVersion.Version.Major > 6)
                {
                    return true;
                }
                return false;
            }
        }

        public static bool IsWindows11Plus
        {
            get
            {
                var win_ver = Environment.OSVersion.Version;
                if (win_ver.Major > 6 && win_ver.Build >= 22000)
                {
                    return true;
                }

                return false;
            }
        }

        public static string OSFullName
        {
            get
            {
                string os = string.Empty;

                if (IsWindows11Plus)
                {
                    os = "Windows 11";
                }
                else if (IsWindows10Plus)
                {
                    os = "Windows 10";
                }
                else if (IsWindows8Plus)
                {
                    os = "Windows 8";
                }
                else
                {
                    os = "Windows 7";
                }

                return os;
            }
        }

        public static string OSBaseName
        {
            get
            {
                return "Windows";
            }
        }
        #endregion

        public static bool Debug
        {
#if DEBUG
            get { return true; }
#else
            get { return false; }
#endif
        }

        public static System.Version Version
        {
            get
            {
                return Assembly.GetEntryAssembly().GetName().Version;
            }
        }

        public static System.Version ServiceVersion()
        {
            try
            {
                return new System.Version(FileVersionInfo.GetVersionInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "RensaRix", "Service", VpnCommunication.TelroZaName + ".exe")).FileVersion);
            }
            catch
            {
                try
                {
                    return new System.Version(FileVersionInfo.GetVersionInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "RensaRix", "Service", VpnCommunication.TelroZaName + ".exe")).FileVersion);
                }
                catch
                {
                    return new System.Version(0, 0, 0, 0);
                }
            }
        }

        private static string _TempFolder;
        public static string TempFolder
        {
            get
            {
                if (!string.IsNullOrEmpty(_TempFolder))
                {
                    return _TempFolder;
                }

                _TempFolder = Path.Combine(Path.GetTempPath(), "RensaRix");
                Directory.CreateDirectory(_TempFolder);

                return _TempFolder;
            }
            set
            {
                Directory.CreateDirectory(value);
                _TempFolder = value;
            }
        }




        private static readonly Regex InvalidChar = new Regex("[\x00\x0a\x0d]");
        private static readonly Regex NeedsQuotes = new Regex(@"\s|""");
        private static readonly Regex EscapeQuote = new Regex(@"(\\*)(""|$)");

        public static string EscapeArguments(params string[] args)
        {
            var arguments = new StringBuilder();
            for (int carg = 0; args != null && carg < args.Length; carg++)
            {
                if (args[carg] == null)
                {
                    throw new ArgumentNullException("args[" + carg + "]");
                }
                if (InvalidChar.IsMatch(args[carg]))
                {
                    throw new ArgumentOutOfRangeException("args[" + carg + "]");
                }
                if (args[carg] == string.Empty)
                {
                    arguments.Append("\"\"");
                }
                else if (!NeedsQuotes.IsMatch(args[carg]))
                {
                    arguments.Append(args[carg]);
                }
                else
                {
                    arguments.Append('"');
                    arguments.Append(EscapeQuote.Replace(args[carg], m =>
                        m.Groups[1].Value + m.Groups[1].Value +
                        (m.Groups[2].Value == "\"" ? "\\\"" : "")));
                    arguments.Append('"');
                }
                if (carg + 1 < args.Length)
                    arguments.Append(' ');
            }

            return arguments.ToString();
        }

        public static bool IsConnectedNetworkWiFi()
        {
            try
            {
                NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface networkInterface in interfaces)
                {
                    if (networkInterface.OperationalStatus.Equals(OperationalStatus.Up))
                    {
                        if (networkInterface.NetworkInterfaceType.Equals(NetworkInterfaceType.Wireless80211) ||
                            networkInterface.NetworkInterfaceType.Equals(NetworkInterfaceType.Wwanpp) ||
                            networkInterface.NetworkInterfaceType.Equals(NetworkInterfaceType.Wwanpp2) ||
                            networkInterface.NetworkInterfaceType.Equals(NetworkInterfaceType.Wman))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(typeof(Utilities), ex, IsDebug: false, true, null, "IsConnectedNetworkWiFi");
            }

            return false;
        }

        #region Classes
        public class TimedCache<T>
        {
            DateTime creation_time;
            T data;

            TimeSpan expiry_period;

            /// <summary>
            /// if expired, return default(T)
            /// </summary>
            public T Data
            {
                get
                {
                    if (!this.IsExpired())
                    {
                        return data;
                    }

                    return default(T);
                }
            }

            /// <summary>
            /// does not check it this data is valid
            /// </summary>
            public T GetData()
            {
                return this.data;
            }

            public TimedCache(T data, TimeSpan expiry_period)
            {
                this.data = data;
                if (data != null)
                {
                    this.creation_time = DateTime.Now;
                }
                else
                {
                    this.creation_time = new DateTime(1970, 1, 1, 1, 1, 1);
                }
                this.expiry_period = expiry_period;
            }

            /// <summary>
            /// data expire if T is set to null or expiry period expired
            /// </summary>
            public bool IsExpired()
            {
                return DateTime.Now > creation_time.Add(expiry_period);
            }

            public void Obsolete()
            {
                this.creation_time = new DateTime(1970, 1, 1, 1, 1, 1);
            }
        }
        #endregion

        #region Enums
        public enum DefaultPort
        {
            LastSuccessful,
            Custom
        }




        public enum ConnectAutomatically
        {
            Off = 0,
            OnWirelessNetwork = 1,
            OnUntrustedNetworks = 2,
            Always = 3
        }

        public enum Malware
        {
            Off = 0,
            BlockAds = 1,
            BlockMalware = 2,
            BlockBoth = 3
        }
        #endregion

        #region Service controller
        public static class ServiceControl
        {
            private struct SECURITY_DESCRIPTOR
            {
                public byte revision;
                public byte size;
                public short control;
                public IntPtr owner;
                public IntPtr group;
                public IntPtr sacl;
                public IntPtr dacl;
            }

            // Get the security descriptor for the service
            // Call with lpSecDesrBuf=null and bufSize=0 to get the size needed in bufSizeNeeded
            //
            [DllImport("advapi32.dll", SetLastError = true)]
            static extern bool
            QueryServiceObjectSecurity
            (
                IntPtr serviceHandle,
                System.Security.AccessControl.SecurityInfos secInfo,
                ref SECURITY_DESCRIPTOR lpSecDesrBuf,
                uint bufSize,
                out uint bufSizeNeeded
            );

            // Get the security descriptor for the service
            // Call with lpSecDesrBuf=null and bufSize=0 to get the size needed in bufSizeNeeded
            //
            [DllImport("advapi32.dll", SetLastError = true)]
            static extern bool
            QueryServiceObjectSecurity
            (
                SafeHandle serviceHandle,
                System.Security.AccessControl.SecurityInfos secInfo,
                byte[] lpSecDesrBuf,
                uint bufSize,
                out uint bufSizeNeeded
            );

            // Set the security descriptor for the service
            //
            [DllImport("advapi32.dll", SetLastError = true)]
            static extern bool
            SetServiceObjectSecurity
            (
                SafeHandle serviceHandle,
                System.Security.AccessControl.SecurityInfos secInfos,
                byte[] lpSecDesrBuf
            );

            public static void SetServicePermissions(string service, string username)
            {
                using var scm = new ServiceController(service, ".");
                var status = scm.Status;
                
                byte[] psd = new byte[0];
                UInt32 bufSizeNeeded;
                bool ok = QueryServiceObjectSecurity(scm.ServiceHandle, System.Security.AccessControl.SecurityInfos.DiscretionaryAcl, psd, 0, out bufSizeNeeded);
                
                if (ok == false)
                {
                    int err = Marshal.GetLastWin32Error();
                    if (err == 122 || err == 0)
                    {
                        // ERROR_INSUFFICIENT_BUFFER
                        // expected, indicates that the buffer was too small
                        // bufSizeNeeded indicates the needed size
                        // so, create a buffer of the specified size and call the function again
                        psd = new byte[bufSizeNeeded];
                        ok = QueryServiceObjectSecurity(scm.ServiceHandle, System.Security.AccessControl.SecurityInfos.DiscretionaryAcl, psd, bufSizeNeeded, out bufSizeNeeded);
                    }
                    else
                    {
                        throw new System.ApplicationException("error calling QueryServiceObjectSecurity() to get DACL for " + username + ": error code=" + err);
                    }
                }

                if (!ok)
                {
                    throw new System.ApplicationException("error calling QueryServiceObjectSecurity(2) to get DACL for " + username + ": error code=" + Marshal.GetLastWin32Error());
                }

                RawSecurityDescriptor sd = new RawSecurityDescriptor(psd, 0);
 
                RawAcl dacl = sd.DiscretionaryAcl;                
                DiscretionaryAcl fsDacl = new DiscretionaryAcl(false, false, dacl);
                
                // Convert String Account to SID.
                SecurityIdentifier AccountSID = new NTAccount(username).Translate(typeof(SecurityIdentifier)) as SecurityIdentifier;
                
                // Add ACE to Grant Access.
                fsDacl.AddAccess(AccessControlType.Allow, AccountSID, 247, InheritanceFlags.None, PropagationFlags.None);

                var daclByte = new byte[fsDacl.BinaryLength];
                fsDacl.GetBinaryForm(daclByte, 0);
                sd.DiscretionaryAcl = new RawAcl(daclByte, 0);

                var psdByte = new byte[sd.BinaryLength];
                sd.GetBinaryForm(psdByte, 0);
                ok = SetServiceObjectSecurity(scm.ServiceHandle, System.Security.AccessControl.SecurityInfos.DiscretionaryAcl, psdByte);
                if (!ok)
                {
                    throw new System.ApplicationException("error calling SetServiceObjectSecurity(); error code=" + Marshal.GetLastWin32Error());
                }
            }

            public static void RevokeServicePermissions(string service, string username)
            {
                using var scm = new ServiceController(service, ".");
                var status = scm.Status;

                byte[] psd = new byte[0];
                UInt32 bufSizeNeeded;
                bool ok = QueryServiceObjectSecurity(scm.ServiceHandle, System.Security.AccessControl.SecurityInfos.DiscretionaryAcl, psd, 0, out bufSizeNeeded);

                if (ok == false)
                {
                    int err = Marshal.GetLastWin32Error();
                    if (err == 122 || err == 0)
                    {
                        // ERROR_INSUFFICIENT_BUFFER
                        // expected, indicates that the buffer was too small
                        // bufSizeNeeded indicates the needed size
                        // so, create a buffer of the specified size and call the function again
                        psd = new byte[bufSizeNeeded];
                        ok = QueryServiceObjectSecurity(scm.ServiceHandle, System.Security.AccessControl.SecurityInfos.DiscretionaryAcl, psd, bufSizeNeeded, out bufSizeNeeded);
                    }
                    else
                    {
                        throw new System.ApplicationException("error calling QueryServiceObjectSecurity() to get DACL for " + username + ": error code=" + err);
                    }
                }
                
                if (!ok)
                {
                    throw new System.ApplicationException("error calling QueryServiceObjectSecurity(2) to get DACL for " + username + ": error code=" + Marshal.GetLastWin32Error());
                }

                RawSecurityDescriptor sd = new RawSecurityDescriptor(psd, 0);

                RawAcl dacl = sd.DiscretionaryAcl;
                DiscretionaryAcl fsDacl = new DiscretionaryAcl(false, false, dacl);

                // Convert String Account to SID.
                SecurityIdentifier AccountSID = new NTAccount(username).Translate(typeof(SecurityIdentifier)) as SecurityIdentifier;
                
                fsDacl.RemoveAccess(AccessControlType.Allow, AccountSID, 247, InheritanceFlags.None, PropagationFlags.None);

                var daclByte = new byte[fsDacl.BinaryLength];
                fsDacl.GetBinaryForm(daclByte, 0);
                sd.DiscretionaryAcl = new RawAcl(daclByte, 0);

                var psdByte = new byte[sd.BinaryLength];
                sd.GetBinaryForm(psdByte, 0);
                ok = SetServiceObjectSecurity(scm.ServiceHandle, System.Security.AccessControl.SecurityInfos.DiscretionaryAcl, psdByte);
                if (!ok)
                {
                    throw new System.ApplicationException("error calling SetServiceObjectSecurity(); error code=" + Marshal.GetLastWin32Error());
                }
            }

            public static bool StartService(string service)
            {
                try
                {
                    string sc_exe_path = Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\sc.exe";

                    bool is_successful = false;

                    ProcessStartInfo start_info = new ProcessStartInfo();
                    start_info.FileName = sc_exe_path;
                    start_info.WorkingDirectory = Path.GetDirectoryName(sc_exe_path);
                    start_info.Arguments = "start " + EscapeArguments(service);
                    start_info.RedirectStandardOutput = true;
                    start_info.RedirectStandardError = true;
                    start_info.UseShellExecute = false;
                    start_info.CreateNoWindow = true;

                    using Process process = new Process();

                    process.ErrorDataReceived += (sender, e) =>
                    {
                        if (!string.IsNullOrWhiteSpace(e.Data))
                        {
                            Logger.Log(typeof(ServiceControl), new Exception(e.Data), IsDebug: false, true, null, "StartService");
                        }
                    };
                    process.OutputDataReceived += (sender, e) =>
                    {
                        if (!string.IsNullOrWhiteSpace(e.Data))
                        {
                            if (e.Data.Contains("PID") ||
                                e.Data.Contains("An instance of the service is already running."))
                            {
                                is_successful = true;
                            }
                        }
                    };

                    process.StartInfo = start_info;
                    process.EnableRaisingEvents = true;
                    process.Start();

                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    process.WaitForExit();

                    return IsServiceLaunched(service);
                }
                catch (Exception ex)
                {
                        
                    Logger.Log(typeof(ServiceControl),
                        $"Service controller failed to start the {service} service, {ex} - {ex.Message}",
                        writeConsole: false,
                        writeFile: false,
                        null,
                        "StartService",
                        false);

                    Shared.Logger.Log(typeof(ServiceControl), ex, IsDebug: false, true, null, "StartService");
                }

                return false;
            }

            public static bool StopService(string service)
            {
                try
                {
                    string sc_exe_path = Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\sc.exe";

                    bool is_successful = false;

                    ProcessStartInfo start_info = new ProcessStartInfo();
                    start_info.FileName = sc_exe_path;
                    start_info.WorkingDirectory = Path.GetDirectoryName(sc_exe_path);
                    start_info.Arguments = "stop " + EscapeArguments(service);
                    start_info.RedirectStandardOutput = true;
                    start_info.RedirectStandardError = true;
                    start_info.UseShellExecute = false;
                    start_info.CreateNoWindow = true;

                    using Process process = new Process();

                    process.ErrorDataReceived += (sender, e) =>
                    {
                        if (!string.IsNullOrWhiteSpace(e.Data))
                        {
                            Logger.Log(typeof(ServiceControl), new Exception(e.Data), IsDebug: false, true, null, "StopService");
                        }
                    };
                    process.OutputDataReceived += (sender, e) =>
                    {
                        if (!string.IsNullOrWhiteSpace(e.Data))
                        {
                            if (e.Data.Contains("SERVICE_EXIT_CODE") || 
                                e.Data.Contains("The service has not been started."))
                            {
                                is_successful = true;
                            }
                        }
                    };

                    process.StartInfo = start_info;
                    process.EnableRaisingEvents = true;
                    process.Start();

                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    process.WaitForExit();

                    // sc returns while the service may still be stopping: wait until it has stopped
                    using ServiceController scm = new ServiceController(service);
                    scm.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.Log(typeof(ServiceControl),
                        $"Service controller failed to stop the {service} service, {ex} - {ex.Message}", 
                        writeConsole: false, 
                        writeFile: false, 
                        null, 
                        "StopService",
                        false);

                    Shared.Logger.Log(typeof(ServiceControl), ex, IsDebug: false, true, null, "StopService");
                }

                return false;
            }
            
            public static bool RestartService(string service)
            {
                bool restarted = StopService(service) && StartService(service);
                Task.Delay(1500).Wait();

                return restarted;
            }

            public static bool IsServiceRunning(string service)
            {
                using ServiceController scm = new ServiceController(service);
                return scm.Status == ServiceControllerStatus.Running;
            }

            public static bool IsServiceLaunched(string service)
            {
                using ServiceController scm = new ServiceController(service);
                return scm.Status == ServiceControllerStatus.Running || scm.Status == ServiceControllerStatus.StartPending;
            }

            public static void EnsureServiceIsRunning(string service)
            {
                using ServiceController scm = new ServiceController(service);
                
                switch (scm.Status)
                {
                    case ServiceControllerStatus.Running:
                    case ServiceControllerStatus.StartPending:
                    case ServiceControllerStatus.ContinuePending:
                    case ServiceControllerStatus.PausePending:
                        return;

                    case ServiceControllerStatus.Stopped:
                    case ServiceControllerStatus.StopPending:
                    case ServiceControllerStatus.Paused:
                        RestartService(service);
                        return;
                }
            }
        }
        #endregion
    }
}
