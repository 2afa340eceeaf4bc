using System.Collections.Generic;
using System.Linq;
using RALBEVAN.Communication;
using RALBEVAN.Events;

namespace RALBEVAN.Devices
{
    /// <summary>
    /// Sends work packets through Device and waits for their replies. Callers on many threads share
    /// one manager, so each write and its read run under one lock.
    /// </summary>
    public class RennedorProtocolManager
    {
        // PollDeviceForData sleeps 100 ms when nothing is waiting, so 50 empty polls end the wait
        // after about five seconds of silence.
        private const int MaxIdleReads = 50;

        // Writes the unit keeps over a power cycle; the adapter waits longer after their chunks.
        private static readonly DeviceCommand[] FlashWrites =
        {
            DeviceCommand.WriteParameterRam, DeviceCommand.WriteDeviceConfiguration,
            DeviceCommand.WriteLCDDisplaySplashImage, DeviceCommand.WriteLEDDisplayImage,
            DeviceCommand.WriteDSPSelfBootMemory, DeviceCommand.WriteAmpBridgeConfigurationFlash,
            DeviceCommand.LogoImage, DeviceCommand.ConfigurationFixFlash, DeviceCommand.SetParameterRamConfiguration
        };

        private readonly object _lock = new object();

        public RennedorProtocolManager()
        {
        }

        public IUSBDevice Device { get; set; }

        public event StatusMessageEventHandler StatusMessage = delegate { };

        /// <summary>
        /// Polls until nothing is waiting; each packet read raises the device's DataAvailable.
        /// </summary>
        public void FlushResponses()
        {
            lock (_lock)
            {
                var received = true;
                System.EventHandler<USBDataAvailableEventArg> onData = (s, e) => received = true;
                Device.DataAvailable += onData;
                while (received)
                {
                    received = false;
                    Device.PollDeviceForData();
                }
                Device.DataAvailable -= onData;
            }
        }

        /// <summary>
        /// Writes the packet, then polls until a reply whose code is in expectedResponses arrives;
        /// other packets are skipped. Each read raises the device's DataAvailable, so the other
        /// listeners get every packet too. header and data are set to that reply's header and
        /// payload, and stay as they were when none arrives. Returns whether the packet was written.
        /// </summary>
        public bool WriteDeviceAndReadResponse(RennedorWorkPacket packet, List<DeviceResponse> expectedResponses,
                                               ref RennedorPacketHeader header, ref List<byte> data)
        {
            lock (_lock)
            {
                if (!Device.WriteToPort(packet.ToBytes(), FlashWrites.Contains(packet.Command), n => { }))
                {
                    return false;
                }
                var received = new List<byte>();
                byte[] read = null;
                System.EventHandler<USBDataAvailableEventArg> onData = (s, e) => read = e.ReadData;
                Device.DataAvailable += onData;
                for (var idle = 0; idle < MaxIdleReads;)
                {
                    read = null;
                    Device.PollDeviceForData();
                    if (read == null)
                    {
                        idle++;
                        continue;
                    }
                    idle = 0;
                    received.AddRange(read);
                    while (received.Count >= RennedorPacketHeader.Size)
                    {
                        var replyHeader = new RennedorPacketHeader(received.ToArray(), 0);
                        var packetSize = RennedorPacketHeader.Size + replyHeader.Length;
                        if (received.Count < packetSize)
                        {
                            break;
                        }
                        var payload = received.GetRange(RennedorPacketHeader.Size, replyHeader.Length);
                        received.RemoveRange(0, packetSize);
                        if (expectedResponses.Contains((DeviceResponse)replyHeader.Command))
                        {
                            Device.DataAvailable -= onData;
                            header = replyHeader;
                            data = payload;
                            return true;
                        }
                    }
                }
                Device.DataAvailable -= onData;
                StatusMessage(this, new StatusMessageEventArg("No response to " + packet.Command + "."));
                return true;
            }
        }
    }
}
