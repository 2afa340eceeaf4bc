using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using RALBEVAN.Diagnostics;
using Xunit;

public class SysLoggerTests
{
    // Listens where SysLogger sends (127.0.0.1:514) and returns the line that carries marker;
    // lines other code logs meanwhile are passed over.
    static string Receive(Action send, string marker)
    {
        using var listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 514));
        listener.Client.ReceiveTimeout = 10000;
        send();
        var from = new IPEndPoint(IPAddress.Any, 0);
        while (true)
        {
            var line = Encoding.UTF8.GetString(listener.Receive(ref from));
            if (line.Contains(marker)) return line;
        }
    }

    static string Prefix(string method) =>
        @"^[A-Za-z]+ \d\d \d\d:\d\d:\d\d " + Regex.Escape(Environment.MachineName) +
        $@" SoundTools\[{Process.GetCurrentProcess().Id}\]: \[SysLoggerTests\.{method}\] ";

    [Fact]
    public void WriteLineSendsOneSyslogLineNamingTheCaller()
    {
        var line = Receive(() => SysLogger.Instance.WriteLine("written {0} of {1}", 3, "w1"), "w1");
        Assert.Matches(Prefix(nameof(WriteLineSendsOneSyslogLineNamingTheCaller)) + "written 3 of w1$", line);
    }

    [Fact]
    public void ProfileRunsTheCallbackAndSendsItsTime()
    {
        bool ran = false;
        var line = Receive(() => SysLogger.Instance.Profile(() => ran = true, "profiled {0}", "p1"), "p1");
        Assert.True(ran);
        Assert.Matches(Prefix(nameof(ProfileRunsTheCallbackAndSendsItsTime)) + @"profiled p1 \(\d+ ms\) $", line);
    }
}
