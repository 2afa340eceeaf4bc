using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using FTD2XX_NET;
using RALBEVAN.Communication;
using RALBEVAN.Devices;
using RALBEVAN.RENNEDOR.Library_Objects;
using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;
using RALLAREX.SoundTools.Features.Main;
using RALLAREX.SoundTools.Model;
using Xunit;
using static CommunicationTests;
using Cmd = RALBEVAN.Devices.DeviceCommand;
using Rsp = RALBEVAN.Devices.DeviceResponse;

// The Main window's amplifier jobs. The Amplifier and the view models need WPF, so each step here
// sends the packet and expects the replies that the Amplifier method named beside it does, and
// decides with the program classes beneath them, over the stand-in unit and the shipped library.
[Collection("Amplifier")]
public class AmplifierJobsTests : IDisposable
{
    public AmplifierJobsTests() => InstalledLibrary.Install();
    public void Dispose() => FTDI.Reset();

    static readonly byte[] None = new byte[0];

    static string ReadConfiguration(RennedorProtocolManager m) // ReadConfigurationThread
    {
        Assert.Equal(Cmd.ConfigurationDescription, Send(m, Cmd.ReadDeviceConfiguration, None, out var reply, Rsp.ConfigurationDescription, Rsp.Comment, Rsp.InvalidCommand).Command);
        return Encoding.UTF8.GetString(reply.ToArray());
    }

    static byte ReadBridgeFlags(RennedorProtocolManager m) // ReadAmpBridgeConfigurationThread
    {
        Send(m, Cmd.ReadAmpBridgeConfiguration, None, out var reply, Rsp.BridgeConfiguration, Rsp.Comment, Rsp.InvalidCommand);
        return reply[4];
    }

    static RennedorWorkPacket Packet(Cmd command, IEnumerable<byte> data)
    {
        var packet = new RennedorWorkPacket(command);
        packet.Data.AddRange(data);
        return packet;
    }

    static RennedorPacketHeader ExecuteWrite(RennedorProtocolManager m, RennedorWorkPacket packet)
    {
        RennedorPacketHeader header = null;
        List<byte> reply = null;
        m.WriteDeviceAndReadResponse(packet, WriteReplies.ToList(), ref header, ref reply);
        return header;
    }

    // Amplifier.UpdateDsp's group, run as the ProgressWindow runs it: parameter RAM (then the bridge
    // flags to flash), configuration XML, splash text, display image (then the display text).
    static void Update(RennedorProtocolManager m, BaseParameterRAM ram, string xml, bool bridged3, bool bridged5, bool bridged7, string display)
    {
        byte flags = 0;
        Amplifier.BitSet(ref flags, 1, bridged3);
        Amplifier.BitSet(ref flags, 2, bridged5);
        Amplifier.BitSet(ref flags, 3, bridged7);
        var block = new byte[64];
        block[4] = flags;
        var steps = new List<(Cmd, IEnumerable<byte>, Action)>
        {
            (Cmd.WriteParameterRam, DataManager.ConvertHextoBytes(ram.ParameterList.Select(p => p.Data).ToArray()),
                () => ExecuteWrite(m, Packet(Cmd.WriteAmpBridgeConfigurationFlash, block))),
            (Cmd.WriteDeviceConfiguration, Encoding.UTF8.GetBytes(xml), null),
            (Cmd.WriteLCDDisplaySplashImage, Encoding.UTF8.GetBytes("1.00".PadRight(160)), null),
            (Cmd.WriteLEDDisplayImage, Encoding.UTF8.GetBytes(display),
                () => ExecuteWrite(m, Packet(Cmd.WriteDisplayContents, new byte[2].Concat(Encoding.UTF8.GetBytes(display)))))
        };
        var group = new UpdateTaskGroup("Update Amplifier");
        var failed = new List<Cmd>();
        foreach (var (command, data, onSuccess) in steps)
        {
            group.Add(new UpdateTask("", "", Packet(command, data), p => ExecuteWrite(m, p)) { OnSuccess = onSuccess, OnError = () => failed.Add(command) });
        }
        var done = new ManualResetEventSlim();
        var progress = new UpdateTaskGroupProgress(group);
        progress.Complete += (s, e) => done.Set();
        progress.Start();
        Assert.True(done.Wait(10000));
        Assert.Empty(failed);
    }

