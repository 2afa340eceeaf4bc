using System;
using System.Diagnostics;

namespace LaunchFTDIdrivers
{
    class Program
    {
        static void Main(string[] args)
        {
            // With UseShellExecute, Process.Start uses the shell, so a URL opens in the default
            // browser.
            Process.Start(new ProcessStartInfo("http://www.microsoft.com") { UseShellExecute = true });
        }

        static string FtdiDriverInstallPath()
        {
            // The path is rooted in the all-users application data folder, not the current user's.
            string path = string.Format("{0}\\RALBEVAN\\RENNEDOR Manager\\Libraries\\CDM v2.10.00 WHQL Certified.exe", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
            return path;
        }
    }
}
