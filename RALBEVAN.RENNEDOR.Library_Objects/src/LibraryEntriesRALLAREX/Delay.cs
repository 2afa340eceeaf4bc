/*
 * Holds one delay parameter for one of eight channels and converts between its raw hex-byte text
 * and milliseconds. The channel constructor builds a BaseObject from the eight delay address names
 * and reads that channel's data from a BaseParameterRAM. Milliseconds then reads and rewrites the
 * first parameter's Data string, and ReplaceParameterRAM writes the object back through
 * WriteDataRallarex. The class can also save and load itself as XML the same way as the other
 * library entries.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using System.Globalization;
using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;

namespace RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX
{
    [XmlRootAttribute("Delay", Namespace = "RALBEVAN.RENNEDOR_Library_Creator.LibraryEntriesRALLAREX.Delay",
    IsNullable = false)]
    public class Delay
    {
        /// <summary>
        /// Used as samples per millisecond: a time in ms is multiplied by it and a sample count is
        /// divided by it.
        /// </summary>
        const uint sampleRate = 96;

        public float Version = 1.0f;

        public string Name = "";

        private BaseObject _delay;

        private string[] _delayAddressNames =
            {
                "MOD_INSTALLER_CONTROLS_INSTALLERDELAY1_DELAYAMT_ADDR",
                "MOD_INSTALLER_CONTROLS_INSTALLERDELAY2_DELAYAMT_ADDR",
                "MOD_INSTALLER_CONTROLS_INSTALLERDELAY3_DELAYAMT_ADDR",
                "MOD_INSTALLER_CONTROLS_INSTALLERDELAY4_DELAYAMT_ADDR",
                "MOD_INSTALLER_CONTROLS_INSTALLERDELAY5_DELAYAMT_ADDR",
                "MOD_INSTALLER_CONTROLS_INSTALLERDELAY6_DELAYAMT_ADDR",
                "MOD_INSTALLER_CONTROLS_INSTALLERDELAY7_DELAYAMT_ADDR",
                "MOD_INSTALLER_CONTROLS_INSTALLERDELAY8_DELAYAMT_ADDR"
            };

        private uint _delaySize = 1;

        public static bool Serialize(Delay delay, string fileName)
        {
            if (!string.IsNullOrEmpty(Path.GetDirectoryName(fileName)) && !Directory.Exists(Path.GetDirectoryName(fileName))) Directory.CreateDirectory(Path.GetDirectoryName(fileName));

            XmlSerializer serializer = new XmlSerializer(typeof(Delay));
            TextWriter textWriter = new StreamWriter(fileName);
            serializer.Serialize(textWriter, delay);
            textWriter.Close();

            return true;
        }

        public static bool Deserialize(ref Delay delay, string fileName)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Delay));
            TextReader textReader = new StreamReader(fileName);
            delay = (Delay)serializer.Deserialize(textReader);
            textReader.Close();

            return true;
        }

        public Delay(int channelNumber, BaseParameterRAM paramRam)
        {
            // ReadData fills the new object for the given channel from paramRam, so the parameter
            // list is populated before Milliseconds is read.
            _delay = new BaseObject(_delaySize, _delayAddressNames);
            _delay.ReadData(channelNumber, paramRam);
        }

        /// <summary>
        /// XmlSerializer needs a parameterless constructor; this one leaves _delay null, so
        /// Milliseconds, HexString and the list methods need DelayObject to be set first.
        /// </summary>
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
                string returnValue;
                returnValue = "fix this";
                return returnValue;
            }
        }                 

        public double Milliseconds
        {
            get
            {
                return (SamplesToMilliseconds(HexDataToSamples(_delay.ParameterList[0].Data)));
            }
            set
            {
                // Example: 10 ms becomes 960 samples, stored as "0x00, 0x00, 0x03, 0xC0, ".
                _delay.ParameterList[0].Data = SamplesToHexDataLine(MillisecondsToSamples(value)); ;
            }
        }

        public string HexString
        {
            get { return _delay.ParameterList[0].Data; }
        }

        // convert milliseconds value
        private uint MillisecondsToSamples(double ms)
        {
            // Anything under 0.001 ms, negatives included, becomes 0 samples; otherwise
            // Convert.ToUInt32 rounds to the nearest whole sample, e.g. 0.5 ms gives 48.
            if (ms < 0.001) return 0;
            return Convert.ToUInt32(ms * sampleRate);
        }

        private double SamplesToMilliseconds(uint samples)
        {
            // A count of exactly 1 reads back as 0 ms; every other count, 0 included, is divided
            // by 96, so 960 gives 10 ms.
            if (samples == 1) return 0;

            return (samples / (double)sampleRate);
        }

        private uint HexDataToSamples(string hexData)
        {
            // Stripping "0x", commas and spaces turns "0x00, 0x00, 0x03, 0xC0, " into "000003C0",
            // which parses as 960; an empty result throws FormatException.
            string machineSelectValueHex = hexData.Trim().Replace("0x", "").Replace(",", "").Replace(" ", "");
            return uint.Parse(machineSelectValueHex, NumberStyles.HexNumber);
        }

        private string SamplesToHexDataLine(uint writeValue)
        {
            // The value is padded to eight hex digits and split into four "0xNN, " bytes, most
            // significant first, leaving a trailing ", ".
            string wholeHexValue = writeValue.ToString("X").PadLeft(8, '0');
            string data = "";
            for (int i = 0; i < 8; i += 2)
            {
                data += "0x" + wholeHexValue.Substring(i, 2) + ", ";
            }
            return data;
        }

        public List<BaseObject> GetBaseObjectList()
        {
            List<BaseObject> returnValue = new List<BaseObject>();
            returnValue.Add(_delay);
            return returnValue;
        }

        public List<BaseParameter> GetParameterList(int channelNumber)
        {
            return _delay.GetParameterList(channelNumber);
        }

        public bool ReplaceParameterRAM(int channelNumber, ref BaseParameterRAM paramRam)
        {
            return _delay.WriteDataRallarex(channelNumber, ref paramRam);
        }

    }
}