    static BaseParameterRAM ShippedParameterRam() =>
        new BaseParameterRAM(new StreamReader(Library.RootPath() + @"\RallarexBaseParameterRAM.Params"), true);

    // Connect: ConnectDisconnectAmp scans; with two adapters the picker decides (Cancel connects
    // none). ConfigureAmplifier: FlushResponses, firmware version, configuration (a new unit: built
    // from the defaults), the 8-channel bridge flags; then IsDisplayInSync; Disconnect closes the port.
    [Fact]
    public void ConnectChoosesTheAdapterConfiguresFromTheUnitAndDisconnects()
    {
        FTDI.Devices.Add(new FTDI.FT_DEVICE_INFO_NODE { SerialNumber = "RX000002", Description = "RALLAREX TF1003-B2" });
        var port = new FTDI232(16, 0, 0);
        var picker = new SelectDeviceViewModel(port.DeviceList);
        var closed = 0;
        picker.RequestClose += (s, e) => closed++;
        picker.SelectedItem = "RALLAREX TF1003-B2";
        picker.CancelCommand.Execute(null);
        Assert.Equal("", picker.SelectedItem);
        picker.SelectedItem = "RALLAREX TF1003-B2";
        picker.OkCommand.Execute(null);
        Assert.True(picker.DialogResult && closed == 2);
        Assert.True(port.ConnectToAmplifier(picker.SelectedItem));
        Assert.Equal("RX000002", port.DeviceInfo.SerialNumber);

        var m = new RennedorProtocolManager { Device = port };
        m.FlushResponses();
        Assert.Equal(Cmd.FirmwareInformation, Send(m, Cmd.GetFirmwareVersion, None, out var version, Rsp.FirmwareInformation, Rsp.Comment).Command);
        Assert.Equal("1.00", Encoding.ASCII.GetString(version.ToArray()));
        string xml = ReadConfiguration(m);
        Assert.True(RallarexConfiguration.IsNewUnit(xml) && !RallarexConfiguration.IsWizard(xml));
        byte flags = ReadBridgeFlags(m);
        Assert.False(Amplifier.BitGet(flags, 1) || Amplifier.BitGet(flags, 2) || Amplifier.BitGet(flags, 3));
        Assert.Equal(Cmd.DisplayCompletedSuccessfully, Send(m, Cmd.LcdDisplayStatus, None, out _, Rsp.DisplayCompletedSuccessfully, Rsp.DisplayNotDone, Rsp.Comment).Command);
        port.DisconnectFromAmplifier();
        Assert.False(port.IsPortOpened);
    }

    // ConfigureAmplifier returns ConfigureByWizard for a used unit the Automator configured (isWizard,
    // or a legacy systemLayout alone), and the ViewModel resets it to the factory configuration, a
    // new unit's, which is not refused again. A new unit's wizard file is accepted.
    [Fact]
    public void WizardConfigurationOfAUsedUnitTakesTheFactoryResetPath()
    {
        string wizard = RennedorConfiguration.defaultFactoryWizardConfigurationXml;
        Assert.True(RallarexConfiguration.IsWizard(wizard) && RallarexConfiguration.IsNewUnit(wizard));
        string used = wizard.Replace("newAmp=\"True\"", "newAmp=\"False\"");
        Assert.True(RallarexConfiguration.IsWizard(used) && !RallarexConfiguration.IsNewUnit(used));
        Assert.True(RallarexConfiguration.IsWizard(used.Replace("isWizard=\"true\"", "")));
        string factory = new RennedorConfiguration().GetFactoryConfiguration();
        Assert.True(RallarexConfiguration.IsNewUnit(factory) && !RallarexConfiguration.IsWizard(factory));
    }

