/*
 * Declares the Win32 layouts and the import a window uses to receive device-change messages.
 * RegisterDeviceNotification takes its filter as a raw pointer, so a caller marshals a
 * DEV_BROADCAST_DEVICEINTERFACE into unmanaged memory first. Each incoming message starts with a
 * DEV_BROADCAST_HDR, whose device type tells which structure follows.
 */
using System;
using System.Runtime.InteropServices;

namespace RALBEVAN.Diagnostics
{
    /// <summary>
    /// Windows declarations for device-change notifications (dbt.h, winuser.h).
    /// </summary>
    public static class NativeMethods
    {
        public static class Win32
        {
            [StructLayout(LayoutKind.Sequential)]
            public struct DEV_BROADCAST_HDR
            {
                public int dbch_size;
                public int dbch_devicetype;
                public int dbch_reserved;
            }

            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct DEV_BROADCAST_DEVICEINTERFACE
            {
                public int dbcc_size;
                public int dbcc_devicetype;
                public int dbcc_reserved;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
                public byte[] dbcc_classguid;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
                public char[] dbcc_name;
            }

            public enum DBT_DEVTYP
            {
                DEVTYP_DEVICEINTERFACE = 5
            }

            public enum DEVICE_NOTIFY
            {
                /// <summary>
                /// With this flag the filter's class GUID is ignored and every device interface
                /// class is reported.
                /// </summary>
                DEVICE_NOTIFY_ALL_INTERFACE_CLASSES = 4
            }

            /// <summary>
            /// On failure it returns zero, and SetLastError keeps the error for
            /// Marshal.GetLastWin32Error.
            /// </summary>
            [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, IntPtr notificationFilter, int flags);
        }
    }
}
