using System;
using System.Collections.Generic;
using System.Text;
using FTD2XX_NET;
using RALBEVAN.Devices;
using RALLAREX.SoundTools.Model;
using Xunit;

[Collection("Amplifier")]
public class ProgramTests : IDisposable
{
    public void Dispose() => FTDI.Reset();

    // The start's connect as the Main ViewModel and the Amplifier run it: DataManager's port (with
    // the settings' defaults) scans, the one adapter is connected, and the unit's configuration is
    // read through the protocol manager and checked. Building AudioChannels from it stops here:
    // AudioChannel holds WPF collection views, which need the Windows desktop runtime.
    [Fact]
    public void StartConnectsTheOneAdapterAndReadsTheConfigurationItConfiguresFrom()
    {
        var dataManager = new DataManager();
        dataManager.USBDevicePort.ScanForAmplifiers();
        Assert.Equal(new[] { "RALLAREX TF1002-A1" }, dataManager.DeviceList);
        Assert.True(dataManager.USBDevicePort.ConnectToAmplifier(dataManager.DeviceList[0]));

        var manager = new RennedorProtocolManager { Device = dataManager.USBDevicePort };
        RennedorPacketHeader header = null;
        List<byte> reply = null;
        var expected = new List<DeviceResponse> { DeviceResponse.ConfigurationDescription, DeviceResponse.Comment, DeviceResponse.InvalidCommand };
        manager.WriteDeviceAndReadResponse(new RennedorWorkPacket(DeviceCommand.ReadDeviceConfiguration), expected, ref header, ref reply);
        Assert.Equal(DeviceCommand.ConfigurationDescription, header.Command);

        string xml = Encoding.UTF8.GetString(reply.ToArray());
        // A unit as it leaves the factory: new, so configured from the defaults, and not a wizard's.
        Assert.True(RallarexConfiguration.IsNewUnit(xml));
        Assert.False(RallarexConfiguration.IsWizard(xml));

        dataManager.USBDevicePort.DisconnectFromAmplifier();
        Assert.False(dataManager.USBDevicePort.IsPortOpened);
    }
}
