/*
 * Opens a WireGuard adapter by name through wireguard.dll and keeps its handle in an Adapter. The
 * Adapter closes the handle once, on Dispose or else from the finalizer.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Tunnel
{
    public class Driver
    {
        [DllImport("wireguard.dll", EntryPoint = "WireGuardOpenAdapter", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        private static extern IntPtr OpenAdapter([MarshalAs(UnmanagedType.LPWStr)] string name);

        [DllImport("wireguard.dll", EntryPoint = "WireGuardCloseAdapter", CallingConvention = CallingConvention.StdCall)]
        private static extern void CloseAdapter(IntPtr adapter);

        public class Adapter : IDisposable
        {
            private IntPtr handle;

            public Adapter(string name)
            {
                // If the open fails, the finalizer still runs for the half-built object, but it
                // finds IntPtr.Zero and so closes nothing.
                handle = OpenAdapter(name);
                if (handle == IntPtr.Zero)
                    throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            // callers only check that the adapter opens, so the handle is also closed when the object is collected
            ~Adapter()
            {
                Dispose();
            }

            public void Dispose()
            {
                if (handle != IntPtr.Zero)
                {
                    CloseAdapter(handle);
                    // Zeroing the handle turns a second Dispose, or a finalizer run after Dispose,
                    // into a no-op.
                    handle = IntPtr.Zero;
                }
                GC.SuppressFinalize(this);
            }
        }
    }
}
