using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;

namespace RALBEVAN.RENNEDOR.Library_Objects.LibraryEntries
{

    /// <summary>
    /// THis object contains address information to build a gain object
    /// </summary>
    [XmlRoot(Namespace = "RALBEVAN.RENNEDOR_Library_Creator.LibraryEntries.Gain", IsNullable = false)]
    public class Gain
    {
        /// <summary>
        /// Creates the target directory if needed and overwrites any existing file; returns true or
        /// throws.
        /// </summary>
        static public bool Serialize(Gain gain, string fileName)
        {
            if (!string.IsNullOrEmpty(Path.GetDirectoryName(fileName)) && !Directory.Exists(Path.GetDirectoryName(fileName)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            }
            XmlSerializer s = new XmlSerializer(typeof(Gain));
            TextWriter w = new StreamWriter(fileName);
            s.Serialize(w, gain);
            w.Close();
            return true;
        }

        /// <summary>
        /// Replaces the caller's reference with a new instance read from the file; returns true or
        /// throws.
        /// </summary>
        static public bool Deserialize(ref Gain gain, string fileName)
        {
            XmlSerializer s = new XmlSerializer(typeof(Gain));
            TextReader r = new StreamReader(fileName);
            gain = (Gain)s.Deserialize(r);
            r.Close();
            return true;
        }

        /// <summary>
        /// One address name per channel, indexed by channel number minus one, so valid channels are
        /// 1 to 8.
        /// </summary>
        private string[] _gainAddressNames = new string[] { "MOD_CHANNELGAIN_GAINCH1_ALG0_GAIN1940ALGNS9_ADDR",
                                                                "MOD_CHANNELGAIN_GAINCH2_ALG0_GAIN1940ALGNS10_ADDR",
                                                                "MOD_CHANNELGAIN_GAINCH3_ALG0_GAIN1940ALGNS11_ADDR",
                                                                "MOD_CHANNELGAIN_GAINCH4_ALG0_GAIN1940ALGNS12_ADDR",
                                                                "MOD_CHANNELGAIN_GAINCH5_ALG0_GAIN1940ALGNS13_ADDR",
                                                                "MOD_CHANNELGAIN_GAINCH6_ALG0_GAIN1940ALGNS14_ADDR",
                                                                "MOD_CHANNELGAIN_GAINCH7_ALG0_GAIN1940ALGNS15_ADDR",
                                                                "MOD_CHANNELGAIN_GAINCH8_ALG0_GAIN1940ALGNS16_ADDR" };

        private UInt32 _gainSize = 1;
        
        public float Version = 1.0f;
        public string Name = "";

        private BaseObject _gain;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="channelNumber"></param>
        /// <param name="paramRam"></param>
        public Gain(int channelNumber, BaseParameterRAM paramRam)
        {
            // Resolves each channel's address name to a DSP address before reading this channel's
            // single parameter.
            _gain = new BaseObject(_gainSize, _gainAddressNames); 
            _gain.ReadData(channelNumber, paramRam);
        }


        /// <summary>
        /// Parameterless constructor is required by XmlSerializer; GainObject is filled in from the
        /// file afterwards.
        /// </summary>
        public Gain()
        { 
        
        }

        public BaseObject GainObject
        {
            get { return this._gain; }
            set { this._gain = value; }
        }


        /// <summary>
        /// Get the short name which is a string that contains the absolute db value
        /// and the sign 
        /// </summary>
        public string ShortName
        {
            // Builds a fixed-width label with an explicit sign, for example 3.5 dB gives "+ 3.5"
            // and -12 dB gives "-12.0".
            get {
                // get the Db value 
                double db = this.DB;
                string shortName = "";
                if (db > 0) // positive
                {
                    shortName = "+" + db.ToString("#0.0").PadLeft(4);
                }
                else if (db < 0) // negative
                {
                    shortName = "-" + Math.Abs(db).ToString("#0.0").PadLeft(4);
                }
                else // zero
                {
                    // Zero has no sign, so it is padded to five characters to match the signed
                    // forms.
                    shortName = this.DB.ToString("#0.0").PadLeft(5);
                }

                return shortName;
            }
        }

        /// <summary>
        /// db
        /// </summary>
        public double DB
        {
            get
            {
                // Raw word divided by 2^23 gives the linear gain, then 20*log10 gives dB;
                // 0x00800000 gives 1.0, which is 0 dB.
                return ReadBackValueToDB(WriteValueToReadBackValue(HexDataToWriteValue(_gain.ParameterList[0].Data)));
            }

            set
            {
                // Inverse of the getter, for example -6 dB gives about 0.501, which times 2^23
                // rounds to 0x00402A8B (approximately).
                _gain.ParameterList[0].Data =  WriteValueToHexDataLine(ReadBackValueToWriteValue(DbToReadBackValue(value)));
            }
        }



        /// <summary>
        /// This converts the hex Data to the write value which is a UInt32
        /// </summary>
        /// <param name="hexData"></param>
        /// <returns></returns>
        private UInt32 HexDataToWriteValue(string hexData)
        {
            // Accepts the form "0x00, 0x80, 0x00, 0x00, " by dropping prefixes, commas and spaces
            // before parsing as one hex number.
            string hexDataNoSpaces = hexData.Trim().Replace("0x", "").Replace(",", "").Replace(" ", "");
            return UInt32.Parse(hexDataNoSpaces, System.Globalization.NumberStyles.HexNumber);
        }

        /// <summary>
        ///  Shift down 23 places = same as taking 2^23
        /// </summary>
        /// <param name="writeValue"></param>
        private double WriteValueToReadBackValue(UInt32 writeValue)
        {
            // The value is read as unsigned with 23 fractional bits, so 2^23 represents a gain of
            // 1.0.
            return (double)writeValue / Math.Pow(2,23);
        }

        /// <summary>
        /// Convert to db value
        /// </summary>
        /// <returns></returns>
        private double ReadBackValueToDB(double readBackValue)
        {
            // A raw value of zero gives negative infinity dB here.
            return (20 * Math.Log10(readBackValue / 1));
        }

        /// <summary>
        /// Converts a Db Value to a readbackvalue
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        private double DbToReadBackValue(double db)
        {
            return (Math.Pow(10, db / 20));
        }



        /// <summary>
        /// Converts a readBackValue to a WriteValue
        /// </summary>
        /// <param name="readBackValue"></param>
        /// <returns></returns>
        private UInt32 ReadBackValueToWriteValue(double readBackValue)
        {
            // Negative or very large results do not fit the unsigned cast; gains above about 48 dB
            // exceed 32 bits.
            return (UInt32)(Math.Round(readBackValue * Math.Pow(2,23)));
        }

        /// <summary>
        /// Converts to hex data line
        /// </summary>
        /// <param name="writeValue"></param>
        /// <returns></returns>
        private string WriteValueToHexDataLine(UInt32 writeValue)
        {
            // Produces four bytes, most significant first, each as "0x" plus two hex digits and ",
            // ", matching the form HexDataToWriteValue accepts.
            string writeValueString = writeValue.ToString("X").PadLeft(8,'0');
            string hexDataLin = "";
            for (int i = 0; i < 8; i = i + 2) {
                hexDataLin = hexDataLin + "0x" + writeValueString.Substring(i, 2) + ", ";
            }
            return hexDataLin;
        }

        #region Library Methods

        /// <summary>
        /// Returns a list of the Base Objects
        /// </summary>
        /// <returns></returns>
        public List<BaseObject> GetBaseObjectList()
        {
            List<BaseObject> baseObjectList = new List<BaseObject>();
            baseObjectList.Add(this._gain);
            return baseObjectList;
        }

        public List<BaseParameter> GetParameterList(int channelNumber)
        {
            return this._gain.GetParameterList(channelNumber);
        }

        /// <summary>
        /// Writes the gain parameters into the parameter RAM
        /// </summary>
        /// <param name="channelNumber"></param>
        /// <returns></returns>
        public bool ReplaceParameterRAM(int channelNumber, ref BaseParameterRAM paramRam)
        {
            return this._gain.WriteData(channelNumber, ref paramRam);
        }


        #endregion

    }
}
