using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using FTD2XX_NET;
using RALBEVAN.Devices;
using RALBEVAN.Dsp;
using RALBEVAN.Events;
using RALBEVAN.RENNEDOR.Library_Objects;
using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;
using RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX;
using RALLAREX.SoundTools.Events;
using RALLAREX.SoundTools.Features.BassManagement;
using RALLAREX.SoundTools.Features.Ducking;
using RALLAREX.SoundTools.Features.QuickDucking;
using RALLAREX.SoundTools.Model;
using Xunit;
using static CommunicationTests;
using Cmd = RALBEVAN.Devices.DeviceCommand;
using FilterType = RALLAREX.SoundTools.Features.Advanced.FilterViewModel.FilterType;

// The Main window's per-channel jobs. AudioChannel, the Amplifier and the Advanced window's view
// models need WPF; so the windows' own view models (Gain, GainStereo, Delay) are run where they
// load, and the Amplifier's step is done as its handler named beside it does it, with the channel
// classes beneath, over the stand-in unit and the shipped library.
[Collection("Amplifier")]
public class ChannelJobsTests : IDisposable
{
    public ChannelJobsTests() => InstalledLibrary.Install();
    public void Dispose() => FTDI.Reset();

    static string Lib(string folder) => Library.RootPath() + "\\" + folder;

    static byte[] Address(uint address) => new[] { (byte)(address >> 8), (byte)address };

    static void Write(RennedorProtocolManager m, uint address, string[] data) => // WriteDspRegisterThread
        Send(m, Cmd.WriteDSPRegisterMemory, Address(address).Concat(DataManager.ConvertHextoBytes(data)), out _, WriteReplies);

    static List<byte> Register(RennedorProtocolManager m, uint address, int words) // ReadDspRegisterThread
    {
        Send(m, Cmd.ReadDSPRegisterMemory, Address(address).Concat(BitConverter.GetBytes((ushort)(4 * words))), out var reply,
             DeviceResponse.RegisterMemoryInformation, DeviceResponse.Comment);
        return reply;
    }

    // WriteOneObjectToDSP's map for a channel, written, then read back from the unit.
    static void WriteAndCheck(RennedorProtocolManager m, List<BaseObject> objects, int channel)
    {
        foreach (var o in objects) Write(m, o.ChannelAddress[channel - 1], o.Data);
        foreach (var o in objects) Assert.Equal(DataManager.ConvertHextoBytes(o.Data), Register(m, o.ChannelAddress[channel - 1], o.Data.Length));
    }

    static byte[] Word(double value) => BigEndian((int)Math.Round(value * (1 << 24))); // 8.24

    static byte[] BigEndian(int w) => new[] { (byte)(w >> 24), (byte)(w >> 16), (byte)(w >> 8), (byte)w };

    // 1. The Gain window (Gain.ViewModel.Gain) and the stereo gain (GainStereo.ViewModel.Gain1) set
    // the channel gain's DB, which publishes GainEvent: Amplifier.OnGainChanged writes the channel's
    // Gain object (then the display); GainReadEvent sets the Main window's ChannelGain.
    [Fact]
    public void GainReachesTheDspAsItsWordAndTheMainWindowShowsIt()
    {
        var m = Connect();
        var gain = new ChannelGain(3, 0);
        var sent = new List<(int, double)>();
        var shown = new List<double>();
        var window = new RALLAREX.SoundTools.Features.Gain.ViewModel(gain);
        var stereoGain = new RallarexChannelGain(3, 0);
        using (EventBroker.AsObservable<GainEvent>().Subscribe(e => { sent.Add((e.GainChannel, e.DB)); Write(m, gain.GetBaseObjectList()[0].ChannelAddress[e.GainChannel - 1], gain.GetBaseObjectList()[0].Data); }))
        using (EventBroker.AsObservable<GainReadEvent>().Subscribe(e => shown.Add(e.DB)))
        {
            window.Gain = -6;
            new RALLAREX.SoundTools.Features.GainStereo.ViewModel(stereoGain, new RallarexChannelGain(4, 0)).Gain1 = -6;
        }
        Assert.Equal(new[] { (3, -6.0), (3, -6.0) }, sent.Select(s => (s.Item1, Math.Round(s.Item2, 6))));
        Assert.Equal(-6, shown[0], 6);
        Assert.Equal(Word(Math.Pow(10, -6 / 20.0)), Register(m, gain.GetBaseObjectList()[0].ChannelAddress[2], 1));
        Assert.Equal(gain.GetBaseObjectList()[0].Data, stereoGain.GetBaseObjectList()[0].Data);
    }