    // Query configuration (ExecuteCommand takes the Start reply), then Read Firmware Responses
    // (FlushResponses): each packet raises DataAvailable, and ParseAndDisplayReadData drops its
    // 8-byte header and makes the rest log text with DataManager.GetCharString.
    [Fact]
    public void QueriedConfigurationReachesTheLogText()
    {
        var m = Connect();
        var configuration = ReadConfiguration(m);
        var log = new List<string>();
        m.Device.DataAvailable += (s, e) => log.Add(string.Concat(e.ReadData.Skip(8).Select(DataManager.GetCharString)));
        Send(m, Cmd.QueryConfig, None, out _, Rsp.ConfigXmlStart, Rsp.ConfigXmlEnd);
        m.FlushResponses();
        Assert.Equal(new[] { "", configuration, "" }, log);
    }

    // Update: the shipped parameter RAM patched by each channel (ReplaceParameterRamValues; here
    // each channel's gain and delay, 5-8 included), configuration, splash and display, bridge flags
    // to flash; RefeshConfigXML then reads the new configuration, and the display is saved.
    [Fact]
    public void UpdateWritesTheGroupAndTheUnitReturnsTheNewConfiguration()
    {
        var m = Connect();
        var ram = ShippedParameterRam();
        for (int channel = 1; channel <= 8; channel++)
        {
            new ChannelGain(channel, -6).ReplaceParameterRamValues(channel, ref ram);
            new ChannelDelay(channel, 10).ReplaceParameterRamValues(channel, ref ram);
        }
        Assert.Equal(8, ram.ParameterList.Count(p => p.Data == "0x00, 0x00, 0x03, 0xC0, ")); // 10 ms, 960 samples
        string xml = RennedorConfiguration.defaultConfigurationXml8Channel.Replace("2020-02-04", "2024-05-06");
        Update(m, ram, xml, false, true, false, "CH1 Speaker 3".PadRight(160));
        Assert.Equal(xml, ReadConfiguration(m));
        Assert.Equal(0x04, ReadBridgeFlags(m));
        Assert.Equal(Cmd.DisplayCompletedSuccessfully, Send(m, Cmd.LcdDisplayStatus, None, out _, Rsp.DisplayCompletedSuccessfully, Rsp.DisplayNotDone, Rsp.Comment).Command);
    }

    // Reset to factory or test: reconnect to the same adapter by its description; the factory text is
    // a new unit's (channels from the defaults), the test text builds its own channels; RestBridged
    // clears the flags, and UpdateDsp writes them and the configuration, which the unit then returns.
    [Fact]
    public void ResetReconnectsAndWritesTheResetConfigurationAndUnbridgedFlags()
    {
        var m = Connect();
        Update(m, ShippedParameterRam(), RennedorConfiguration.defaultConfigurationXml8Channel, true, true, true, "");
        var port = (FTDI232)m.Device;
        string description = port.DeviceInfo.Description;
        port.DisconnectFromAmplifier();
        Assert.True(port.ConnectToAmplifier(description));
        var configuration = new RennedorConfiguration();
        string test = configuration.GetTestConfiguration();
        Assert.False(RallarexConfiguration.IsNewUnit(test) || RallarexConfiguration.IsWizard(test));
        foreach (string reset in new[] { configuration.GetFactoryConfiguration(), test })
        {
            Update(m, ShippedParameterRam(), reset, false, false, false, "");
            Assert.Equal(reset, ReadConfiguration(m));
            Assert.Equal(0, ReadBridgeFlags(m));
        }
    }

