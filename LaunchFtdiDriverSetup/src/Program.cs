/*
 * Launches the setup executable stored beside this program's assembly, swallowing any error so the
 * launcher exits quietly.
 */
using System;

using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace LaunchFtdiDriverSetup
{
   class Program
   {
      static void Main(string[] args)
      {
         try
         {
            // CodeBase is a URI, so LocalPath converts it to a file path before taking its folder.
            string FtdiDriverInstallDirectory = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
            string FtdiDriverSetup = "CDM21224_Setup.exe";             
            Process.Start(Path.Combine(FtdiDriverInstallDirectory, FtdiDriverSetup));
         }
         catch (Exception )
         {
         } 
      }
   }
}