    // 2. The Delay window (Delay.ViewModel.Delay) and the Advanced window's delay set ChannelDelay.MS,
    // which publishes DelayEvent: Amplifier.OnDelayChanged writes it live as samples at 96 kHz. The
    // windows' sliders run from 0 to MaxDelay; below 1 us the entry sends no delay.
    [Fact]
    public void DelayReachesTheUnitLiveAsSamplesWithinTheWindowsLimits()
    {
        var m = Connect();
        var delay = new ChannelDelay(5, 0);
        var window = new RALLAREX.SoundTools.Features.Delay.ViewModel(delay);
        var advanced = new RALLAREX.SoundTools.Features.Advanced.DelayViewModel(window);
        uint address = delay.GetBaseObjectList()[0].ChannelAddress[4];
        var shown = new List<double>();
        using (EventBroker.AsObservable<DelayEvent>().Subscribe(e => Write(m, delay.GetBaseObjectList()[0].ChannelAddress[e.DelayChannel - 1], delay.GetBaseObjectList()[0].Data)))
        using (EventBroker.AsObservable<DelayReadEvent>().Subscribe(e => shown.Add(e.MS)))
        {
            window.Delay = 10;
            Assert.Equal(new byte[] { 0, 0, 0x03, 0xC0 }, Register(m, address, 1));
            advanced.Delay = advanced.MaxDelay;
            Assert.Equal(BigEndian((int)(window.MaxDelay * 96)), Register(m, address, 1));
            window.Delay = -1;
            Assert.Equal(new byte[4], Register(m, address, 1));
        }
        Assert.Equal(new[] { 10, window.MaxDelay, 0 }, shown);
    }

    // 3. MuteChannelN's setter switches the channel's ChannelMute and muteChannel writes its address
    // and data; the PinkNoise setter (pinkNoiseToggle) writes the On file's trim, then the switch.
    [Fact]
    public void MuteAndPinkNoiseWriteTheLibrarysOnAndOffData()
    {
        var m = Connect();
        Mute muteOn = null, muteOff = null;
        Mute.Deserialize(ref muteOn, Lib(@"Mute\On.pml"));
        Mute.Deserialize(ref muteOff, Lib(@"Mute\Off.pml"));
        Assert.NotEqual(muteOn.MuteObject.Data, muteOff.MuteObject.Data);
        var mute = new ChannelMute(false);
        foreach (var expected in new[] { muteOn, muteOff })
        {
            mute.IsMuteOn = expected == muteOn;
            Write(m, mute.GetDataAddress(2), mute.Data);
            Assert.Equal(DataManager.ConvertHextoBytes(expected.MuteObject.Data), Register(m, expected.MuteObject.ChannelAddress[1], 1));
        }

        PinkNoise on = null, off = null;
        PinkNoise.Deserialize(ref on, Lib(@"PinkNoise\On.pml"));
        PinkNoise.Deserialize(ref off, Lib(@"PinkNoise\Off.pml"));
        foreach (var state in new[] { on, off })
        {
            Write(m, on.NoiseTrimObject.ChannelAddress[0], on.NoiseTrimObject.Data);
            Write(m, state.PinkNoiseObject.ChannelAddress[0], state.PinkNoiseObject.Data);
            Assert.Equal(DataManager.ConvertHextoBytes(on.NoiseTrimObject.Data), Register(m, on.NoiseTrimObject.ChannelAddress[0], 2));
            Assert.Equal(DataManager.ConvertHextoBytes(state.PinkNoiseObject.Data), Register(m, on.PinkNoiseObject.ChannelAddress[0], 1));
        }
    }

