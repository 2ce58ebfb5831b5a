/*
 * Sets a service's start type through the service control manager. It opens the manager, then the
 * named service with only the change-config right, then changes just the start type. The two
 * handles are closed in reverse order through nested finally blocks. A failure at any step throws
 * Win32Exception carrying the system error code.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.ServiceProcess;

namespace CardReader
{
    /// <summary>
    /// Changes a service's start mode through Windows' service manager (advapi32). Where there is
    /// no advapi32 the call throws, and Program's catch shows its message.
    /// </summary>
    public static class ServiceHelper
    {
        const uint SC_MANAGER_ALL_ACCESS = 0x000F003F;
        const uint SERVICE_CHANGE_CONFIG = 0x0002;
        /// <summary>
        /// Passed for service type and error control so that ChangeServiceConfig keeps their
        /// current values. The null strings leave the matching settings unchanged too.
        /// </summary>
        const uint SERVICE_NO_CHANGE = 0xFFFFFFFF;

        /// <summary>
        /// SetLastError is needed so that Marshal.GetLastWin32Error returns the code of this call.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern IntPtr OpenSCManager(string machineName, string databaseName, uint desiredAccess);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern IntPtr OpenService(IntPtr scManager, string serviceName, uint desiredAccess);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool ChangeServiceConfig(IntPtr service, uint serviceType, uint startType, uint errorControl,
            string binaryPathName, string loadOrderGroup, IntPtr tagId, string dependencies,
            string serviceStartName, string password, string displayName);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool CloseServiceHandle(IntPtr handle);

        public static void ChangeStartMode(ServiceController svc, ServiceStartMode mode)
        {
            IntPtr scManager = OpenSCManager(null, null, SC_MANAGER_ALL_ACCESS);
            if (scManager == IntPtr.Zero)
                throw new Win32Exception(Marshal.GetLastWin32Error());
            try
            {
                IntPtr service = OpenService(scManager, svc.ServiceName, SERVICE_CHANGE_CONFIG);
                if (service == IntPtr.Zero)
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                try
                {
                    // The cast works because ServiceStartMode uses the same numbers as the
                    // manager's start types: Automatic 2, Manual 3, Disabled 4.
                    if (!ChangeServiceConfig(service, SERVICE_NO_CHANGE, (uint)mode, SERVICE_NO_CHANGE,
                        null, null, IntPtr.Zero, null, null, null, null))
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                finally
                {
                    // The service handle is closed even when the change throws; the outer finally
                    // then closes the manager handle.
                    CloseServiceHandle(service);
                }
            }
            finally
            {
                CloseServiceHandle(scManager);
            }
        }
    }
}
