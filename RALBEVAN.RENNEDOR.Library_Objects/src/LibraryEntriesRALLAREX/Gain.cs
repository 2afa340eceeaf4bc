/*
 * Holds one gain parameter for one of eight channels and converts between its raw hex-byte text
 * and decibels. The channel constructor builds a BaseObject from the eight gain address names and
 * reads that channel's data from a BaseParameterRAM. DB reads and rewrites the first parameter's
 * Data string by way of a fixed-point linear value, ShortName formats DB for display, and
 * ReplaceParameterRAM writes the object back through WriteDataRallarex. The class can also save
 * and load itself as XML.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using System.Globalization;
using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;

namespace RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX
{
    [XmlRootAttribute("Gain", Namespace = "RALBEVAN.RENNEDOR_Library_Creator.LibraryEntriesRALLAREX.Gain",
    IsNullable = false)]
    public class Gain
    {
        public float Version = 1.0f;

        public string Name = "";

        private BaseObject _gain;

        /// <summary>
        /// Per-channel gain address names, eight channels. These must stay in the same order as
        /// _gainPrefix.
        /// </summary>
        private string[] _gainAddressNames = 
            {
                "MOD_INSTALLER_CONTROLS_INSTALLERVOLUME1_GAINALGNS145X9GAIN_ADDR",
                "MOD_INSTALLER_CONTROLS_INSTALLERVOLUME2_GAINALGNS145X10GAIN_ADDR",
                "MOD_INSTALLER_CONTROLS_INSTALLERVOLUME3_GAINALGNS145X11GAIN_ADDR",
                "MOD_INSTALLER_CONTROLS_INSTALLERVOLUME4_GAINALGNS145X12GAIN_ADDR",
                "MOD_INSTALLER_CONTROLS_INSTALLERVOLUME5_GAINALGNS145X13GAIN_ADDR",
                "MOD_INSTALLER_CONTROLS_INSTALLERVOLUME6_GAINALGNS145X14GAIN_ADDR",
                "MOD_INSTALLER_CONTROLS_INSTALLERVOLUME7_GAINALGNS145X15GAIN_ADDR",
                "MOD_INSTALLER_CONTROLS_INSTALLERVOLUME8_GAINALGNS145X16GAIN_ADDR"
            };

        private string _gainMemoryPageSuffix = "_MEMORYPAGE";

        /// <summary>
        /// Each prefix is the matching entry of _gainAddressNames without its "_ADDR" ending.
        /// </summary>
        private string[] _gainPrefix =
            {
                "MOD_INSTALLER_CONTROLS_INSTALLERVOLUME1_GAINALGNS145X9GAIN",
                "MOD_INSTALLER_CONTROLS_INSTALLERVOLUME2_GAINALGNS145X10GAIN",
                "MOD_INSTALLER_CONTROLS_INSTALLERVOLUME3_GAINALGNS145X11GAIN",
                "MOD_INSTALLER_CONTROLS_INSTALLERVOLUME4_GAINALGNS145X12GAIN",
                "MOD_INSTALLER_CONTROLS_INSTALLERVOLUME5_GAINALGNS145X13GAIN",
                "MOD_INSTALLER_CONTROLS_INSTALLERVOLUME6_GAINALGNS145X14GAIN",
                "MOD_INSTALLER_CONTROLS_INSTALLERVOLUME7_GAINALGNS145X15GAIN",
                "MOD_INSTALLER_CONTROLS_INSTALLERVOLUME8_GAINALGNS145X16GAIN"
            };

        /// <summary>
        /// Passed together with the address names to each BaseObject built in this class.
        /// </summary>
        private uint _gainSize = 1;

        public static bool Serialize(Gain gain, string fileName)
        {
            if (!string.IsNullOrEmpty(Path.GetDirectoryName(fileName)) && !Directory.Exists(Path.GetDirectoryName(fileName))) Directory.CreateDirectory(Path.GetDirectoryName(fileName));

            XmlSerializer serializer = new XmlSerializer(typeof(Gain));
            TextWriter textWriter = new StreamWriter(fileName);
            serializer.Serialize(textWriter, gain);
            textWriter.Close();

            return true;
        }

        public static bool Deserialize(ref Gain gain, string fileName)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Gain));
            TextReader textReader = new StreamReader(fileName);
            gain = (Gain)serializer.Deserialize(textReader);
            textReader.Close();

            return true;
        }

        public Gain(int channelNumber, BaseParameterRAM paramRam)
        {
            _gain = new BaseObject(_gainSize, _gainAddressNames);
            _gain.ReadData(channelNumber, paramRam);
        }

        /// <summary>
        /// Unlike the parameterless Delay constructor, this one creates the BaseObject, though it
        /// reads no channel data into it.
        /// </summary>
        public Gain()
        {
            _gain = new BaseObject(_gainSize, _gainAddressNames);
        }

        public BaseObject GainObject
        {
            get { return _gain; }
            set { _gain = value; }
        }

        public string ShortName
        {
            get
            {
                string returnValue;
                double db = this.DB;

                // Every branch yields five characters for magnitudes under 100: +3.5 gives "+
                // 3.5", -6.02 gives "- 6.0", and 0 gives "  0.0".
                if (db > 0)
                {
                    returnValue = "+" + db.ToString("#0.0").PadLeft(4, ' ');
                }
                else
                {
                    if (db < 0)
                    {
                        returnValue = "-" + Math.Abs(db).ToString("#0.0").PadLeft(4, ' ');

                    }
                    else
                    {
                        returnValue = DB.ToString("#0.0").PadLeft(5, ' ');
                    }
                }

                return returnValue;
            }
        }                 

        public double DB
        {
            get
            {
                // Example: data "0x00, 0x80, 0x00, 0x00, " parses to 8388608, which is 0.5 linear
                // and about -6.02 dB; data of all zeros gives log10(0), which is negative
                // infinity.
                return ReadBackValueToDB(WriteValueToReadBackValue(HexDataToWriteValue(_gain.ParameterList[0].Data)));
            }
            set
            {
                // Example: 0 dB is 1.0 linear, which is 16777216 and is stored as "0x01, 0x00,
                // 0x00, 0x00, ".
                _gain.ParameterList[0].Data = WriteValueToHexDataLine(ReadBackValueToWriteValue(DbToReadBackValue(value)));
            }
        }

        private uint HexDataToWriteValue(string hexData)
        {
            string machineSelectValueHex = hexData.Trim().Replace("0x", "").Replace(",", "").Replace(" ", "");
            return uint.Parse(machineSelectValueHex, NumberStyles.HexNumber);
        }

        private double WriteValueToReadBackValue(uint writeValue)
        {
            // The raw value is fixed point with 24 fractional bits, so 2^24 (0x01000000) stands
            // for a linear gain of 1.0.
            return writeValue / Math.Pow(2, 24);
        }

        private double ReadBackValueToDB(double readBackValue)
        {
            // Converts the linear amplitude ratio to decibels with 20·log10, so doubling the ratio
            // adds about 6.02 dB.
            return 20 * Math.Log10(readBackValue / 1);
        }

        private double DbToReadBackValue(double db)
        {
            return Math.Pow(10, (db / 20));
        }

        private uint ReadBackValueToWriteValue(double readBackValue)
        {
            // Rounds to the nearest integer step of 1/2^24 before casting, so a DB value read back
            // can differ slightly from the one written.
            return (uint)Math.Round(readBackValue * Math.Pow(2, 24));
        }

        private string WriteValueToHexDataLine(uint writeValue)
        {
            // Same four-byte layout as the hex text parsed above: eight padded hex digits written
            // as "0xNN, " pairs, most significant byte first.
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
            returnValue.Add(_gain);
            return returnValue;
        }

        public List<BaseParameter> GetParameterList(int channelNumber)
        {
            return _gain.GetParameterList(channelNumber);
        }

        public bool ReplaceParameterRAM(int channelNumber, ref BaseParameterRAM paramRam)
        {
            // Returns whatever WriteDataRallarex reports for writing this object's data into
            // paramRam for the channel.
            return _gain.WriteDataRallarex(channelNumber, ref paramRam);
        }

    }
}
