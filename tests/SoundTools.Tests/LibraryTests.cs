/*
 * Checks the library layer against the library InstalledLibrary puts in place. It covers the
 * address lookup from the header, the parameter RAM image, encryption, version files and how
 * versions compare, and the update path through the local download and FTP servers. It also covers
 * loading of power modules, pink noise, mutes, gain, delay, speakers, compensations, input
 * selections and the older mute format. Entry tests share AssertDspData. Servers runs the
 * repository's server scripts. Tests that change the installed files call Reinstall in finally, so
 * the next test sees the shipped library again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using RALBEVAN.RENNEDOR.Library_Objects;
using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;
using RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX;
using Xunit;
using LibraryVersionInformation = RALBEVAN.RENNEDOR.Library_Objects.LibraryEntries.LibraryVersionInformation;
using Older = RALBEVAN.RENNEDOR.Library_Objects.LibraryEntries;

// These tests replace parts of the installed library and stop the download stand-in, so they run
// alone, after the parallel tests.
[CollectionDefinition("Library", DisableParallelization = true)]
public class LibraryCollection { }

[Collection("Library")]
public class LibraryTests
{
    /// <summary>
    /// Install copies files only on the first call in the process, so a test that alters the
    /// library must call Reinstall itself.
    /// </summary>
    public LibraryTests() => InstalledLibrary.Install();

    /// <summary>
    /// Joins with a backslash: on Linux this is one file name beside the root, which
    /// InstalledLibrary writes. Listed joins with the platform separator instead and reaches the
    /// copy inside the folder.
    /// </summary>
    static string Lib(string relative) => Library.RootPath() + "\\" + relative;
    static string Listed(string folder, string file) => Path.Combine(Lib(folder), file);
    static string LocalVersionFile => Lib(Library.LibrarayVersionFile);
    /// <summary>
    /// Each call reads a fresh image from the installed .Params file, so one test's replacements
    /// never carry into another.
    /// </summary>
    static BaseParameterRAM Ram()
    {
        using var reader = new StreamReader(Lib("RallarexBaseParameterRAM.Params"));
        return new BaseParameterRAM(reader, true);
    }

    static void Servers(string script, string name = "")
    {
        // Runs the named script with bash, plus an optional service name, and waits for it to end.
        // A nonzero exit fails the test.
        var run = Process.Start("bash", Path.Combine(InstalledLibrary.RepoRoot(), "stubs", "servers", script) + " " + name);
        run.WaitForExit();
        Assert.Equal(0, run.ExitCode);
    }

    /// <summary>
    /// Matches the entries' ReplaceParameterRAM methods: they take a channel and the image by ref
    /// and return true when the replacement is made.
    /// </summary>
    delegate bool Replace(int channel, ref BaseParameterRAM ram);

    // An entry's data for a channel starts at that channel's header address, and ReplaceParameterRAM
    // writes the same data at the image index BaseObject maps each address to.
    static void AssertDspData(List<BaseParameter> parameters, string firstAddressName, Replace replace, int channel)
    {
        Assert.Equal(Library.NameToAddress(firstAddressName), parameters[0].Address);
        var ram = Ram();
        Assert.True(replace(channel, ref ram));
        // Addresses below 10000 sit at index address − 16, the rest at address − 7574. For
        // example, the volume address 16 maps to index 0, and pink noise's 10000 maps to 2426.
        foreach (var p in parameters)
            Assert.Equal(p.Data, ram.ParameterList[(int)(p.Address < 10000 ? p.Address - 16 : p.Address - 7574)].Data);
    }

    [Fact]
    public void AddressLookupReadsTheInstalledHeader()
    {
        // These values come from the installed header. The pink-noise block also resolves through
        // SigmaStudioAddressLookup directly, and it lies on memory page 2, not page 1.
        Assert.Equal(16u, Library.NameToAddress("MOD_INSTALLER_CONTROLS_INSTALLERVOLUME1_GAINALGNS145X9GAIN_ADDR"));
        Assert.Equal(1u, Library.NameToMemoryPage("MOD_INSTALLER_CONTROLS_INSTALLERVOLUME1_GAINALGNS145X9GAIN_ADDR"));
        Assert.Equal(10001u, SigmaStudioAddressLookup.NameToAddress("MOD_SIGNAL_SOURCES_PINKFLLTER_ALG0_PINKFALGS3001INPUTGAIN_ADDR"));
        Assert.Equal(2u, Library.NameToMemoryPage("MOD_SIGNAL_SOURCES_PINKFLLTER_ALG0_PINKFALGS3001INPUTGAIN_ADDR"));
    }

    [Fact]
    public void UnknownAddressNameThrows()
    {
        // An unlisted name raises KeyNotFoundException instead of returning a default address.
        Assert.Throws<KeyNotFoundException>(() => Library.NameToAddress("MOD_NO_SUCH_BLOCK_ADDR"));
    }

    [Fact]
    public void BaseParameterRamReadsParamsFiles()
    {
        var ram = Ram();
        // The installed image holds 2429 words, and each word's address equals its index: the last
        // one, 2428, sits at index 2428.
        Assert.Equal(2429, ram.ParameterList.Count);
        Assert.Equal("0x01, 0x00, 0x00, 0x00,", ram.ParameterList[0].Data);
        Assert.Equal(2428u, ram.ParameterList[2428].Address);

        // A SigmaStudio Param_Data listing goes through the other constructor. Only the lines
        // inside the array's braces become parameters, one for each four-byte line.
        string listing = "/* SigmaStudio */\nADI_REG_TYPE Param_Data[PARAM_SIZE] = {\n0x00, 0x80, 0x00, 0x00,\n0x00, 0x00, 0x00, 0x01,\n};\n";
        var fromListing = new BaseParameterRAM(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(listing))));
        Assert.Equal(new[] { "0x00, 0x80, 0x00, 0x00,", "0x00, 0x00, 0x00, 0x01," }, fromListing.ParameterList.Select(p => p.Data));
    }

    [Fact]
    public void EncryptThenDecryptGivesThePlainTextBack()
    {
        // The test checks only that Encrypt changes the text and that Decrypt restores it; the
        // cipher's form is not checked.
        string cipher = Library.Encrypt("plain text");
        Assert.NotEqual("plain text", cipher);
        Assert.Equal("plain text", Library.Decrypt(cipher));
    }

    [Fact]
    public void LibraryVersionInformationRoundTripsAndComparesNumerically()
    {
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + "/LibraryVersion.pml");
        LibraryVersionInformation.Serialize(new LibraryVersionInformation { ZipFileName = "L.zml", Version = "1.10" }, file);
        LibraryVersionInformation read = null;
        LibraryVersionInformation.Deserialize(ref read, file);
        Assert.Equal(("L.zml", "1.10"), (read.ZipFileName, read.Version));

        // Versions compare by number, part by part. 1.10 is above 1.9 although it sorts lower as
        // text, and 1.10.1 is above 1.10 because the extra part counts as newer.
        Assert.Equal(1, read.CompareTo(new LibraryVersionInformation { Version = "1.9" }));
        Assert.Equal(0, read.CompareTo(new LibraryVersionInformation { Version = "1.10" }));
        Assert.Equal(-1, read.CompareTo(new LibraryVersionInformation { Version = "1.10.1" }));
    }

    [Fact]
    public void InitReportsIsOldOnlyWhenLocalLibraryIsMissingOrOlder()
    {
        // The download server must be up for Init to read the web version. Each step builds a new
        // Library, so the local file is read again.
        Servers("start");
        try
        {
            // With no local version file, Init still succeeds and marks the library as old.
            File.Delete(LocalVersionFile);
            var library = new Library();
            Assert.True(library.Init());
            Assert.True(library.IsOld);

            // A local 0.9 is older than the server's version, which the last step shows to be 1.0.
            LibraryVersionInformation.Serialize(new LibraryVersionInformation { Version = "0.9" }, LocalVersionFile);
            library = new Library();
            Assert.True(library.Init());
            Assert.True(library.IsOld);

            // Putting the shipped version file back makes the local and web versions equal, so
            // IsOld becomes false.
            InstalledLibrary.Reinstall();
            library = new Library();
            Assert.True(library.Init());
            Assert.False(library.IsOld);
            Assert.Equal("1.0", library.WebLibraryInfo.Version);
        }
        finally { InstalledLibrary.Reinstall(); }
    }

    [Fact]
    public void UpdateLibraryDownloadsAndUnzipsTheLibraryUnderRootPath()
    {
        Servers("start");
        try
        {
            // Marking the local copy old and deleting one module's file shows that UpdateLibrary
            // both rewrote the version file and unpacked the archive's files back into place.
            LibraryVersionInformation.Serialize(new LibraryVersionInformation { Version = "0.9" }, LocalVersionFile);
            File.Delete(Listed("PowerModule", "st3.pml"));
            var library = new Library();
            Assert.True(library.Init());

            Assert.True(library.UpdateLibrary());

            Assert.Equal("1.0", Library.GetLocalVersion().Version);
            Assert.True(File.Exists(Listed("PowerModule", "st3.pml")));
        }
        finally { InstalledLibrary.Reinstall(); }
    }

    [Fact]
    public void InitReturnsFalseWhenTheServerIsDown()
    {
        // Only the download service is stopped. The finally block starts the servers again so that
        // later tests find them running.
        Servers("stop", "download");
        try
        {
            var library = new Library();
            // A failed Init leaves IsOld false, so an unreachable server is never reported as an
            // old library.
            Assert.False(library.Init());
            Assert.False(library.IsOld);
        }
        finally { Servers("start"); }
    }

    [Fact]
    public void GetLocalVersionReadsTheInstalledVersion()
    {
        try
        {
            // The shipped version file names version 1.0 and Libraries.zml and has no encrypted
            // password.
            var installed = Library.GetLocalVersion();
            Assert.Equal(("1.0", "Libraries.zml"), (installed.Version, installed.ZipFileName));
            Assert.Null(installed.EncryptedProPassword);

            // With the file gone, GetLocalVersion returns null instead of throwing.
            File.Delete(LocalVersionFile);
            Assert.Null(Library.GetLocalVersion());
        }
        finally { InstalledLibrary.Reinstall(); }
    }

    [Fact]
    public void FtpUploadFileStoresTheFileOnTheServer()
    {
        Servers("start");
        // Comparing raw bytes that are not text catches any conversion made during the transfer.
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zml");
        byte[] zipped = { 0x50, 0x4B, 0x03, 0x04, 0x14, 0x00, 0x00, 0x08, 0xC8, 0xFF, 0x00, 0x80 }; // not text
        File.WriteAllBytes(file, zipped);

        // ClosingData is the FTP reply for a completed transfer. The using block disposes the
        // response.
        using (var response = Library.FtpUploadFile(file))
            Assert.Equal(FtpStatusCode.ClosingData, response.StatusCode);

        // The server's upload folder is read straight from the local disk to compare the stored
        // bytes.
        string stored = Path.Combine("/tmp/soundtools-ftp/public_html/pmamanager", Path.GetFileName(file));
        Assert.Equal(zipped, File.ReadAllBytes(stored));
        File.Delete(stored);
    }

    [Fact]
    public void PowerModulesLoadAndYieldTheirDspData()
    {
        var modules = new DirectoryInfo(Lib("PowerModule")).GetFiles("*.pml").Select(f => PowerModule.Deserialize(f.FullName)).ToList();
        // The six short names must all be among the loaded modules; extra modules are allowed.
        Assert.Subset(modules.Select(m => m.ShortName).ToHashSet(), new HashSet<string> { "st3", "st6", "hd3", "hd6", "hd36", "hd66" });

        var st6 = modules.Single(m => m.ShortName == "st6");
        st6.ThresholdGainDB = -3;
        Assert.Equal(-3, st6.ThresholdGainDB, 3);
        // Channel 5's list has 64 parameters, and AssertDspData checks that the first one sits at
        // that channel's compressor threshold address.
        var parameters = st6.GetParameterList(5);
        Assert.Equal(64, parameters.Count);
        AssertDspData(parameters, "MOD_POWER_MODULE_CONTROLS_COMPRESSOR5THRESHOLD_GAINALGNS145X22GAIN_ADDR", st6.ReplaceParameterRAM, 5);
    }

    [Fact]
    public void PinkNoiseOnAndOffLoadAndYieldTheirDspData()
    {
        PinkNoise on = null, off = null;
        PinkNoise.Deserialize(ref on, Lib(@"PinkNoise\On.pml"));
        PinkNoise.Deserialize(ref off, Lib(@"PinkNoise\Off.pml"));
        // On and Off differ in their first data string. The switch is at address 10000, which
        // AssertDspData maps to image index 2426.
        Assert.NotEqual(on.PinkNoiseObject.Data[0], off.PinkNoiseObject.Data[0]);
        Assert.Equal(10000u, on.PinkNoiseObject.ChannelAddress[0]);

        var parameters = on.GetParameterList(1);
        Assert.Equal(3, parameters.Count);
        AssertDspData(parameters, "MOD_SIGNAL_SOURCES_WHITENOISE_ENABLENOISE_ADDR", on.ReplaceParameterRAM, 1);
    }

    [Fact]
    public void MutesLoadAndYieldTheirDspData()
    {
        var mutes = new Dictionary<string, Mute>();
        // The four mute files are loaded by name. The uC variants must carry the same data as On
        // and Off.
        foreach (string name in new[] { "On", "Off", "uCOn", "uCOff" })
        {
            Mute mute = null;
            Mute.Deserialize(ref mute, Lib(@"Mute\" + name + ".pml"));
            mutes[name] = mute;
        }
        Assert.NotEqual(mutes["On"].MuteObject.Data[0], mutes["Off"].MuteObject.Data[0]);
        Assert.Equal(mutes["On"].MuteObject.Data, mutes["uCOn"].MuteObject.Data);
        Assert.Equal(mutes["Off"].MuteObject.Data, mutes["uCOff"].MuteObject.Data);

        AssertDspData(mutes["On"].GetParameterList(3), "MOD_SPEAKER_CONTROLS_SPEAKERMUTE_ALG0_MUTE2_ADDR", mutes["On"].ReplaceParameterRAM, 3);
    }

    [Fact]
    public void GainLoadsFlatAndYieldsItsDspData()
    {
        Gain gain = null;
        Gain.Deserialize(ref gain, Lib(@"Gain\Flat.pml"));
        // Flat loads at 0 dB. After setting −6 dB the value reads back within 0.001, and channel
        // 8's list starts at that channel's volume address.
        Assert.Equal(0, gain.DB, 6);

        gain.DB = -6;
        Assert.Equal(-6, gain.DB, 3);
        AssertDspData(gain.GetParameterList(8), "MOD_INSTALLER_CONTROLS_INSTALLERVOLUME8_GAINALGNS145X16GAIN_ADDR", gain.ReplaceParameterRAM, 8);
    }

    [Fact]
    public void DelayLoadsNoDelayAndYieldsItsDspData()
    {
        Delay delay = null;
        Delay.Deserialize(ref delay, Lib(@"Delay\NoDelay.pml"));
        Assert.Equal(0, delay.Milliseconds);

        // 10 ms becomes 10 × 96 = 960 samples, which is 0x3C0. HexString keeps the trailing comma
        // and space of the stored format.
        delay.Milliseconds = 10;
        Assert.Equal("0x00, 0x00, 0x03, 0xC0, ", delay.HexString);
        AssertDspData(delay.GetParameterList(2), "MOD_INSTALLER_CONTROLS_INSTALLERDELAY2_DELAYAMT_ADDR", delay.ReplaceParameterRAM, 2);
    }

    [Fact]
    public void SpeakersLoadAndYieldTheirDspData()
    {
        var speakers = new DirectoryInfo(Lib("Speaker")).GetFiles("*.pml").Select(f => Speaker.Deserialize(f.FullName)).ToList();
        Assert.Subset(speakers.Select(s => s.ShortKey).ToHashSet(), new HashSet<string> { "124.1.0", "3.1.1" });

        var speaker = speakers.Single(s => s.ShortKey == "3.1.1");
        // Setting index 2 to 0.5 shows up as parameter 2's data 0x00800000, which is 0.5 × 2^24 in
        // the 8.24 form.
        speaker.SpeakerEq.SetValueRallarex(2, 0.5);
        var parameters = speaker.GetParameterList(4);
        Assert.Equal(138, parameters.Count);
        Assert.Equal("0x00, 0x80, 0x00, 0x00, ", parameters[2].Data);
        AssertDspData(parameters, "MOD_SPEAKER_CONTROLS_SPEAKEREQ4_1_ALG0_STAGE0_B2_ADDR", speaker.ReplaceParameterRAM, 4);
    }

    [Fact]
    public void CompensationsLoadIntoEachBlockAndYieldTheirDspData()
    {
        var files = new DirectoryInfo(Lib("Compensation")).GetFiles("*.pml");
        var byName = files.Select(f => Compensation.Deserialize(f.FullName, 0)).ToDictionary(c => c.Name);
        Assert.Equal("53.1.1", byName["None"].ShortKey);
        Assert.Equal("None", byName["None"].Description);
        Assert.Contains("custom", byName["Custom"].Key.ToLower());

        // A Compensation loaded into block n starts at EQ stage 2n of channel 6, so block 3 begins
        // at STAGE6.
        for (int block = 0; block < 4; block++)
        {
            var compensation = Compensation.Deserialize(Listed("Compensation", "Custom.pml"), block);
            compensation.EQ1.FeedforwardGain0 = 0.5;
            Assert.Equal(0.5, compensation.EQ1.FeedforwardGain0);
            AssertDspData(compensation.GetParameterList(6), "MOD_INSTALLER_CONTROLS_INSTALLEREQ6_ALG0_STAGE" + 2 * block + "_B2_ADDR", compensation.ReplaceParameterRAM, 6);
        }
    }

    [Fact]
    public void InputSelectionsLoadAndYieldTheirDspData()
    {
        var sources = new DirectoryInfo(Lib("InputSelection")).GetFiles("*.pml").Select(f => InputSelection.Deserialize(f.FullName)).ToList();
        // All fifteen short keys must be among the loaded entries. For channel 1, 14.1.1's first
        // word is 2, the value written to the router's index address.
        var keys = "2.1.0 3.1.0 4.1.0 6.1.0 7.1.0 8.1.0 9.1.0 10.1.1 11.1.1 14.1.1 15.1.1 16.1.1 17.1.1 18.1.1 19.1.1".Split(' ');
        Assert.Subset(sources.Select(s => s.ShortKey).ToHashSet(), keys.ToHashSet());

        var input3 = sources.Single(s => s.ShortKey == "14.1.1");
        Assert.Equal("0x00, 0x00, 0x00, 0x02, ", input3.GetParameterList(1)[0].Data);
        AssertDspData(input3.GetParameterList(1), "MOD__ROUTING_ROUTERCH1_MONOMUXSIGMA300NS1INDEX_ADDR", input3.ReplaceParameterRAM, 1);
    }

    [Fact]
    public void OlderFamilyEntryLoadsFromItsFile()
    {
        // Writes an older-format mute file with one address name for each of MUTE0 to MUTE7.
        // GetParameterList(2) then picks the second name, MUTE1, so channel numbers here start at
        // 1.
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pml");
        File.WriteAllText(file, "<Mute xmlns=\"RALBEVAN.RENNEDOR_Library_Creator.LibraryEntries.Mute\"><Name>On</Name><MuteObject><Size>1</Size><ChannelAddressName>"
            + string.Concat(Enumerable.Range(0, 8).Select(i => "<string>MOD_SPEAKER_CONTROLS_SPEAKERMUTE_ALG0_MUTE" + i + "_ADDR</string>"))
            + "</ChannelAddressName><ParameterList><BaseParameter><Data>0x00, 0x00, 0x00, 0x00, </Data></BaseParameter></ParameterList></MuteObject></Mute>");
        Older.Mute mute = null;
        Older.Mute.Deserialize(ref mute, file);

        Assert.Equal("On", mute.Name);
        var p = Assert.Single(mute.GetParameterList(2));
        Assert.Equal((Library.NameToAddress("MOD_SPEAKER_CONTROLS_SPEAKERMUTE_ALG0_MUTE1_ADDR"), "0x00, 0x00, 0x00, 0x00, "), (p.Address, p.Data));
    }
}