    // 4. A channel's lists hold every library entry (LoadSpeakerPrograms, LoadSources,
    // LoadCompensations); the configuration names the choices by short key (GetConfigString writes
    // them, InitFromConfigXmlAttr finds them), and a chosen entry's objects go out at the channel's
    // addresses (speakerChanged, sourceModelChanged, compensationChanged).
    [Fact]
    public void ChosenSpeakerSourceAndCompensationGoOutAndTheConfigurationNamesThem()
    {
        var m = Connect();
        var speakers = Directory.GetFiles(Lib("Speaker"), "*.pml").Select(SpeakerProgram.CreateNewSpeakerProgram).ToList();
        var sources = Directory.GetFiles(Lib("InputSelection"), "*.pml").Select(SourceModel.CreateSourceModel).ToList();
        var compensations = Directory.GetFiles(Lib("Compensation"), "*.pml").Select(f => new ChannelCompensation(f, 0)).ToList();

        // createAudioChannelsVer1 reads the 8-channel default a new unit is configured from.
        var doc = new XmlDocument();
        doc.LoadXml(RennedorConfiguration.defaultConfigurationXml8Channel);
        var ns = new XmlNamespaceManager(doc.NameTable);
        ns.AddNamespace("rallarex", "urn:rallarex-configuration");
        foreach (XmlNode node in doc.SelectNodes("/rallarex:RALLAREX/rallarex:channel", ns))
        {
            string[] attrs = node.Attributes["channelAttrs"].Value.Split(',');
            Assert.Single(sources, s => s.ShortKey == attrs[3]);
            Assert.Single(speakers, s => s.ShortKey == attrs[4]);
            foreach (int slot in new[] { 6, 17, 28, 39 }) Assert.Single(compensations, c => c.ShortKey == attrs[slot]);
        }

        var speaker = speakers.First(s => s.ShortKey != "124.1.0");
        WriteAndCheck(m, speaker.GetBaseObjectList(4), 4);
        WriteAndCheck(m, sources.Single(s => s.ShortKey == "15.1.1").GetBaseObjectList(), 4);
        var custom = compensations.Single(c => c.Name == "Custom");
        WriteAndCheck(m, custom.GetBaseObjectList(), 4);
        Assert.StartsWith(custom.ShortKey + ",", custom.GetConfigString());
    }

