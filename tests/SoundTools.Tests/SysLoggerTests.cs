/*
 * Checks the syslog lines SysLogger sends over UDP to loopback port 514. Each test binds the
 * listener first, logs a line carrying a unique marker, then matches the received datagram against
 * a pattern built from the timestamp shape, machine name, process id and calling test name.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using RALBEVAN.Diagnostics;
using Xunit;

public class SysLoggerTests
{
    // Listens where SysLogger sends, before the test logs.
    static UdpClient Listen() =>
        new UdpClient(new IPEndPoint(IPAddress.Loopback, 514)) { Client = { ReceiveTimeout = 10000 } };

    // The line that carries marker; lines other code logs meanwhile are passed over.
    static string Receive(UdpClient listener, string marker)
    {
        var from = new IPEndPoint(IPAddress.Any, 0);
        // With the 10-second receive timeout, a line that never arrives ends this loop with an
        // exception from Receive rather than hanging the test.
        while (true)
        {
            var line = Encoding.UTF8.GetString(listener.Receive(ref from));
            if (line.Contains(marker)) return line;
        }
    }

    /// <summary>
    /// The machine name is escaped so any regex characters in it match literally; the method name
    /// is inserted as is.
    /// </summary>
    static string Prefix(string method) =>
        @"^\S+ \d\d \d\d:\d\d:\d\d " + Regex.Escape(Environment.MachineName) +
        $@" SoundTools\[{Process.GetCurrentProcess().Id}\]: \[SysLoggerTests\.{method}\] ";

    [Fact]
    public void WriteLineSendsOneSyslogLineNamingTheCaller()
    {
        using var listener = Listen();
        SysLogger.Instance.WriteLine("written {0} of {1}", 3, "WL-mark");
        Assert.Matches(Prefix(nameof(WriteLineSendsOneSyslogLineNamingTheCaller)) + "written 3 of WL-mark$", Receive(listener, "WL-mark"));

        // The timestamp's month stays English, as syslog reads it, on a machine in another language.
        var culture = CultureInfo.CurrentCulture;
        // Restored in the finally so a failing log call can't leave later tests running under
        // French culture.
        CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
        try { SysLogger.Instance.WriteLine("FR-mark"); }
        finally { CultureInfo.CurrentCulture = culture; }
        Assert.Matches("^(Jan|Feb|Mar|Apr|May|Jun|Jul|Aug|Sep|Oct|Nov|Dec) ", Receive(listener, "FR-mark"));
    }

    [Fact]
    public void ProfileRunsTheCallbackAndSendsItsTime()
    {
        using var listener = Listen();
        bool ran = false;
        SysLogger.Instance.Profile(() => ran = true, "profiled {0}", "PF-mark");
        Assert.True(ran);
        // The message is followed by the elapsed whole milliseconds in parentheses and a trailing
        // space.
        Assert.Matches(Prefix(nameof(ProfileRunsTheCallbackAndSendsItsTime)) + @"profiled PF-mark \(\d+ ms\) $", Receive(listener, "PF-mark"));
    }
}
