/*
 * Creates the USB device port from application settings. It also offers static helpers that turn
 * comma-separated hex text into bytes, floats into 8.24 fixed-point hex text, and bytes into
 * display strings.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using RALLAREX.SoundTools.Model;
using RALBEVAN.Communication;

namespace RALLAREX.SoundTools.Model
{
    public class DataManager
    {
        public DataManager()
        {
            // Missing settings fall back to 256, 100 and 350. A setting that is present but not
            // numeric makes Convert.ToInt32 throw.
            int chunkSize = ConfigurationManager.AppSettings["ChunkSize"] != null ? Convert.ToInt32(ConfigurationManager.AppSettings["ChunkSize"]) : 256;
            int waitTime = ConfigurationManager.AppSettings["WaitTime"] != null ? Convert.ToInt32(ConfigurationManager.AppSettings["WaitTime"]) : 100;
            int flashWaitTime = ConfigurationManager.AppSettings["FlashWaitTime"] != null ? Convert.ToInt32(ConfigurationManager.AppSettings["FlashWaitTime"]) : 350;
            USBDevicePort = new FTDI232(chunkSize, waitTime, flashWaitTime);
        }

        public List<string> DeviceList
        {
            get
            {
                return USBDevicePort.DeviceList;
            }
        }

        public IUSBDevice USBDevicePort { get; private set; }

        public static List<byte> ConvertHextoBytes(string[] data)
        {
            var bytesToSend = new List<byte>();
            foreach (var s in data)
            {
                // Empty entries are dropped, so trailing commas are tolerated. Each token loses
                // its 0x prefix and is parsed as hex, so "0x00, 0x80" yields 0x00 and 0x80. A
                // token that is not hex throws.
                string[] tokens = s.Trim().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                var y = tokens.Select(x => byte.Parse(x.Trim().Replace("0x", ""), NumberStyles.HexNumber));
                bytesToSend.AddRange(y);
            }
            return bytesToSend;
        }

        /// <summary>
        /// Converts float value to 8.24 hex
        /// </summary>
        public static string ConvertFloatToHex(float inFloatValue)
        {
            // Example: 0.5 times 2^24 is 8388608, giving "00800000" and then "0x00, 0x80, 0x00,
            // 0x00". A value of -1.0 gives two's-complement FF000000.
            int wordSizeValue = SIGMASTUDIOTYPE_8_24_CONVERT(inFloatValue);
            string hexbyte = wordSizeValue.ToString("X8").PadLeft(8);
            hexbyte = hexbyte.Substring(hexbyte.Length - 8, 8);
            var bytes = string.Format("0x{0}, 0x{1}, 0x{2}, 0x{3}", hexbyte.Substring(0, 2), hexbyte.Substring(2, 2), hexbyte.Substring(4, 2), hexbyte.Substring(6, 2));
            return bytes;
        }

        private static int SIGMASTUDIOTYPE_8_24_CONVERT(float inFloatValue)
        {
            // Scaling by 2^24 leaves 24 fractional bits, so the 8.24 format spans -128 up to just
            // under 128.
            int valueToCalc = (int)Math.Round(Math.Pow(2, 24), 0);
            int x = (int)Math.Round(inFloatValue * valueToCalc);
            return x;
        }

        public static string GetByteString(byte bValue)
        {
            // Byte 0x0A becomes a line break, and any other byte prints as two hex digits plus a
            // space, for example "3F ".
            if (bValue == 0xA)
                return "\n";
            else
                return String.Format("{0:X2} ", bValue);
        }

        public static string GetCharString(byte bValue)
        {
            // Same line-break rule, otherwise the byte is shown as a single character.
            if (bValue == 0xA)
                return "\n";
            else
                return String.Format("{0}", Convert.ToChar(bValue));
        }
    }
}
