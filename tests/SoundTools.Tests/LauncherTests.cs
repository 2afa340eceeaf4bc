/*
 * Runs the two built launcher programs as separate dotnet processes and checks the exit code,
 * stderr and a log file. Output finds a launcher's build folder from the tests' own configuration.
 * CopyOfSetupLauncher copies the setup launcher into a fresh temporary folder, with or without the
 * installer file beside it. Run starts the dll with the stubs/launchers scripts first on PATH and
 * STUB_LOG naming the log those scripts write to.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

public class LauncherTests
{
    static readonly string Root = InstalledLibrary.RepoRoot();
    // The launchers are built with the tests' configuration (bin/<Configuration>/<TFM>/).
    static readonly string Config = Directory.GetParent(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory)).Name;
    static readonly string Stubs = Path.Combine(Root, "stubs", "launchers");

    /// <summary>
    /// The framework folder is fixed at net10.0, so a launcher built for another framework is not
    /// found here.
    /// </summary>
    static string Output(string part) => Path.Combine(Root, part, "bin", Config, "net10.0");

    // Runs `dotnet dll`, with the stand-ins first on PATH, and returns its exit code and stderr.
    // Whatever it starts inherits that stderr, so reading it to the end also waits for them.
    static (int, string) Run(string dll, string log)
    {
        var start = new ProcessStartInfo("dotnet", $"\"{dll}\"") { RedirectStandardError = true };
        start.Environment["STUB_LOG"] = log;
        // The folders are joined with ':', the PATH separator on Unix hosts.
        start.Environment["PATH"] = Stubs + ":" + start.Environment["PATH"];
        using var p = Process.Start(start);
        var err = p.StandardError.ReadToEndAsync();
        // The process and the stderr read each get 60 s; if either times out, the assertion fails
        // before ExitCode is read.
        Assert.True(p.WaitForExit(60000) && err.Wait(60000));
        return (p.ExitCode, err.Result);
    }

    static string CopyOfSetupLauncher(bool withInstaller)
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        // Every file in the build output is copied, not only the dll, so the launcher's runtime
        // files travel with it.
        foreach (var f in Directory.GetFiles(Output("LaunchFtdiDriverSetup")))
            File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
        if (withInstaller)
            File.Copy(Path.Combine(Stubs, "CDM21224_Setup.exe"), Path.Combine(dir, "CDM21224_Setup.exe"));
        return dir;
    }

    [Fact]
    public void LaunchFtdiDriverSetupStartsTheInstallerBesideIt()
    {
        var dir = CopyOfSetupLauncher(true);
        var log = Path.Combine(dir, "log");
        Assert.Equal((0, ""), Run(Path.Combine(dir, "LaunchFtdiDriverSetup.dll"), log));
        // This line is written by the installer script copied beside the launcher, so the launcher
        // found and started that file from its own folder.
        Assert.Equal("CDM21224_Setup.exe ran", File.ReadAllText(log).Trim());
        Directory.Delete(dir, true);
    }

    [Fact]
    public void LaunchFtdiDriverSetupWithoutInstallerExitsQuietly()
    {
        var dir = CopyOfSetupLauncher(false);
        // With no installer beside it, the launcher still exits with 0 and writes nothing to
        // stderr.
        Assert.Equal((0, ""), Run(Path.Combine(dir, "LaunchFtdiDriverSetup.dll"), Path.Combine(dir, "log")));
        Directory.Delete(dir, true);
    }

    [Fact]
    public void LaunchFTDIdriversHandsItsWebPageToTheOpener()
    {
        var log = Path.GetTempFileName();
        // Only the exit code is checked here. The opener script on PATH records in the log the
        // address the launcher hands it.
        Assert.Equal(0, Run(Path.Combine(Output("LaunchFTDIdrivers"), "LaunchFTDIdrivers.dll"), log).Item1);
        Assert.Equal("http://www.microsoft.com", File.ReadAllText(log).Trim());
        File.Delete(log);
    }
}
