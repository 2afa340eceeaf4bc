/*
 * Holds one channel's delay setting as a single-parameter BaseObject read from a BaseParameterRAM,
 * and saves or loads it as XML. Milliseconds converts between the stored hex data and milliseconds
 * at 48 samples per millisecond, and ReplaceParameterRAM writes the block back. An object made by
 * the parameterless constructor, as XmlSerializer does, has no block until DelayObject is set, so
 * Milliseconds and the list methods need it set first.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;
using System.Globalization;

namespace RALBEVAN.RENNEDOR.Library_Objects.LibraryEntries
{
    [XmlRoot("Delay", Namespace = "RALBEVAN.RENNEDOR_Library_Creator.LibraryEntries.Delay", IsNullable = false)]
    public class Delay
    {
        /// <summary>
        /// Samples per millisecond, used by both conversions, so 480 samples is 10 ms.
        /// </summary>
        private const uint sampleRate = 48;

        BaseObject _delay = null;

        public static bool Serialize(Delay delay, string fileName)
        {

            // Creates the folder only when the path names one; a bare file name writes to the
            // current directory.
            if (!string.IsNullOrEmpty(System.IO.Path.GetDirectoryName(fileName)) && !System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(fileName)))
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(fileName));

            XmlSerializer serializer = new XmlSerializer(typeof(Delay));
            // Overwrites any existing file; failures throw rather than return false.
            System.IO.TextWriter writer = new System.IO.StreamWriter(fileName);
            serializer.Serialize(writer, delay);
            writer.Close();
            return true;
        }

        public static bool Deserialize(ref Delay delay, string fileName)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Delay));
            System.IO.TextReader reader = new System.IO.StreamReader(fileName);
            // Replaces the caller's reference with a new instance read from the file.
            delay = (Delay)serializer.Deserialize(reader);
            reader.Close();
            return true;
        }

        /// <summary>
        /// Four names, passed to BaseObject with the size below; private, so they are not written
        /// to XML.
        /// </summary>
        string[] _delayAddressNames = new string[] { 
                    "MOD_INSTALLERDELAY_DELAYCH1_ALG0_DELAYAMT_ADDR",
                    "MOD_INSTALLERDELAY_DELAYCH2_ALG0_DELAYAMT_ADDR",
                    "MOD_INSTALLERDELAY_DELAYCH3_ALG0_DELAYAMT_ADDR",
                    "MOD_INSTALLERDELAY_DELAYCH4_ALG0_DELAYAMT_ADDR",
                };

        uint _delaySize = 1;

        public float Version = 1.0f;
        public string Name = "";

        public Delay(int channelNumber, BaseParameterRAM paramRam)
        {
            _delay = new BaseObject(_delaySize, _delayAddressNames);
            _delay.ReadData(channelNumber, paramRam);
        }
        public Delay()
        {
        }

        public BaseObject DelayObject
        {
            get { return _delay; }
            set { _delay = value; }
        }

        public string ShortName
        {
            get
            {
                string name = "fix this";
                return name;
            }
        }

        public double Milliseconds
        {
            // For example, data "0x00, 0x00, 0x01, 0xE0, " parses to 480 samples, which gives 10
            // ms.
            get { return SamplesToMilliseconds(this.HexDataToSamples(_delay.ParameterList[0].Data)); }
            // Reverse path: 10 ms gives 480 samples, which is written back as that same four-byte
            // line.
            set { _delay.ParameterList[0].Data = this.SamplesToHexDataLine(this.MillisecondsToSamples(value)); }
        }

        private uint MillisecondsToSamples(double ms)
        {
            if (ms < .001)
                return 1; // 0 is acutally "bypass" so return 1 as the minimum
            // Convert.ToUInt32 rounds to the nearest sample, halves to even, and throws
            // OverflowException above uint.MaxValue.
            return Convert.ToUInt32(ms * (double)Delay.sampleRate);
        }
        private double SamplesToMilliseconds(uint samples)
        {
            if (samples == 1)
                return 0; // 0 is acutally "bypass" so return 0 for 1
            return (samples / (double)Delay.sampleRate);
        }
        private uint HexDataToSamples(string hexData)
        {
            // Strips prefixes, commas and spaces so the four bytes parse as one hex number.
            string hex = hexData.Trim().Replace("0x", "").Replace(",", "").Replace(" ", "");
            return uint.Parse(hex, System.Globalization.NumberStyles.HexNumber);
        }
        private string SamplesToHexDataLine(uint writeValue)
        {
            // Pads to eight hex digits, then emits four bytes most significant first, each as "0x"
            // plus two digits and ", ", the form HexDataToSamples reads.
            string temp = writeValue.ToString("X").PadLeft(8, '0');
            string hex = "";
            for (int i = 0; i < 8; i += 2) { hex += "0x" + temp.Substring(i, 2) + ", "; }
            return hex;
        }

        public List<BaseObject> GetBaseObjectList()
        {
            List<BaseObject> l = new List<BaseObject>();
            // Returns a new one-element list on each call.
            l.Add(this._delay);
            return l;
        }

        /// <summary>
        /// Returns the information for only one channel
        /// </summary>
        /// <param name="channelNumber"></param>
        /// <returns></returns>
        public List<BaseParameter> GetParameterList(int channelNumber)
        {
            return _delay.GetParameterList(channelNumber);
        }
        public bool ReplaceParameterRAM(int channelNumber, ref BaseParameterRAM paramRam)
        {
            // Writes this block into paramRam for the channel and passes back BaseObject's result.
            return _delay.WriteData(channelNumber, ref paramRam);
        }

    }
}
