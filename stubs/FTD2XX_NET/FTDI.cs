/*
 * Imitates the adapter and the amplifier behind it in memory, with no hardware. Write collects the
 * bytes it is given, cuts whole packets from them and queues the replies. Read and
 * GetRxBytesAvailable then hand those replies out, all under one lock on the reply queue.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

// Stands in for the FTDI D2XX driver's .NET wrapper (FTD2XX_NET.FTDI, only the members FTDI232
// calls) and for the amplifier behind the adapter. The amplifier reads the packets written to it
// (8-byte header: code, then payload length, both 4 bytes little-endian; then the payload, as in
// RALBEVAN.Devices.RennedorWorkPacket), keeps what each write command carries and returns it to the
// matching read command. It sends its next reply packet only once the previous one has been read,
// so the receive queue shows one packet at a time.
namespace FTD2XX_NET
{
    public class FTDI
    {
        public enum FT_STATUS
        {
            FT_OK, FT_INVALID_HANDLE, FT_DEVICE_NOT_FOUND, FT_DEVICE_NOT_OPENED, FT_IO_ERROR,
            FT_INSUFFICIENT_RESOURCES, FT_INVALID_PARAMETER, FT_INVALID_BAUD_RATE, FT_OTHER_ERROR
        }

        public enum FT_DEVICE { FT_DEVICE_232R }

        public class FT_DEVICE_INFO_NODE
        {
            public uint Flags;
            public FT_DEVICE Type;
            public uint ID;
            public uint LocId;
            public string SerialNumber;
            public string Description;
        }

        public class FT_DATA_BITS { public const byte FT_BITS_8 = 0x08; }
        public class FT_STOP_BITS { public const byte FT_STOP_BITS_1 = 0x00; }
        public class FT_PARITY { public const byte FT_PARITY_NONE = 0x00; }
        public class FT_FLOW_CONTROL { public const ushort FT_FLOW_RTS_CTS = 0x0100; }

        /// <summary>
        /// The attached adapters. A test may change the list; Reset restores the one 8-channel unit.
        /// </summary>
        public static List<FT_DEVICE_INFO_NODE> Devices = DefaultDevices();

        /// <summary>
        /// The most bytes one Write takes before its write timeout; a test may lower it, Reset
        /// restores it.
        /// </summary>
        public static int WriteLimit = int.MaxValue;

        public static void Reset()
        {
            Devices = DefaultDevices();
            WriteLimit = int.MaxValue;
        }

        private static List<FT_DEVICE_INFO_NODE> DefaultDevices()
        {
            return new List<FT_DEVICE_INFO_NODE>
            {
                new FT_DEVICE_INFO_NODE { ID = 0x04036001, LocId = 0x11, SerialNumber = "RX000001", Description = "RALLAREX TF1002-A1" }
            };
        }

        // The same codes as RALBEVAN.Devices.DeviceCommand and DeviceResponse.
        private enum Code
        {
            GetFirmwareVersion = 0x01, ReadDeviceConfiguration, ReadAmpBridgeConfiguration, LcdDisplayStatus,
            WriteParameterRam, WriteDeviceConfiguration, WriteLCDDisplaySplashImage, WriteLEDDisplayImage,
            WriteDisplayContents, WriteDSPRegisterMemory, ReadDSPRegisterMemory, WriteDSPSelfBootMemory,
            QueryBootMemory, QueryConfig, QueryFirmware, CHIP_ANALOG_RESET, DSPReset, CHIP_ANALOG_UNRESET,
            WriteAmpBridgeConfiguration, WriteAmpBridgeConfigurationFlash,
            Write, WriteRegister, WriteRAMData, WriteLargeBlock, SetDisplay, LogoImage, ConfigurationFixRam,
            ConfigurationFixFlash, SetParameterRamConfiguration, ReadConfigurationName, ReadDeviceStatus,
            ReadDspStatus, DspReset, DisplayEnable,
            WriteSuccess = 0x80, Comment, InvalidCommand, DisplayCompletedSuccessfully, DisplayNotDone,
            FirmwareInformation, ConfigurationDescription, BridgeConfiguration, RegisterMemoryInformation,
            ConfigXmlStart, ConfigXmlEnd, FirmwareStart, FirmwareEnd, BootMemoryStart, BootMemoryEnd
        }

        // SystemSetup's requests, each answered as the request beside it (its success replies share
        // those requests' reply codes).
        private static readonly Dictionary<Code, Code> Siblings = new Dictionary<Code, Code>
        {
            { Code.Write, Code.WriteDSPRegisterMemory }, { Code.WriteRegister, Code.WriteDSPRegisterMemory },
            { Code.WriteRAMData, Code.WriteDSPRegisterMemory }, { Code.WriteLargeBlock, Code.WriteDSPRegisterMemory },
            { Code.SetDisplay, Code.WriteDisplayContents }, { Code.LogoImage, Code.WriteLEDDisplayImage },
            { Code.ConfigurationFixRam, Code.WriteAmpBridgeConfiguration },
            { Code.ConfigurationFixFlash, Code.WriteAmpBridgeConfigurationFlash },
            { Code.SetParameterRamConfiguration, Code.WriteDeviceConfiguration },
            { Code.ReadConfigurationName, Code.ReadDeviceConfiguration }, { Code.ReadDeviceStatus, Code.LcdDisplayStatus },
            { Code.ReadDspStatus, Code.DSPReset }, { Code.DspReset, Code.DSPReset }, { Code.DisplayEnable, Code.DSPReset }
        };

        private const string FirmwareVersion = "1.00";

        // A unit fresh from the factory: marked new, so the program configures its channels from
        // its own defaults and ignores the rest of the text.
        private const string FactoryConfigurationXml =
            "<rallarex:RALLAREX xmlns:rallarex=\"urn:rallarex-configuration\" configXmlVersion=\"2.3\" newAmp=\"True\" channels=\"8\" />";

        // What each write command last carried; each read command returns its write's entry.
        private readonly Dictionary<Code, byte[]> _stored = new Dictionary<Code, byte[]>
        {
            { Code.WriteParameterRam, new byte[0] },
            { Code.WriteDeviceConfiguration, Encoding.UTF8.GetBytes(FactoryConfigurationXml) },
            { Code.WriteLCDDisplaySplashImage, new byte[0] },
            { Code.WriteLEDDisplayImage, new byte[0] },
            { Code.WriteDisplayContents, new byte[2] },
            { Code.WriteDSPSelfBootMemory, new byte[0] },
            { Code.WriteAmpBridgeConfiguration, new byte[64] },
            { Code.WriteAmpBridgeConfigurationFlash, new byte[64] }
        };

        // DSP register words by address.
        private readonly Dictionary<int, byte[]> _registers = new Dictionary<int, byte[]>();
        private readonly List<byte> _received = new List<byte>();
        private readonly Queue<List<byte>> _replies = new Queue<List<byte>>();

        /// <summary>
        /// Counts the static Devices list instead of asking the driver which adapters are attached.
        /// </summary>
        public FT_STATUS GetNumberOfDevices(ref uint devcount)
        {
            devcount = (uint)Devices.Count;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
        {
            for (var i = 0; i < devicelist.Length && i < Devices.Count; i++)
            {
                devicelist[i] = Devices[i];
            }
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// Only looks the serial number up in Devices. The real wrapper opens a handle to the
        /// device; this one opens nothing, and the calls below work whether or not this one
        /// succeeded.
        /// </summary>
        public FT_STATUS OpenBySerialNumber(string serialnumber)
        {
            return Devices.Any(d => d.SerialNumber == serialnumber) ? FT_STATUS.FT_OK : FT_STATUS.FT_DEVICE_NOT_FOUND;
        }

        /// <summary>
        /// These four settings ignore their arguments and always return FT_OK. The real wrapper
        /// passes them to the device and can report errors, such as an invalid baud rate.
        /// </summary>
        public FT_STATUS SetBaudRate(uint BaudRate) { return FT_STATUS.FT_OK; }
        public FT_STATUS SetDataCharacteristics(byte DataBits, byte StopBits, byte Parity) { return FT_STATUS.FT_OK; }
        public FT_STATUS SetFlowControl(ushort FlowControl, byte Xon, byte Xoff) { return FT_STATUS.FT_OK; }
        public FT_STATUS SetTimeouts(uint ReadTimeout, uint WriteTimeout) { return FT_STATUS.FT_OK; }
        /// <summary>
        /// Close releases nothing here: the instance keeps its stored writes, registers and queued
        /// replies. The real wrapper closes the device handle.
        /// </summary>
        public FT_STATUS Close() { return FT_STATUS.FT_OK; }

        /// <summary>Bit 0 drops the replies waiting to be read, bit 1 a partly received request.</summary>
        public FT_STATUS Purge(uint purgemask)
        {
            lock (_replies)
            {
                if ((purgemask & 1) != 0) _replies.Clear();
                if ((purgemask & 2) != 0) _received.Clear();
            }
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Write(byte[] dataBuffer, int numBytesToWrite, ref uint numBytesWritten)
        {
            lock (_replies)
            {
                numBytesToWrite = System.Math.Min(numBytesToWrite, WriteLimit);
                _received.AddRange(dataBuffer.Take(numBytesToWrite));
                while (_received.Count >= 8 && _received.Count >= 8 + System.BitConverter.ToInt32(_received.ToArray(), 4))
                {
                    var bytes = _received.ToArray();
                    var length = System.BitConverter.ToInt32(bytes, 4);
                    _received.RemoveRange(0, 8 + length);
                    Answer((Code)System.BitConverter.ToInt32(bytes, 0), bytes.Skip(8).Take(length).ToArray());
                }
            }
            numBytesWritten = (uint)numBytesToWrite;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetRxBytesAvailable(ref uint RxQueue)
        {
            lock (_replies)
            {
                RxQueue = _replies.Count == 0 ? 0 : (uint)_replies.Peek().Count;
            }
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Read(byte[] dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            lock (_replies)
            {
                numBytesRead = 0;
                if (_replies.Count == 0) return FT_STATUS.FT_OK;
                var reply = _replies.Peek();
                // This Read never waits. It returns at once with what is left of the head reply,
                // or zero bytes if none is queued. The real driver's Read waits up to its read
                // timeout for the bytes asked for.
                numBytesRead = (uint)System.Math.Min(numBytesToRead, reply.Count);
                reply.CopyTo(0, dataBuffer, 0, (int)numBytesRead);
                reply.RemoveRange(0, (int)numBytesRead);
                if (reply.Count == 0) _replies.Dequeue();
            }
            return FT_STATUS.FT_OK;
        }

        private void Answer(Code code, byte[] payload)
        {
            if (Siblings.TryGetValue(code, out var sibling)) code = sibling;
            switch (code)
            {
                case Code.GetFirmwareVersion:
                    Reply(Code.FirmwareInformation, Encoding.ASCII.GetBytes(FirmwareVersion));
                    break;
                case Code.ReadDeviceConfiguration:
                    Reply(Code.ConfigurationDescription, _stored[Code.WriteDeviceConfiguration]);
                    break;
                case Code.ReadAmpBridgeConfiguration:
                    Reply(Code.BridgeConfiguration, _stored[Code.WriteAmpBridgeConfigurationFlash]);
                    break;
                case Code.LcdDisplayStatus:
                    // The display counts as saved while the live text (after its two-byte address)
                    // is the display image last written.
                    var saved = _stored[Code.WriteDisplayContents].Skip(2).SequenceEqual(_stored[Code.WriteLEDDisplayImage]);
                    Reply(saved ? Code.DisplayCompletedSuccessfully : Code.DisplayNotDone, new byte[0]);
                    break;
                case Code.WriteDSPRegisterMemory:
                    // A high-byte-first word address, then four bytes per word.
                    for (var i = 2; i + 4 <= payload.Length; i += 4)
                    {
                        _registers[(payload[0] << 8 | payload[1]) + (i - 2) / 4] = payload.Skip(i).Take(4).ToArray();
                    }
                    Reply(Code.WriteSuccess, new byte[0]);
                    break;
                case Code.ReadDSPRegisterMemory:
                    // A high-byte-first word address, then a low-byte-first byte count.
                    var address = payload[0] << 8 | payload[1];
                    var count = payload[2] | payload[3] << 8;
                    Reply(Code.RegisterMemoryInformation, Enumerable.Range(0, count)
                        .Select(i => _registers.TryGetValue(address + i / 4, out var word) ? word[i % 4] : (byte)0).ToArray());
                    break;
                case Code.QueryConfig:
                    Stream(Code.ConfigXmlStart, _stored[Code.WriteDeviceConfiguration], Code.ConfigXmlEnd);
                    break;
                case Code.QueryFirmware:
                    Stream(Code.FirmwareStart, Encoding.ASCII.GetBytes(FirmwareVersion), Code.FirmwareEnd);
                    break;
                case Code.QueryBootMemory:
                    Stream(Code.BootMemoryStart, _stored[Code.WriteDSPSelfBootMemory], Code.BootMemoryEnd);
                    break;
                case Code.CHIP_ANALOG_RESET:
                case Code.DSPReset:
                case Code.CHIP_ANALOG_UNRESET:
                    Reply(Code.WriteSuccess, new byte[0]);
                    break;
                default:
                    if (_stored.ContainsKey(code))
                    {
                        _stored[code] = payload;
                        Reply(Code.WriteSuccess, new byte[0]);
                    }
                    else
                    {
                        Reply(Code.Comment, Encoding.ASCII.GetBytes("Unknown command " + (int)code));
                    }
                    break;
            }
        }

        private void Stream(Code start, byte[] content, Code end)
        {
            Reply(start, new byte[0]);
            Reply(start, content);
            Reply(end, new byte[0]);
        }

        private void Reply(Code code, byte[] payload)
        {
            var reply = new List<byte>(System.BitConverter.GetBytes((int)code));
            reply.AddRange(System.BitConverter.GetBytes(payload.Length));
            reply.AddRange(payload);
            _replies.Enqueue(reply);
        }
    }
}
