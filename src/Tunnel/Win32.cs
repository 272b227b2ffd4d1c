/*
 * P/Invoke signatures for the Windows service control manager in advapi32, with the constants and
 * structures they take. OpenService and CreateService take the manager handle that OpenSCManager
 * returns, the other service calls take the service handle those two return, and
 * CloseServiceHandle releases either kind. All the imports set SetLastError, so after a false or
 * IntPtr.Zero result the cause is read through Marshal.GetLastWin32Error.
 */
using System;
using System.Runtime.InteropServices;

namespace Tunnel
{
    public static class Win32
    {
        /// <summary>
        /// Each enum here carries just the members declared; any other flag has to be added before
        /// it can be passed.
        /// </summary>
        public enum ScmAccessRights : uint
        {
            AllAccess = 0xF003F // SC_MANAGER_ALL_ACCESS
        }

        public enum ServiceAccessRights : uint
        {
            AllAccess = 0xF01FF // SERVICE_ALL_ACCESS
        }

        public enum ServiceType : uint
        {
            /// <summary>
            /// The service runs in a process of its own.
            /// </summary>
            Win32OwnProcess = 0x10
        }

        public enum ServiceStartType : uint
        {
            /// <summary>
            /// The service starts only when asked, as through StartService, not at boot.
            /// </summary>
            Demand = 3
        }

        public enum ServiceError : uint
        {
            /// <summary>
            /// A failure to start is logged and startup carries on.
            /// </summary>
            Normal = 1
        }

        public enum ServiceSidType : uint
        {
            /// <summary>
            /// Adds a per-service SID to the service's process token.
            /// </summary>
            Unrestricted = 1
        }

        public enum ServiceConfigType : uint
        {
            /// <summary>
            /// Each ChangeServiceConfig2 overload matches one level: Description goes with
            /// ServiceDescription and SidInfo with ServiceSidType.
            /// </summary>
            Description = 1,
            SidInfo = 5
        }

        public enum ServiceControl : uint
        {
            Stop = 1
        }

        /// <summary>
        /// Values reported in dwCurrentState; a stop passes through StopPending before Stopped, so
        /// the status has to be polled until it settles.
        /// </summary>
        public enum ServiceState : uint
        {
            Stopped = 1,
            StartPending = 2,
            StopPending = 3,
            Running = 4,
            ContinuePending = 5,
            PausePending = 6,
            Paused = 7
        }

        // SERVICE_DESCRIPTIONW
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ServiceDescription
        {
            /// <summary>
            /// Marshalled as a pointer to a Unicode string, which is the LPWSTR field the native
            /// struct holds.
            /// </summary>
            public string lpDescription;
        }

        // SERVICE_STATUS: a class, so the functions fill in the instance they are given
        [StructLayout(LayoutKind.Sequential)]
        public class ServiceStatus
        {
            /// <summary>
            /// The fields follow the native SERVICE_STATUS order under sequential layout, so they
            /// must not be reordered; dwCurrentState is a uint-based enum, which keeps the layout
            /// unchanged.
            /// </summary>
            public uint dwServiceType;
            public ServiceState dwCurrentState;
            public uint dwControlsAccepted;
            public uint dwWin32ExitCode;
            public uint dwServiceSpecificExitCode;
            public uint dwCheckPoint;
            public uint dwWaitHint;
        }

        [DllImport("advapi32.dll", EntryPoint = "OpenSCManagerW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr OpenSCManager(string machineName, string databaseName, ScmAccessRights desiredAccess);

        [DllImport("advapi32.dll", EntryPoint = "OpenServiceW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr OpenService(IntPtr scManager, string serviceName, ServiceAccessRights desiredAccess);

        /// <summary>
        /// Gives IntPtr.Zero on failure; a null serviceStartName runs the service as LocalSystem.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "CreateServiceW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr CreateService(IntPtr scManager, string serviceName, string displayName, ServiceAccessRights desiredAccess,
            ServiceType serviceType, ServiceStartType startType, ServiceError errorControl, string binaryPathName, string loadOrderGroup,
            IntPtr tagId, string dependencies, string serviceStartName, string password);

        [DllImport("advapi32.dll", EntryPoint = "ChangeServiceConfig2W", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ChangeServiceConfig2(IntPtr service, ServiceConfigType infoLevel, ref ServiceSidType info);

        [DllImport("advapi32.dll", EntryPoint = "ChangeServiceConfig2W", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ChangeServiceConfig2(IntPtr service, ServiceConfigType infoLevel, ref ServiceDescription info);

        /// <summary>
        /// numServiceArgs is the length of serviceArgVectors, so 0 goes with null.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "StartServiceW", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool StartService(IntPtr service, int numServiceArgs, string[] serviceArgVectors);

        /// <summary>
        /// Only marks the service for deletion; it is removed once it has stopped and every handle
        /// to it is closed.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DeleteService(IntPtr service);

        /// <summary>
        /// Fills status with the state the service reports back after the control.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ControlService(IntPtr service, ServiceControl control, [Out] ServiceStatus status);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool QueryServiceStatus(IntPtr service, [Out] ServiceStatus status);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CloseServiceHandle(IntPtr handle);
    }
}