    // Backup adds bridgedState (AddPropertyToConfig) to the configuration read from the unit and
    // writes the .pmadat file; Restore reads it, configures from it, and parses the three flags it
    // then writes to flash. A file without bridgedState gives "0,0,0", which bool.Parse refuses.
    [Fact]
    public void BackupFileCarriesTheBridgeStateThatRestoreWritesBack()
    {
        var m = Connect();
        var configuration = new RennedorConfiguration();
        string xml = ReadConfiguration(m);
        configuration.AddPropertyToConfig(true + "," + false + "," + true, ref xml);
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pmadat");
        File.WriteAllText(file, xml);
        string restored = File.ReadAllText(file);
        File.Delete(file);
        Assert.True(RallarexConfiguration.IsNewUnit(restored));
        bool[] bridged = configuration.GetBridgedStatConfig(restored).Split(',').Select(bool.Parse).ToArray();
        Update(m, ShippedParameterRam(), restored, bridged[0], bridged[1], bridged[2], "");
        Assert.Equal(0x0A, ReadBridgeFlags(m));
        Assert.Equal(restored, ReadConfiguration(m));
        Assert.Throws<FormatException>(() => bool.Parse(configuration.GetBridgedStatConfig(RennedorConfiguration.defaultConfigurationXml8Channel).Split(',')[0]));
    }

    // Device menu: a register write as WriteOneObjectToDSP builds it from a library entry, read back
    // as ReadDspRegisterThread asks; ResetDSPThread's three steps; a self-boot image from a .dat file
    // (UploadDspSelfBootImage), read back by Read DSP Self-Boot Image and Read Firmware Responses.
    [Fact]
    public void DeviceCommandsWriteAndReadBackRegistersAndTheSelfBootImage()
    {
        var m = Connect();
        var gain = new ChannelGain(2, -6).GetBaseObjectList()[0];
        ushort address = (ushort)gain.ChannelAddress[1];
        var word = DataManager.ConvertHextoBytes(gain.Data);
        var addressBytes = new[] { (byte)(address >> 8), (byte)address };
        Send(m, Cmd.WriteDSPRegisterMemory, addressBytes.Concat(word), out _, WriteReplies);
        Send(m, Cmd.ReadDSPRegisterMemory, addressBytes.Concat(BitConverter.GetBytes((ushort)4)), out var reply, Rsp.RegisterMemoryInformation, Rsp.Comment);
        Assert.Equal(word, reply);
        foreach (var step in new[] { Cmd.CHIP_ANALOG_RESET, Cmd.DSPReset, Cmd.CHIP_ANALOG_UNRESET })
            Assert.Equal(Cmd.WriteSuccess, Send(m, step, None, out _, Rsp.WriteSuccess, Rsp.Comment).Command);

        string dat = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dat");
        File.WriteAllLines(dat, new[] { "0x01, 0x02, 0x03, 0x04,", "0xA5, 0x5A," });
        var image = DataManager.ConvertHextoBytes(File.ReadAllLines(dat));
        File.Delete(dat);
        Assert.Equal(Cmd.WriteSuccess, Send(m, Cmd.WriteDSPSelfBootMemory, image, out _, WriteReplies).Command);
        var shown = new List<byte[]>();
        m.Device.DataAvailable += (s, e) => shown.Add(e.ReadData);
        Send(m, Cmd.QueryBootMemory, None, out _, Rsp.BootMemoryStart, Rsp.BootMemoryEnd);
        m.FlushResponses();
        Assert.Equal(image, shown[1].Skip(8));
    }

    // The start: PRO=TRUE (or ADMIN=TRUE) unlocks only when PASSWORD equals the local library's
    // current or temporary password. The shipped library has none, so neither a missing (empty)
    // nor a wrong PASSWORD unlocks. App derives from WPF's Application, so this runs what it calls.
    [Fact]
    public void StartWithoutALibraryPasswordStaysBasic()
    {
        var library = new Library();
        library.Init();
        Assert.NotNull(library.LocalLibrayInfo);
        foreach (string code in new[] { "", "wrong" })
            Assert.False(library.CurrentLibrayProPassword == code || library.TempCurrentLibrayProPassword == code);
    }
}