    // 5. A custom filter's type, frequency, Q and gain (FilterViewModel's setters on the group's
    // ChannelCustomEQFilter) design the biquad into the Compensation's EQ words; UpdateCompensation
    // writes the block; RenderResponses plots the designed filter, which the written words match;
    // the configuration string carries the filter and gives it back.
    [Fact]
    public void CustomFilterDesignsTheBiquadTheChannelWritesAndThePlotShows()
    {
        var m = Connect();
        string file = Path.Combine(Lib("Compensation"), "Custom.pml");
        var custom = new ChannelCompensation(file, 1); // group 2: CompensationInstaller1
        var filter = custom.CustomEQ2;
        filter.FilterType = FilterType.PeakEQ;
        filter.Frequency = 1000;
        filter.Q = 2;
        filter.Boost = 6;
        var designed = BiQuadFilter.PeakingEQ(96000, 1000, 2, 6);
        var words = new[] { designed.b2, designed.b1, designed.b0, designed.a2, designed.a1 }.SelectMany(Word);

        var block = custom.GetBaseObjectList()[0];
        Assert.Equal(Library.NameToAddress("MOD_INSTALLER_CONTROLS_INSTALLEREQ6_ALG0_STAGE2_B2_ADDR"), block.ChannelAddress[5]);
        WriteAndCheck(m, custom.GetBaseObjectList(), 6);
        Assert.Equal(words, Register(m, block.ChannelAddress[5] + 5, 5));

        float[] at = { 100, 1000, 10000 };
        float[] plotted = new float[3], written = new float[3];
        designed.Transform(at, plotted);
        BiQuadFilter.FromCoefficients(96000, filter.B0, filter.B1, filter.B2, 1, filter.A1, filter.A2).Transform(at, written);
        Assert.Equal(6, plotted[1], 2);
        for (int i = 0; i < 3; i++) Assert.Equal(plotted[i], written[i], 2);

        filter.ByPass = true;
        Assert.Equal(new[] { 0.0, 0, 1, 0, 0 }, new[] { filter.A1, filter.A2, filter.B0, filter.B1, filter.B2 });
        filter.ByPass = false;
        var reloaded = new ChannelCompensation(file, 1);
        reloaded.InitFromConfigXmlAttr(custom.GetConfigString().Split(','), 1);
        Assert.Equal(block.Data, reloaded.GetBaseObjectList()[0].Data);

        // A fractional boost and Q come back the same on a machine that writes decimal commas.
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            filter.Boost = 1.5f;
            filter.Q = 0.7f;
            reloaded.InitFromConfigXmlAttr(custom.GetConfigString().Split(','), 1);
        }
        finally { CultureInfo.CurrentCulture = culture; }
        Assert.Equal((1.5f, 0.7f, FilterType.PeakEQ), (reloaded.CustomEQ2.Boost, reloaded.CustomEQ2.Q, reloaded.CustomEQ2.FilterType));
    }

    // 6. BridgedChannel3's setter: both channels bridged, each takes the bridged power module
    // (GetSpeakerPowerModule: "hd66" above channel 2 for a non-sub), and UpdateBridgeState(3) sends
    // the flags live and writes both channels' modules.
    [Fact]
    public void BridgingSendsTheFlagsAndBothChannelsTakeTheBridgedModule()
    {
        var m = Connect();
        var bridged = PowerModule.Deserialize(Path.Combine(Lib("PowerModule"), "hd66.pml"));
        var channels = new[] { 3, 4 }.Select(c => PowerModel.CreatePowerModel(PowerModule.Deserialize(Path.Combine(Lib("PowerModule"), "hd6.pml")))).ToArray();
        foreach (var power in channels)
        {
            power.IsBriged = true;
            power.Level = bridged;
            Assert.True(power.IsModified);
        }
        byte flags = 0;
        Amplifier.BitSet(ref flags, 1, channels[0].IsBriged);
        var data = new byte[64];
        data[4] = flags;
        Assert.Equal(Cmd.WriteSuccess, Send(m, Cmd.WriteAmpBridgeConfiguration, data, out _, WriteReplies).Command);
        WriteAndCheck(m, channels[0].GetBaseObjectList(), 3);
        WriteAndCheck(m, channels[1].GetBaseObjectList(), 4);
        Assert.All(channels, power => Assert.Equal("hd66", power.ShortName));
    }

    // 7. The channel view models of Ducking, Quick Ducking and Bass Management follow their own
    // channel's gain: a Gain window change raises their "Gain" and their OnDataChanged.
    [Fact]
    public void DuckingAndBassManagementChannelsFollowTheirChannelsGain()
    {
        var seen = new List<string>();
        var models = new RALBEVAN.Framework.ViewModelBase[]
        {
            new DuckingChannelViewModel(null, 7) { OnDataChanged = () => seen.Add("ducking") },
            new QuickDuckingViewModel(null, 7) { OnDataChanged = () => seen.Add("quick") },
            new BassManagmentChanViewModel(null, 7) { OnDataChanged = () => seen.Add("bass") }
        };
        foreach (var model in models) model.PropertyChanged += (s, e) => seen.Add(e.PropertyName);
        new RALLAREX.SoundTools.Features.Gain.ViewModel(new ChannelGain(8, 0)).Gain = -3;
        Assert.Empty(seen);
        new RALLAREX.SoundTools.Features.Gain.ViewModel(new ChannelGain(7, 0)).Gain = -3;
        Assert.Equal(new[] { "Gain", "ducking", "Gain", "quick", "Gain", "bass" }, seen);
    }
}
