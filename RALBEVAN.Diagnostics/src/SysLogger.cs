/*
 * Formats messages and sends each one as a syslog-style text line over UDP to port 514 on the
 * local machine. WriteLine and Profile find their caller from the stack, Serialize builds the
 * line, and Send transmits it.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using System.Globalization;

namespace RALBEVAN.Diagnostics
{
    public class SysLogger
    {
        /// <summary>
        /// Created once when the class is first used; with the private constructor, this is the
        /// only instance.
        /// </summary>
        private static readonly SysLogger _instance = new SysLogger();

        private SysLogger() { }

        #region public interface
        public static SysLogger Instance
        {
            get { return _instance; }
        }

        public void WriteLine(string messageFormat, params object[] values)
        {
            var message = String.Format(messageFormat, values);

            // Frame 1 is whoever called WriteLine, so the logged class and method are the
            // caller's, not this logger's.
            Send(Serialize(new StackTrace().GetFrame(1).GetMethod(), message));
        }

        public void Profile(Action callback, string message, params object[] values)
        {
            var stopWatch = new Stopwatch();

            stopWatch.Start();
            callback();
            stopWatch.Stop();

            // Appends the timing, e.g. "Saved rows (12 ms) ".
            var msg = string.Format(message, values) + " " + string.Format("({0} ms) ", stopWatch.ElapsedMilliseconds);

            Send(Serialize(new StackTrace().GetFrame(1).GetMethod(), msg));
        }
        #endregion

        #region private methods
        private string Serialize(MethodBase info, string message)
        {
            var classMethodName = info.ReflectedType.Name + "." + info.Name;
            // Keeps the module file name up to its first dot, e.g. "App.exe" gives "App".
            var assemblyName = info.Module.ScopeName.Split('.')[0];

            return String.Format("{0} {1} {2}[{3}]: [{4}] {5}", DateTime.Now.ToString("MMM dd HH:mm:ss", CultureInfo.InvariantCulture), Environment.MachineName, assemblyName, Process.GetCurrentProcess().Id, classMethodName, message);
        }

        /* Send data to syslog server */
        private void Send(string serialized)
        {
            var data = Encoding.UTF8.GetBytes(serialized);
            // If you do not want to use udp, you must change this object only and open tcp port on syslog server.
            UdpClient client = new UdpClient("127.0.0.1", 514);

            // Each message goes out as one datagram, using a new client per call.
            client.Send(data, data.Length);
            client.Close();

        }
        #endregion
    }
}
