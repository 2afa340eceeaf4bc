using System;
using System.Collections.Generic;

namespace RALBEVAN.Devices
{
    /// <summary>
    /// Wire format, the same both ways: an 8-byte header, then the payload.
    ///   bytes 0-3  code (DeviceCommand for requests, DeviceResponse for replies; one code space),
    ///              little-endian
    ///   bytes 4-7  payload length in bytes, little-endian
    /// The payload is Data unchanged: addresses in it are two bytes high byte first, the read count
    /// of ReadDSPRegisterMemory is two bytes low byte first, as the callers build them. FTDI232
    /// sends the first 10 bytes (the header and, where there is one, the address) as one chunk,
    /// the rest in later chunks. A QueryConfig, QueryFirmware or QueryBootMemory request is
    /// answered by three packets: an empty Start packet, the content in a packet with the Start
    /// code, and an empty End packet.
    /// </summary>
    public class RennedorWorkPacket
    {
        public RennedorWorkPacket(DeviceCommand command)
        {
            Command = command;
            Data = new List<byte>();
        }

        public DeviceCommand Command { get; private set; }

        public List<byte> Data { get; set; }

        internal byte[] ToBytes()
        {
            var bytes = new List<byte>(BitConverter.GetBytes((int)Command));
            bytes.AddRange(BitConverter.GetBytes(Data.Count));
            bytes.AddRange(Data);
            return bytes.ToArray();
        }
    }

    /// <summary>
    /// The header of a received packet; Length is the payload length that follows it.
    /// </summary>
    public class RennedorPacketHeader
    {
        internal const int Size = 8;

        internal RennedorPacketHeader(byte[] bytes, int offset)
        {
            Command = (DeviceCommand)BitConverter.ToInt32(bytes, offset);
            Length = BitConverter.ToInt32(bytes, offset + 4);
        }

        public DeviceCommand Command { get; private set; }

        public int Length { get; private set; }
    }
}
