/*
 * Exercises the amplifier link from the adapter scan up to the protocol manager's
 * request-and-reply exchange, over the shared FTDI adapter list. Connect opens the first listed
 * adapter through an FTDI232 and wraps it in a RennedorProtocolManager. Send builds a work packet
 * from a command and its data and runs one exchange that must succeed. It returns the reply's
 * header, with the reply data as an out value. ChannelJobsTests imports both helpers statically,
 * and the tests sit in the "Amplifier" collection because the adapter list and its settings are
 * global.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using FTD2XX_NET;
using RALBEVAN.Communication;
using RALBEVAN.Devices;
using Xunit;
using Win32 = RALBEVAN.Diagnostics.NativeMethods.Win32;

[Collection("Amplifier")]
public class CommunicationTests : IDisposable
{
    /// <summary>
    /// Resets the FTDI state after each test, so that adapters a test adds and a write limit it
    /// sets do not carry into the next test.
    /// </summary>
    public void Dispose() => FTDI.Reset();

    internal static RennedorProtocolManager Connect()
    {
        // Small chunks and no waits, so long packets go out in many chunks quickly.
        var port = new FTDI232(16, 0, 0);
        Assert.True(port.ConnectToAmplifier(port.DeviceList[0]));
        return new RennedorProtocolManager { Device = port };
    }

    /// <summary>
    /// The expected responses are the packet kinds that may answer the exchange. The test fails
    /// when the exchange reports false, so callers only get a header from a completed exchange, and
    /// its Command tells which accepted kind came back.
    /// </summary>
    internal static RennedorPacketHeader Send(RennedorProtocolManager m, DeviceCommand command, IEnumerable<byte> data,
                                     out List<byte> reply, params DeviceResponse[] expected)
    {
        var packet = new RennedorWorkPacket(command);
        packet.Data.AddRange(data);
        RennedorPacketHeader header = null;
        reply = null;
        Assert.True(m.WriteDeviceAndReadResponse(packet, expected.ToList(), ref header, ref reply));
        return header;
    }

    /// <summary>
    /// These are the answers that end a write: success, a comment, or an invalid-command reply.
    /// Send accepts any of them, so a caller that cares which one came back checks header.Command.
    /// </summary>
    internal static readonly DeviceResponse[] WriteReplies = { DeviceResponse.WriteSuccess, DeviceResponse.Comment, DeviceResponse.InvalidCommand };

    [Fact]
    public void ScanListsRallarexAdaptersAndConnectOpensOne()
    {
        FTDI.Devices.Add(new FTDI.FT_DEVICE_INFO_NODE { SerialNumber = "RX000002", Description = "TF1003-B2" });
        FTDI.Devices.Add(new FTDI.FT_DEVICE_INFO_NODE { SerialNumber = "FT000003", Description = "USB Serial Port" });
        var port = new FTDI232(16, 0, 0);
        // The scan lists the adapter that is already present and the added "TF1003-B2", and leaves
        // out the "USB Serial Port" entry. The order isn't asserted, hence the sort.
        Assert.Equal(new[] { "RALLAREX TF1002-A1", "TF1003-B2" }, port.DeviceList.OrderBy(d => d));
        Assert.False(port.IsPortOpened);
        // Connecting by description opens the entry with that description, as the serial number
        // RX000002 shows.
        Assert.True(port.ConnectToAmplifier("TF1003-B2"));
        Assert.True(port.IsPortOpened);
        Assert.Equal("RX000002", port.DeviceInfo.SerialNumber);
    }

    [Fact]
    public void ConfigurationFirmwareAndRegistersReadBackWhatWasWritten()
    {
        var m = Connect();
        // The model name holds a non-ASCII character, so getting the same bytes back shows that
        // the configuration travels unchanged.
        var xml = Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?><rallarex:RALLAREX xmlns:rallarex=\"urn:rallarex-configuration\" model=\"Zürich\" channels=\"8\" />");
        Assert.Equal(DeviceCommand.WriteSuccess, Send(m, DeviceCommand.WriteDeviceConfiguration, xml, out _, WriteReplies).Command);
        var header = Send(m, DeviceCommand.ReadDeviceConfiguration, new byte[0], out var reply, DeviceResponse.ConfigurationDescription, DeviceResponse.Comment, DeviceResponse.InvalidCommand);
        Assert.Equal(DeviceCommand.ConfigurationDescription, header.Command);
        Assert.Equal(xml, reply);

        header = Send(m, DeviceCommand.GetFirmwareVersion, new byte[0], out reply, DeviceResponse.FirmwareInformation, DeviceResponse.Comment);
        Assert.Equal(DeviceCommand.FirmwareInformation, header.Command);
        Assert.NotEmpty(reply);

        // Address 0x1234 high byte first, two words; then read the second word with a count of 4
        // written low byte first.
        Send(m, DeviceCommand.WriteDSPRegisterMemory, new byte[] { 0x12, 0x34, 1, 0, 0, 0, 0, 0x80, 0, 0 }, out _, WriteReplies);
        header = Send(m, DeviceCommand.ReadDSPRegisterMemory, new byte[] { 0x12, 0x35, 4, 0 }, out reply, DeviceResponse.RegisterMemoryInformation, DeviceResponse.Comment);
        Assert.Equal(DeviceResponse.RegisterMemoryInformation, (DeviceResponse)header.Command);
        // The reply is the second word (00 80 00 00) and not the first (01 00 00 00), so addresses
        // count in words: 0x1235 is one word past 0x1234.
        Assert.Equal(new byte[] { 0, 0x80, 0, 0 }, reply);

        var bridge = new byte[64];
        // Byte 4 of the 64-byte block carries the bridge flags. The value written to flash comes
        // back at the same offset from ReadAmpBridgeConfiguration.
        bridge[4] = 0x0E;
        Send(m, DeviceCommand.WriteAmpBridgeConfigurationFlash, bridge, out _, WriteReplies);
        Send(m, DeviceCommand.ReadAmpBridgeConfiguration, new byte[0], out reply, DeviceResponse.BridgeConfiguration, DeviceResponse.Comment, DeviceResponse.InvalidCommand);
        Assert.Equal(0x0E, reply[4]);
    }

    // The adapter takes only part of a chunk before its write timeout: the send stops there and
    // fails.
    [Fact]
    public void AShortWriteFailsTheSend()
    {
        var port = Connect().Device;
        FTDI.WriteLimit = 12;
        var sent = 0;
        Assert.False(port.WriteToPort(new byte[40], false, n => sent += n));
        // With 16-byte chunks, 40 bytes would take three chunks, but the progress count stops at
        // 10, so the later chunks are never counted and the call returns false.
        Assert.Equal(10, sent);
    }

    [Fact]
    public void DisplayStatusTellsWhetherTheLiveTextWasSaved()
    {
        var m = Connect();
        // Both display outcomes are accepted answers, so the returned command tells whether the
        // text was saved.
        var expected = new[] { DeviceResponse.DisplayCompletedSuccessfully, DeviceResponse.DisplayNotDone, DeviceResponse.Comment };
        var text = Encoding.UTF8.GetBytes("CH1 Gain -3.0 dB");
        // The contents packet puts two zero bytes before the text. After it alone the status is
        // DisplayNotDone, and only after WriteLEDDisplayImage does the status report success.
        Send(m, DeviceCommand.WriteDisplayContents, new byte[] { 0, 0 }.Concat(text), out _, WriteReplies);
        Assert.Equal(DeviceResponse.DisplayNotDone, (DeviceResponse)Send(m, DeviceCommand.LcdDisplayStatus, new byte[0], out _, expected).Command);
        Send(m, DeviceCommand.WriteLEDDisplayImage, text, out _, WriteReplies);
        Assert.Equal(DeviceCommand.DisplayCompletedSuccessfully, Send(m, DeviceCommand.LcdDisplayStatus, new byte[0], out _, expected).Command);
    }

    // Every packet read reaches the DataAvailable listeners (the command window), header included:
    // a query returns at its Start packet, and Read Firmware Responses shows the content and End;
    // a register read (as ReadDspRegisterThread sends it) hands on its reply.
    [Fact]
    public void EveryPacketReadReachesDataAvailable()
    {
        var m = Connect();
        var shown = new List<byte[]>();
        m.Device.DataAvailable += (s, e) => shown.Add(e.ReadData);
        var header = Send(m, DeviceCommand.QueryFirmware, new byte[0], out var reply, DeviceResponse.FirmwareStart, DeviceResponse.FirmwareEnd);
        Assert.Equal(DeviceResponse.FirmwareStart, (DeviceResponse)header.Command);
        // The query's exchange returns at its Start packet, so only that one packet has reached
        // the listener so far.
        Assert.Single(shown);
        m.FlushResponses();
        Send(m, DeviceCommand.GetFirmwareVersion, new byte[0], out reply, DeviceResponse.FirmwareInformation);
        // Three more packets reach the listener during the version read. Each packet is an 8-byte
        // header followed by its data, so shown[1] past its header is the reply, and shown[2] is a
        // header with no data.
        Assert.Equal(4, shown.Count);
        Assert.Equal(reply, shown[1].Skip(8));
        Assert.Equal(8, shown[2].Length);

        Send(m, DeviceCommand.WriteDSPRegisterMemory, new byte[] { 0x12, 0x34, 0, 0, 0x80, 0 }, out _, WriteReplies);
        header = Send(m, DeviceCommand.ReadDSPRegisterMemory, new byte[] { 0x12, 0x34, 4, 0 }, out reply, DeviceResponse.RegisterMemoryInformation, DeviceResponse.Comment);
        // The header begins with the command as a 32-bit integer, so the last packet shown is the
        // register reply itself, and its data past the header is the word written at 0x1234.
        Assert.Equal(header.Command, (DeviceCommand)BitConverter.ToInt32(shown[^1], 0));
        Assert.Equal(new byte[] { 0, 0, 0x80, 0 }, shown[^1].Skip(8));
    }

    [Fact]
    public void TasksRunInOrderAndStopAtTheFirstFailure()
    {
        var m = Connect();
        RennedorPacketHeader failed = null;
        Func<RennedorWorkPacket, RennedorPacketHeader> write = p =>
        {
            RennedorPacketHeader header = null;
            List<byte> reply = null;
            // The exchange's success flag is dropped; only the header is handed back to the task.
            m.WriteDeviceAndReadResponse(p, WriteReplies.ToList(), ref header, ref reply);
            return header;
        };
        var log = new List<string>();
        var group = new UpdateTaskGroup("Update Amplifier");
        // The middle task sends a command value with no name, and the unit answers it with a
        // Comment.
        foreach (var (name, command) in new[] { ("splash", DeviceCommand.WriteLCDDisplaySplashImage), ("unknown", (DeviceCommand)0x63), ("config", DeviceCommand.WriteDeviceConfiguration) })
        {
            group.Add(new UpdateTask(name, "", new RennedorWorkPacket(command), p => failed = write(p))
            {
                OnSuccess = () => log.Add(name + " ok"),
                OnError = () => log.Add(name + " error")
            });
        }
        var done = new ManualResetEventSlim();
        var progress = new UpdateTaskGroupProgress(group);
        progress.Complete += (s, e) => done.Set();
        progress.Start();
        Assert.True(done.Wait(10000));
        // "config" never logs anything, so the group stops after the first error. Because each
        // action overwrites failed, failed still holding the Comment header shows that config's
        // action never ran.
        Assert.Equal(new[] { "splash ok", "unknown error" }, log);
        Assert.Equal(DeviceResponse.Comment, (DeviceResponse)failed.Command);
    }

    [Fact]
    public void DeviceInterfaceBroadcastsGiveTheSerialNumber()
    {
        var usb = new UsbFtdiDevice();
        var seen = new List<string>();
        usb.AfterUsbInserted += (s, e) => seen.Add("+" + e.SerialNumber);
        usb.AfterUsbRemoved += (s, e) => seen.Add("-" + e.SerialNumber);
        var broadcast = new Win32.DEV_BROADCAST_DEVICEINTERFACE
        {
            dbcc_devicetype = (int)Win32.DBT_DEVTYP.DEVTYP_DEVICEINTERFACE,
            dbcc_classguid = new byte[16],
            dbcc_name = @"\\?\USB#VID_0403&PID_6001#RX000001#{a5dcbf10-6530-11d2-901f-00c04fb951ed}".PadRight(255, '\0').ToCharArray()
        };
        // dbcc_size is set from the marshalled size before the struct is copied, and AllocHGlobal
        // uses the same size.
        broadcast.dbcc_size = Marshal.SizeOf(broadcast);
        var ptr = Marshal.AllocHGlobal(broadcast.dbcc_size);
        Marshal.StructureToPtr(broadcast, ptr, false);
        // 0x0219 is WM_DEVICECHANGE, and 0x8000 and 0x8004 are device arrival and
        // removal-complete. They give "+" and "-" with RX000001, the serial segment of the device
        // path.
        usb.ProcessWinMessage(0x0219, 0x8000, ptr);
        usb.ProcessWinMessage(0x0219, 0x8004, ptr);
        // Event 7, and message 0x0100 (which is not a device change), add nothing to seen.
        usb.ProcessWinMessage(0x0219, 7, ptr);
        usb.ProcessWinMessage(0x0100, 0x8000, ptr);
        // Offset 4 is dbcc_devicetype, right after the 4-byte dbcc_size. Type 2 is not a device
        // interface, so the arrival that follows reports "NotFound" instead of a serial.
        Marshal.WriteInt32(ptr, 4, 2);
        usb.ProcessWinMessage(0x0219, 0x8000, ptr);
        Marshal.FreeHGlobal(ptr);
        Assert.Equal(new[] { "+RX000001", "-RX000001", "+NotFound" }, seen);
    }
}
