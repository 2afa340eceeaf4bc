/*
 * Drives the setup wizard's static request methods over a connected amplifier. A wizard
 * configuration written through them is read back unchanged, and the display status reports a
 * match only after the same text is sent both as the live display and as the logo image. Dispose
 * resets the FTDI layer after each test.
 */
using System;
using System.Linq;
using System.Text;
using FTD2XX_NET;
using RALBEVAN.Devices;
using Xunit;
using Wizard = RALLAREX.SoundTools.Features.SystemSetup.ViewModel;

[Collection("Amplifier")]
public class SystemSetupTests : IDisposable
{
    public void Dispose() => FTDI.Reset();

    [Fact]
    public void WizardConfigurationAndDisplayStatusTravelThroughItsOwnRequests()
    {
        var m = CommunicationTests.Connect();
        var xml = "<?xml version=\"1.0\"?><rallarex:RALLAREX xmlns:rallarex=\"urn:rallarex-configuration\" isWizard=\"True\" />";
        Assert.True(Wizard.WriteConfigurationThread(m, xml, out var status));
        Assert.Equal("RALLAREX configuration updated.", status);
        Assert.Equal(xml, Wizard.ReadConfigurationThread(m));

        // The live display differs from the saved display image until the image is written too.
        var text = Encoding.UTF8.GetBytes("1 IN1 A5    LEFT    ");
        var ack = new[] { DeviceResponse.ACK, DeviceResponse.NACK, DeviceResponse.CommandFailed };
        // The live display text goes after two zero bytes, while the logo image below is sent as
        // the bare text.
        Assert.Equal(DeviceCommand.ACK, CommunicationTests.Send(m, DeviceCommand.SetDisplay, new byte[2].Concat(text), out _, ack).Command);
        Assert.False(Wizard.ReadDisplayStatusThread(m));
        CommunicationTests.Send(m, DeviceCommand.LogoImage, text, out _, ack);
        Assert.True(Wizard.ReadDisplayStatusThread(m));
    }
}
