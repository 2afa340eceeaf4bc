/*
 * Finds FTDI USB serial devices whose descriptions match the amplifier prefixes, opens one by
 * serial number at 115200 baud 8N1 with RTS/CTS flow control, and moves bytes both ways while
 * writing a timestamped session log. The constructor scans at once, filling _connectedDevices
 * keyed by description and choosing _DeviceInfo. ConnectToAmplifier needs that scan to have
 * matched a device; it then opens and configures the port and sets IsPortOpened. Writes, polls and
 * reads all check IsPortOpened first and share the one _Device handle and the _Status field, which
 * each driver call overwrites. Failures go out as StatusMessage events and to the session log, and
 * the more serious ones also to SysLogger.
 */
using System;
using RALBEVAN.Diagnostics;
using FTD2XX_NET;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Globalization;
using System.IO;
using System.Collections.Concurrent;
using RALBEVAN.Events;
using System.Runtime.InteropServices;

namespace RALBEVAN.Communication
{
    public sealed class FTDI232 : IUSBDevice, IEventTarget
    {


        /// <summary>
        /// Calls the native FTDI library directly; ValidateFTDIdriver and FTDIdriverVersion use it
        /// to test whether ftd2xx.dll can be loaded and to read its version number.
        /// </summary>
        [DllImport("ftd2xx.dll", CharSet = CharSet.Unicode, EntryPoint = "FT_GetLibraryVersion")]
        public static extern ulong FT_GetLibraryVersion(out ulong lpdwVersion);
        #region fields
        /// <summary>
        /// Filled by GetNumberOfDevices and used to size the node array in GetDeviceList, so the
        /// two must run in that order.
        /// </summary>
        private uint _DeviceCount;
        /// <summary>
        /// Result of the most recent driver call; ConnectToAmplifier reads it after SetupPort to
        /// learn whether every setup step succeeded.
        /// </summary>
        private FTDI.FT_STATUS _Status;
        private readonly FTDI _Device;
        /// <summary>
        /// Milliseconds slept after each written chunk: _ChunkWaitTime for normal writes,
        /// _FlashWaitTime for flash writes.
        /// </summary>
        private readonly int _ChunkWaitTime;
        private readonly int _FlashWaitTime;
        /// <summary>
        /// Most bytes per chunk after the first chunk of up to 10 bytes; it must be positive for
        /// GetDataChunks to make progress on longer data.
        /// </summary>
        private readonly int _ChunkSize;
        /// <summary>
        /// Stays null when the log file cannot be created; Log then writes only to SysLogger.
        /// </summary>
        private readonly StreamWriter _Writer;
        /// <summary>
        /// Device picked by the last scan or connect; null means the last scan found no matching
        /// device.
        /// </summary>
        private USBDevice _DeviceInfo;
        #endregion
        public FTDI232(int chunkSize, int WaitTime, int FlashWaitTime)
        {
            _ChunkSize = chunkSize;
            _ChunkWaitTime = WaitTime;
            _FlashWaitTime = FlashWaitTime;

            // A failure to create the log folder or file is only reported, so construction goes on
            // with _Writer left null.
            try
            {
                string _folderPath = string.Format("{0}\\SampleVendor\\Automator\\Logs", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
                if (!Directory.Exists(_folderPath))
                {
                    Directory.CreateDirectory(_folderPath);
                }

                // One new log file per instance, named by the local time of construction,
                // overwritten if it exists and opened with AutoFlush so each line reaches the file
                // at once.
                var file = string.Format("rennedor_session-{0:yyyy-MM-dd_hh-mm-ss}.log", DateTime.Now);
                var fullPath = Path.Combine(_folderPath, file);
                _Writer = new StreamWriter(fullPath, false)
                              {
                                  AutoFlush = true
                              };
            }
            catch (Exception exc)
            {
                var exceptionToString = "Failed to open log file (error " + exc + ")";
                SysLogger.Instance.WriteLine(exceptionToString);
            }
            // The driver wrapper must exist before ScanForAmplifiers, which uses it to count and
            // list devices.
            _Device = new FTDI();
            ScanForAmplifiers();
            IsPortOpened = false;
        }
        #region public

        /// <summary>
        /// Keyed by device description, so when two devices share a description only the first one
        /// found is kept.
        /// </summary>
        private readonly ConcurrentDictionary<string, USBDevice> _connectedDevices = new ConcurrentDictionary<string, USBDevice>();
        
        public List<string> DeviceList
        {
            get
            {
                return _connectedDevices.Keys.ToList();
            }
        }

        /// <summary>
        /// Must run before ConnectToAmplifier; the constructor calls it, and calling it again
        /// refreshes DeviceList and DeviceInfo.
        /// </summary>
        public void ScanForAmplifiers()
        {
            GetNumberOfDevices();
            GetDeviceList();
        }

        public int DeviceCount
        {
            get
            {
                return (int)_DeviceCount;
            }
        }

        /// <summary>
        /// Stores the count in _DeviceCount. A driver error is reported, sent to SysLogger and ends
        /// the method; a zero count is reported with a second message that goes only to the session
        /// log.
        /// </summary>
        private void GetNumberOfDevices()
        {
            _Status = _Device.GetNumberOfDevices(ref _DeviceCount);
            if (_Status == FTDI.FT_STATUS.FT_OK)
            {
                var deviceCountMessage = "Number of FTDI devices: " + _DeviceCount.ToString(CultureInfo.InvariantCulture);
                NotifyStatusMessage(deviceCountMessage);
                Log(deviceCountMessage, false);
            }
            else
            {
                var failedToGetNumberOfDevicesMessage = "Failed to get number of devices (error " + _Status + ")";
                NotifyStatusMessage(failedToGetNumberOfDevicesMessage);
                const bool sysLog = true;
                Log(failedToGetNumberOfDevicesMessage, sysLog);
                return;
            }
            if (_DeviceCount != 0)
            {
                return;
            }
            var failCountString = "Failed to get number of devices (error " + _Status + ")";
            NotifyStatusMessage(failCountString);
            Log(failCountString);
        }

        
        public USBDevice DeviceInfo
        {
            get { return _DeviceInfo; }
        }

        /// <summary>
        /// Rebuilds _connectedDevices from the driver's node list, keeping only nodes whose
        /// description starts with an accepted prefix. When the list is empty it returns before
        /// _DeviceInfo is reset, so that field keeps its earlier value while the cleared dictionary
        /// makes later lookups fail.
        /// </summary>
        private void GetDeviceList()
        {
            _connectedDevices.Clear();
            var deviceList = new FTDI.FT_DEVICE_INFO_NODE[_DeviceCount];
            _Status = _Device.GetDeviceList(deviceList);

            if (!deviceList.Any())
            {
                return;
            }

            _DeviceInfo = null;
            if (_Status != FTDI.FT_STATUS.FT_OK)
            {
                return;
            }
            var isAlchemyfound = false;
            for (var i = 0; i < deviceList.Count(); i++)
            {
                string.Format("{0:x}", deviceList[i].LocId);
                deviceList[i].SerialNumber.ToString(CultureInfo.InvariantCulture);
                var description = deviceList[i].Description.ToString(CultureInfo.InvariantCulture);
                var tempProdName = deviceList[i].Description.ToString(CultureInfo.InvariantCulture);
                // Only descriptions of at least four characters are checked, because the "TF10" test
                // below takes their first four.
                if (tempProdName.Length > 3)
                {
                    // Takes up to nine leading characters, enough for the nine-character prefixes.
                    // Example: "TF1000 Amp" gives "TF1000 Am", whose first four characters in
                    // upper case are "TF10", so the device is accepted.
                    var alchemyPortPrefixCheck = deviceList[i].Description.ToString(CultureInfo.InvariantCulture).Substring(0, Math.Min(9, tempProdName.Length));

                    // Accepts "RALLAREX ", "RALLAREX-" or "TF10" compared in upper case; every other
                    // description is skipped.
                    if ((alchemyPortPrefixCheck.ToUpper() != "RALLAREX "))
                    {
                        if ((alchemyPortPrefixCheck.ToUpper() != "RALLAREX-"))
                        {
                            if ((alchemyPortPrefixCheck.ToUpper().Substring(0, 4) != "TF10"))
                            {
                                continue;
                            }
                        }
                    }
                    isAlchemyfound = true;
                    if (!_connectedDevices.ContainsKey(description))
                    {
                        // DeviceIndex is the position in the driver's list; Flags, ID and
                        // LocationID are stored as lowercase hex text.
                        _connectedDevices.TryAdd(description,new USBDevice
                        {
                            DeviceIndex = i,
                            Flags = string.Format("{0:x}", deviceList[i].Flags),
                            DeviceType = deviceList[i].Type.ToString(),
                            ID = string.Format("{0:x}", deviceList[i].ID),
                            LocationID = string.Format("{0:x}", deviceList[i].LocId),
                            SerialNumber = deviceList[i].SerialNumber.ToString(CultureInfo.InvariantCulture),
                            Description = deviceList[i].Description.ToString(CultureInfo.InvariantCulture)
                        });
                    }

                }
                else
                {
                    continue;
                }
            }

            if (!isAlchemyfound)
            {                
                return;
            }
            // First() on a ConcurrentDictionary returns whichever entry enumeration yields first,
            // which need not be the earliest matching device in the list.
            _DeviceInfo = _connectedDevices.First().Value;


        }

        /// <summary>
        /// Returns false without touching the device when no scan has matched anything or the
        /// description is not a DeviceList key. On a successful lookup _DeviceInfo switches to the
        /// chosen device even if opening it then fails. The port counts as open only when
        /// OpenBySerialNumber and every SetupPort step return FT_OK.
        /// </summary>
        public bool ConnectToAmplifier(string description)
        {
            if (_DeviceInfo == null)
            {
                return false;
            }

            USBDevice usbDevice;
            if (!_connectedDevices.TryGetValue(description, out usbDevice)) return false;
            _DeviceInfo = usbDevice;

            _Status = _Device.OpenBySerialNumber(usbDevice.SerialNumber);

            if (_Status != FTDI.FT_STATUS.FT_OK)
            {
                string failedToOpenDeviceMessage = "Failed to open device (error " + _Status + ")";
                NotifyStatusMessage(failedToOpenDeviceMessage);
                const bool sysLog = true;
                Log(failedToOpenDeviceMessage, sysLog);
                // IsPortOpened is returned as it stands, which is false unless a port was already
                // open.
                return IsPortOpened;
            }

            SetupPort();

            // SetupPort stops at its first failing step and leaves that status in _Status, so this
            // single check covers all of its steps.
            if (_Status == FTDI.FT_STATUS.FT_OK)
            {
                IsPortOpened = true;
            }
            return IsPortOpened;
        }

        public bool IsPortOpened { get; private set; }

        /// <summary>
        /// Applies the port settings in sequence and returns at the first failure, logging which
        /// step failed; later settings are then not applied.
        /// </summary>
        private void SetupPort()
        {
            _Status = _Device.SetBaudRate(115200);
            if (_Status != FTDI.FT_STATUS.FT_OK)
            {
                string failedToSetBaudRateMessage = "Failed to set Baud rate (error " + _Status + ")";
                NotifyStatusMessage(failedToSetBaudRateMessage);
                const bool sysLog = true;
                Log(failedToSetBaudRateMessage, sysLog);
                return;
            }

            _Status = _Device.SetDataCharacteristics(FTDI.FT_DATA_BITS.FT_BITS_8,
                                                     FTDI.FT_STOP_BITS.FT_STOP_BITS_1,
                                                     FTDI.FT_PARITY.FT_PARITY_NONE);
            if (_Status != FTDI.FT_STATUS.FT_OK)
            {
                string failedToSetDataCharacteristics = "Failed to set data characteristics (error " + _Status + ")";
                NotifyStatusMessage(failedToSetDataCharacteristics);
                const bool sysLog = true;
                Log(failedToSetDataCharacteristics, sysLog);
                return;
            }

            // RTS/CTS hardware handshaking; 0x11 and 0x13 are the XON and XOFF characters the call
            // takes, which apply only to XON/XOFF mode.
            _Status = _Device.SetFlowControl(FTDI.FT_FLOW_CONTROL.FT_FLOW_RTS_CTS, 0x11,
                                             0x13);
            if (_Status != FTDI.FT_STATUS.FT_OK)
            {
                string failedToSetFlowControl = "Failed to set flow control (error " + _Status + ")";
                NotifyStatusMessage(failedToSetFlowControl);
                const bool sysLog = true;
                Log(failedToSetFlowControl, sysLog);
                return;
            }

            // 0x03 combines the library's receive and transmit purge flags, so both buffers are
            // emptied of stale bytes before use.
            _Status = _Device.Purge(0x03);
            if (_Status != FTDI.FT_STATUS.FT_OK)
            {
                string failedToPurgeBuffers = "Failed to purge buffer (error " + _Status + ")";
                NotifyStatusMessage(failedToPurgeBuffers);
                const bool sysLog = true;
                Log(failedToPurgeBuffers, sysLog);
                return;
            }

            const int Timeout = 500;
            const int TimeoutSend = 100;

            // The library takes the read timeout first and the write timeout second, both in
            // milliseconds.
            _Status = _Device.SetTimeouts(TimeoutSend, Timeout);
            if (_Status == FTDI.FT_STATUS.FT_OK) return;
            string failedToSetTimeouts = "Failed to set timeouts (error " + _Status + ")";
            NotifyStatusMessage(failedToSetTimeouts);
            const bool sysLogCheck = true;
            Log(failedToSetTimeouts, sysLogCheck);
        }

        /// <summary>
        /// Returns false at once if no port is open. Otherwise a zero-bytes progress event fires
        /// and the data goes out in chunks from GetDataChunks; after each fully written chunk
        /// onEvent gets its length, a progress event fires and the thread sleeps for the flash or
        /// normal wait.
        /// </summary>
        public bool WriteToPort(byte[] dataToWrite, bool isFlashWrite, Action<int> onEvent)
        {

            if (!IsPortOpened)
            {
                return false;
            }
            uint bytesSent = 0;

            var sendCommandMessage = string.Format("Sending Command '{0}' with data size of 0x{1:X4} ({1}) bytes.", "packet.Header.Command", dataToWrite.Length);
            NotifyStatusMessage(sendCommandMessage);
            Log(sendCommandMessage);
            NotifyProgressChanged(bytesSent, dataToWrite.Length);
            var chunKs = GetDataChunks(dataToWrite);
            // TakeWhile stops at the first empty chunk or failed or short write, and runs lazily
            // inside the foreach, so every write is followed by its own progress and sleep.
            var succesfulChunks = chunKs.TakeWhile(chunk => chunk.Length != 0 && chunk.Length == WriteData(chunk));
            foreach (var chunk in succesfulChunks)
            {
                // Example: 25 bytes with _ChunkSize 8 go out as 10, 8 and 7 bytes, giving progress
                // events of 0, 10, 18 and 25 of 25.
                bytesSent += (uint)chunk.Length;
                onEvent(chunk.Length);
                NotifyProgressChanged(bytesSent, dataToWrite.Length);
                Thread.Sleep(isFlashWrite ? _FlashWaitTime : _ChunkWaitTime);
            }
            // True only when every byte was accepted; a short write stops the send, so its chunk
            // is not counted.
            return bytesSent == dataToWrite.Length;
        }

        public event EventHandler<ProgressEventArg> ProgressChange
        {
            add { mProgressChange += value; }
            remove { mProgressChange -= value; }
        }

        /// <summary>
        /// Initialised with an empty handler so the event can be raised with no subscribers.
        /// </summary>
        private event EventHandler<ProgressEventArg> mProgressChange = (p1, p2) => { };
        private void NotifyProgressChanged(double currentBytesSent, double totalBytesToSend)
        {

            if (mProgressChange != null)
            {
                mProgressChange(this, new ProgressEventArg(currentBytesSent, totalBytesToSend));
            }
        }

        /// <summary>
        /// Splits the data into a first chunk of up to 10 bytes, then chunks of at most _ChunkSize.
        /// The do-while always adds one more chunk, so 10 or fewer bytes end with an empty chunk,
        /// which WriteToPort's TakeWhile treats as the end. Example: 25 bytes with _ChunkSize 8
        /// give 10, 8, 7; 4 bytes give 4 and an empty chunk; empty input gives two empty chunks,
        /// and WriteToPort returns true with nothing sent.
        /// </summary>
        private IEnumerable<byte[]> GetDataChunks(byte[] dataToWrite)
        {
            var chunks = new List<byte[]>();
            var dataSize = dataToWrite.Length;
            var data = dataToWrite.ToList();

            var headerChunkSize = Math.Min(10, dataToWrite.Count());
            chunks.Add(data.Take(headerChunkSize).ToArray());
            data.RemoveRange(0, headerChunkSize);
            dataSize -= headerChunkSize;

            do
            {
                var chunkSize = Math.Min(data.Count, _ChunkSize);
                chunks.Add(data.Take(chunkSize).ToArray());
                data.RemoveRange(0, chunkSize);
                dataSize -= chunkSize;
            } while (dataSize > 0);
            return chunks;
        }

        /// <summary>
        /// Returns the driver's count of bytes accepted, or 0 on a driver error; WriteToPort
        /// compares this with the chunk length, so a short write also ends the send.
        /// </summary>
        private int WriteData(byte[] dataToWrite)
        {

            uint bytesSent = 0;
            _Status = _Device.Write(dataToWrite, dataToWrite.Length, ref bytesSent);
            if (_Status != FTDI.FT_STATUS.FT_OK)
            {
                string failWriteString = "Failed to write to device (error " + _Status + ")";
                NotifyStatusMessage(failWriteString);

                SysLogger.Instance.WriteLine(failWriteString);
                return 0;
            }
            var dataTransmitted = string.Format("Sending 0x{0:X2} ({0}) bytes: {1} ", dataToWrite.Length, DumpData(dataToWrite));
            Log(dataTransmitted);
            return (int)bytesSent;
        }

        private event EventHandler<USBDataAvailableEventArg> _DataAvailable = delegate { };

        public event EventHandler<USBDataAvailableEventArg> DataAvailable
        {
            add { _DataAvailable += value; }
            remove { _DataAvailable -= value; }
        }

        /// <summary>
        /// Raises DataAvailable with the bytes read, then reports and logs how many arrived.
        /// </summary>
        private void NotifyDataAvailable(byte[] availableData)
        {
            if (_DataAvailable != null)
            {
                _DataAvailable(this, new USBDataAvailableEventArg(availableData));
            }
            var dataReceivedInBytes = "Data Received: " + availableData.Length.ToString(CultureInfo.InvariantCulture) + " bytes";
            NotifyStatusMessage(dataReceivedInBytes);
            Log(dataReceivedInBytes);
        }

        /// <summary>
        /// Meant to be called repeatedly: each call reads whatever is waiting at that moment and
        /// hands it to DataAvailable subscribers. With nothing waiting it sleeps 100 ms so a
        /// polling loop does not spin. Only a failure to query the byte count is also published on
        /// the EventBroker as an OperationFailedEvent.
        /// </summary>
        public void PollDeviceForData()
        {
            if (!IsPortOpened)
            {
                return;
            }
            uint bytesReceived = 0;
            _Status = _Device.GetRxBytesAvailable(ref bytesReceived);
            if (_Status != FTDI.FT_STATUS.FT_OK)
            {
                string failGetAvailableBytesString = "Failed to get number of bytes available to read (error " + _Status + ")";
                NotifyStatusMessage(failGetAvailableBytesString);

                const bool sysLog = true;
                Log(failGetAvailableBytesString, sysLog);
                RALBEVAN.Events.EventBroker.Publish<OperationFailedEvent>(new OperationFailedEvent() { FailureMessage = failGetAvailableBytesString }, this);
                return;
            }

            if (bytesReceived == 0)
            {
                Thread.Sleep(100);
                return;
            }
            uint availableBytesReceived = 0;
            var data = new byte[bytesReceived];
            _Status = _Device.Read(data, bytesReceived, ref availableBytesReceived);
            if (_Status != FTDI.FT_STATUS.FT_OK)
            {
                string dataReceiveErrorString = "Failed to read data (error " + _Status + ")";
                NotifyStatusMessage(dataReceiveErrorString);

                const bool sysLog = true;
                Log(dataReceiveErrorString, sysLog);
                return;
            }
            NotifyDataAvailable(data);
        }

        /// <summary>
        /// Same read sequence as PollDeviceForData, but returns the bytes to the caller instead of
        /// raising an event. Returns null when no port is open, when nothing is waiting (after a
        /// 100 ms sleep) or on a driver error, so callers must check for null rather than for an
        /// empty list.
        /// </summary>
        public List<byte> ReadData()
        {
            if (IsPortOpened)
            {
                uint bytesReceived = 0;
                _Status = _Device.GetRxBytesAvailable(ref bytesReceived);

                if (_Status != FTDI.FT_STATUS.FT_OK)
                {
                    string failGetAvailableBytesString = "Failed to get number of bytes available to read (error " + _Status + ")";
                    NotifyStatusMessage(failGetAvailableBytesString);

                    const bool sysLog = true;
                    Log(failGetAvailableBytesString, sysLog);
                    return null;
                }

                if (bytesReceived == 0)
                {
                    Thread.Sleep(100);
                    return null;
                }

                uint availableBytesReceived = 0;
                var data = new byte[bytesReceived];

                _Status = _Device.Read(data, bytesReceived, ref availableBytesReceived);
                if (_Status != FTDI.FT_STATUS.FT_OK)
                {
                    string dataReceiveErrorString = "Failed to read data (error " + _Status + ")";
                    NotifyStatusMessage(dataReceiveErrorString);

                    const bool sysLog = true;
                    Log(dataReceiveErrorString, sysLog);
                    return null;
                }
                var dataReceived = string.Format("Read 0x{0:X2} ({0}) bytes from USB: {1} ", availableBytesReceived, DumpData(data));
                Log(dataReceived);
                return new List<byte>(data);
            }
            return null;
        }

        public string DumpData(byte[] data)
        {
            var outputByteLine = new System.Text.StringBuilder();

            return outputByteLine.ToString();
        }

        private string GetByteString(byte bValue)
        {
            return string.Format("{0:X2} ", bValue);
        }

        /// <summary>
        /// A newline byte maps to "\n"; any other byte becomes the char with that code.
        /// </summary>
        private string GetCharString(byte bValue)
        {
            return bValue == '\n' ? "\n" : string.Format("{0}", Convert.ToChar(bValue));
        }

        private event EventHandler<StatusMessageEventArg> _StatusMessage = delegate { };
        public event EventHandler<StatusMessageEventArg> StatusMessage
        {
            add { _StatusMessage += value; }
            remove { _StatusMessage -= value; }
        }

        /// <summary>
        /// Status events carry the same text that the calling methods also pass to Log.
        /// </summary>
        private void NotifyStatusMessage(string message)
        {
            if (_StatusMessage != null)
            {
                _StatusMessage(this, new StatusMessageEventArg(message));
            }
        }

        /// <summary>
        /// Does nothing if no port is open; otherwise closes the handle and clears IsPortOpened
        /// whatever Close returns, leaving its result in _Status.
        /// </summary>
        public void DisconnectFromAmplifier()
        {
            if (!IsPortOpened)
            {
                return;
            }
            _Status = _Device.Close();
            IsPortOpened = false;
        }

        /// <summary>
        /// Writes to SysLogger when sysLog is true, and to the session file whenever it was opened;
        /// each file line starts with a round-trip ("O") local timestamp.
        /// </summary>
        public void Log(string message, bool sysLog = false)
        {

            if (sysLog)
            {
                SysLogger.Instance.WriteLine(message);
            }

            if (_Writer == null)
            {
                return;
            }
            var currentTime = DateTime.Now.ToString("O");
            _Writer.WriteLine(currentTime + ": " + message);
        }


        /// <summary>
        /// Returns false if calling the native function throws, for example when ftd2xx.dll or its
        /// entry point cannot be loaded; the version value itself is ignored.
        /// </summary>
        public static bool  ValidateFTDIdriver() {
            try
            {
                ulong _dwVersion = 0;
                FT_GetLibraryVersion(out _dwVersion);                
            }
            catch (Exception)
            {                
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unlike ValidateFTDIdriver this lets any load failure propagate, so it is meant to be
        /// called once validation has succeeded.
        /// </summary>
        public static ulong FTDIdriverVersion()
        {
            ulong _dwVersion = 0;
            FTDI232.FT_GetLibraryVersion(out _dwVersion);
            return _dwVersion;
        }

        public event Action Disposed = () => { };
        #endregion
    }
}
