/*
 * Installs, runs and removes the Windows service that hosts the tunnel for one config file. Add
 * registers the current executable as that service, with its arguments being "/service", the
 * config path and the caller's process ID, then starts it. Run hands the config path to the native
 * tunnel library, presumably from that service process. Remove and StopWGService stop the same
 * service, and Remove also deletes it. Every method uses the single fixed service name, so only
 * one such tunnel service exists at a time whatever config is passed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using RensaRix.Shared;

namespace Tunnel
{
    public class Service
    {
        private const string LongName = "RensaRix WireGuard";
        private const string Description = "RensaRix's tunnel for WireGuard";
        /// <summary>
        /// Fixed service name shared by Add, Remove, WGServiceIsRunning and StopWGService; the
        /// config file name appears only in the display name.
        /// </summary>
        private const string WGServiceName = "WireGuardTunnel$RensaRix";

        [DllImport("tunnel.dll", EntryPoint = "WireGuardTunnelService", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool Run([MarshalAs(UnmanagedType.LPWStr)] string configFile);

        /// <summary>
        /// The adapter is named after the config file name without its extension, e.g.
        /// "C:\cfg\home.conf" gives "home".
        /// </summary>
        public static Driver.Adapter GetAdapter(string configFile)
        {
            return new Driver.Adapter(Path.GetFileNameWithoutExtension(configFile));
        }

        public static bool WGServiceIsRunning()
        {
            // Any exception, for example when the service is not installed, is reported as not
            // running.
            try
            {
                return RensaRix.Shared.Utilities.ServiceControl.IsServiceRunning(WGServiceName);
            }
            catch
            {
                return false;
            }
        }

        public static void Add(string configFile, bool ephemeral)
        {
            var name = Path.GetFileNameWithoutExtension(configFile);
            var longName = $"{LongName}: {name}";
            var exe = Process.GetCurrentProcess().MainModule.FileName;
            // EscapeArguments quotes the executable and config paths when they contain whitespace
            // or quotes, so paths with spaces survive as single arguments.
            var binaryPath = RensaRix.Shared.Utilities.EscapeArguments(exe, "/service", configFile, Process.GetCurrentProcess().Id.ToString());
            var sc = Win32.OpenSCManager(null, null, Win32.ScmAccessRights.AllAccess);
            if (sc == IntPtr.Zero)
                throw new Win32Exception(Marshal.GetLastWin32Error());
            try
            {
                var service = Win32.OpenService(sc, WGServiceName, Win32.ServiceAccessRights.AllAccess);
                if (service != IntPtr.Zero)
                {
                    Win32.CloseServiceHandle(service);
                    // We remove it always, so that we get the right SERVICE_START_NAME.
                    Remove(configFile, true);
                }
                // Demand-start service, with the Nsi and TcpIp services as dependencies passed in
                // the SCM's null-separated list form.
                service = Win32.CreateService(sc, WGServiceName, longName, Win32.ServiceAccessRights.AllAccess, Win32.ServiceType.Win32OwnProcess, Win32.ServiceStartType.Demand,
                    Win32.ServiceError.Normal, binaryPath, null, IntPtr.Zero, "Nsi\0TcpIp\0", null, null);
                if (service == IntPtr.Zero)
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                try
                {
                    // Gives the service an unrestricted service SID before it is started.
                    var info = Win32.ServiceSidType.Unrestricted;
                    if (!Win32.ChangeServiceConfig2(service, Win32.ServiceConfigType.SidInfo, ref info))
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    var desc = new Win32.ServiceDescription { lpDescription = Description };
                    if (!Win32.ChangeServiceConfig2(service, Win32.ServiceConfigType.Description, ref desc))
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    if (!Win32.StartService(service, 0, null))
                    {
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    }

                    // Deleting right after a successful start leaves the running service in place;
                    // the SCM removes it once it stops and all handles are closed.
                    if (ephemeral)
                    {
                        if (!Win32.DeleteService(service))
                            throw new Win32Exception(Marshal.GetLastWin32Error());
                    }
                }
                finally
                {
                    Win32.CloseServiceHandle(service);
                }
            }
            finally
            {
                Win32.CloseServiceHandle(sc);
            }
        }

        /// <summary>
        /// Does nothing if the service does not exist. The stop request's result is ignored, so a
        /// service that is already stopped still gets deleted.
        /// </summary>
        public static void Remove(string configFile, bool waitForStop)
        {
            var sc = Win32.OpenSCManager(null, null, Win32.ScmAccessRights.AllAccess);
            if (sc == IntPtr.Zero)
                throw new Win32Exception(Marshal.GetLastWin32Error());
            try
            {
                var service = Win32.OpenService(sc, WGServiceName, Win32.ServiceAccessRights.AllAccess);
                if (service == IntPtr.Zero)
                    return;
                try
                {
                    var status = new Win32.ServiceStatus();
                    Win32.ControlService(service, Win32.ServiceControl.Stop, status);
                    // Polls once a second for at most 180 seconds. The loop also ends if the
                    // status query fails; with waitForStop false it ends at once.
                    for (int i = 0; waitForStop && i < 180 && Win32.QueryServiceStatus(service, status) && status.dwCurrentState != Win32.ServiceState.Stopped; ++i)
                        Thread.Sleep(1000);
                    // A failed delete with error 1072 is not treated as an error; any other
                    // failure throws.
                    if (!Win32.DeleteService(service) && Marshal.GetLastWin32Error() != 1072)
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                finally
                {
                    Win32.CloseServiceHandle(service);
                }
            }
            finally
            {
                Win32.CloseServiceHandle(sc);
            }
        }

        /// <summary>
        /// Errors are only logged, with console and file output turned off, so callers never see an
        /// exception.
        /// </summary>
        public static void StopWGService()
        {
            try
            {
                RensaRix.Shared.Utilities.ServiceControl.StopService(WGServiceName);
            }
            catch (Exception ex)
            {
                RensaRix.Shared.Logger.Log(typeof(Service), $"Exception in StopWGService, message {ex.Message}", writeConsole: false, writeFile: false, null, "StopWGService", false);
            }
        }
    }
}
