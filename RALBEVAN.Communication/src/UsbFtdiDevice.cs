/*
 * Turns Windows device-change messages into events for USB devices being added or removed, and
 * defines the plain data and event-argument types the FTDI code uses. A window handle is first
 * passed to RegisterDeviceNotification so Windows sends WM_DEVICECHANGE for device interfaces.
 * Each message then goes through HwndHandler or ProcessWinMessage, and arrival or removal-complete
 * messages raise AfterUsbInserted or AfterUsbRemoved with a serial number taken from the device
 * path. A serial that cannot be read is reported as "NotFound".
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Win32 = RALBEVAN.Diagnostics.NativeMethods.Win32;

namespace RALBEVAN.Communication
{
    #region USBDeviceNotification
    /// <summary>
    /// Filled by FTDI232's device scan; Flags, ID and LocationID hold lowercase hex text and
    /// DeviceIndex is the position in the driver's list.
    /// </summary>
    public class USBDevice
    {

        public int DeviceIndex { get; set; }
        public string Flags { get; set; }
        public string DeviceType { get; set; }
        public string ID { get; set; }
        public string LocationID { get; set; }
        public string SerialNumber { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// An empty input is replaced by a new empty array; a non-empty array is stored by reference,
    /// so later changes to it show through ReadData.
    /// </summary>
    public class USBDataAvailableEventArg : System.EventArgs
    {
        public USBDataAvailableEventArg(byte[] readData)
        {
            if (readData.Length == 0)
            {
                ReadData = new byte[0];
                return;
            }
            ReadData = readData;
        }

        public byte[] ReadData { get; private set; }

    }

    /// <summary>
    /// Null or empty serial numbers become "NotFound", the same text GetSerialNumberFrom returns
    /// when no serial can be read.
    /// </summary>
    public class USBDeviceRemoved : System.EventArgs
    {
        public USBDeviceRemoved(string serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber))
            {
                SerialNumber = "NotFound";
                return;
            }
            SerialNumber = serialNumber;
        }

        public string SerialNumber { get; private set; }
    }

    public class USBDeviceAdded : System.EventArgs
    {
        public USBDeviceAdded(string serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber))
            {
                SerialNumber = "NotFound";
                return;
            }
            SerialNumber = serialNumber;
        }

        public string SerialNumber { get; private set; }
    }

    public class UsbFtdiDevice
    {
        #region Win32 API

        public enum WM_DEVICECHANGE_WPPARAMS
        {
            DBT_CONFIGCHANGECANCELED = 25,
            DBT_CONFIGCHANGED = 24,
            DBT_CUSTOMEVENT = 32774,
            DBT_DEVICEARRIVAL = 32768,
            DBT_DEVICEQUERYREMOVE = 32769,
            DBT_DEVICEQUERYREMOVEFAILED = 32770,
            DBT_DEVICEREMOVECOMPLETE = 32772,
            DBT_DEVICEREMOVEPENDING = 32771,
            DBT_DEVICETYPESPECIFIC = 32773,
            DBT_DEVNODES_CHANGED = 7,
            DBT_QUERYCHANGECONFIG = 23,
            DBT_USERDEFINED = 65535
        }

        private const string UsbClassID = "36fc9e60-c465-11cf-8056-444553540000";

        /// <summary>
        /// Shaped like a WPF window-message hook; handled is always set to false so the window and
        /// other hooks still see every message, and the result is zero.
        /// </summary>
        public nint HwndHandler(nint hwnd, int msg, nint wParam, nint IParam, ref bool handled)
        {
            ProcessWinMessage(msg, wParam, IParam);
            handled = false;
            return IntPtr.Zero;
        }

        private const int WmDevicechange = 0x0219;//537 d

        /// <summary>
        /// Ignores every message but WM_DEVICECHANGE and, within it, everything but device arrival
        /// and removal complete. For those two, lParam points to a broadcast header that is decoded
        /// for a serial.
        /// </summary>
        public void ProcessWinMessage(int msg, nint wParam, nint IParam)
        {
            if (msg != WmDevicechange) 
            {
                return;
            }

            //Check Wparam to for insertion/deletion event.
            nint _wParam = wParam;

            if (_wParam == (IntPtr)(int)WM_DEVICECHANGE_WPPARAMS.DBT_DEVICEARRIVAL) //0x8000
            {
                if (AfterUsbInserted != null)
                {
                   AfterUsbInserted(this, new USBDeviceAdded(GetSerialNumberFrom(IParam)));
                }
            }
            else if (_wParam == (IntPtr)(int)WM_DEVICECHANGE_WPPARAMS.DBT_DEVICEREMOVECOMPLETE) //32772//0x8004
            {
                if (AfterUsbRemoved != null)
                {

                    AfterUsbRemoved(this, new USBDeviceRemoved(GetSerialNumberFrom(IParam)));
                }
            }
        }

        /// <summary>
        /// Reads the device type at byte offset 4 of the broadcast header; only device-interface
        /// broadcasts carry a path. That path is split on '#' and its third part taken, so
        /// "\\?\USB#VID_x&amp;PID_y#ABC123#{guid}" gives "ABC123"; other device types give
        /// "NotFound".
        /// </summary>
        private string GetSerialNumberFrom(nint IParam)
        {
            var serialNumber = "NotFound";
            var dbcHdr = (Win32.DEV_BROADCAST_HDR)Marshal.PtrToStructure(IParam, typeof(Win32.DEV_BROADCAST_HDR));
            var dwSize = Marshal.ReadInt32(IParam, 0);
            var dbcDevType = Marshal.ReadInt32(IParam, 4);
            if (dbcDevType == (int)Win32.DBT_DEVTYP.DEVTYP_DEVICEINTERFACE) // This part we need...
            {
                var deviceInterface = (Win32.DEV_BROADCAST_DEVICEINTERFACE)Marshal.PtrToStructure(IParam, typeof(Win32.DEV_BROADCAST_DEVICEINTERFACE));
                var devicePath = new string(deviceInterface.dbcc_name);
                var pathParts = devicePath.Split('#');
                serialNumber = pathParts[2];
            }
            return serialNumber;
        }



        /// <summary>
        /// Registers hwnd for device-change broadcasts, copying the filter struct into unmanaged
        /// memory from AllocHGlobal. Because DEVICE_NOTIFY_ALL_INTERFACE_CLASSES is passed, Windows
        /// ignores the class GUID in the filter and reports every device interface class.
        /// </summary>
        public void RegisterDeviceNotification(nint hwnd)
        {

            var myInterfaceIdentifier = new Win32.DEV_BROADCAST_DEVICEINTERFACE();
            var iSize = Marshal.SizeOf(myInterfaceIdentifier);
            myInterfaceIdentifier.dbcc_size = iSize;
            myInterfaceIdentifier.dbcc_devicetype = (int)Win32.DBT_DEVTYP.DEVTYP_DEVICEINTERFACE;
            myInterfaceIdentifier.dbcc_reserved = 0;
            var classGuid = new Guid(UsbClassID);
            myInterfaceIdentifier.dbcc_classguid = classGuid.ToByteArray();
            var devBroadcastDeviceInterfacePtr = new IntPtr();
            devBroadcastDeviceInterfacePtr = Marshal.AllocHGlobal(iSize);
            Marshal.StructureToPtr(myInterfaceIdentifier, devBroadcastDeviceInterfacePtr, true);
            Win32.RegisterDeviceNotification(hwnd, devBroadcastDeviceInterfacePtr, (int)Win32.DEVICE_NOTIFY.DEVICE_NOTIFY_ALL_INTERFACE_CLASSES);
        }

        /// <summary>
        /// Initialised with empty handlers, so ProcessWinMessage can raise them when no one has
        /// subscribed.
        /// </summary>
        public event EventHandler<USBDeviceAdded> AfterUsbInserted = delegate { };
        public event EventHandler<USBDeviceRemoved> AfterUsbRemoved = delegate { };

        #endregion
    }


    #endregion
}
