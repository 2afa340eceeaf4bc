/*
 * Holds one power module library entry made of three parameter blocks (threshold gain, compressor
 * and EQ), each a BaseObject built from a size and a list of eight address names. The channel
 * constructor fills the blocks from a parameter RAM in the order threshold gain, compressor, EQ.
 * ReplaceParameterRAM writes them back in that same order, and GetParameterList joins their
 * parameters into one list. The EQ block may be null and is then skipped. ThresholdGainDB converts
 * the first threshold-gain parameter between decibels and a hex data string scaled by 2^24, and
 * entries are saved as XML and ordered by their Version number alone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;
using System.IO;
using System.Xml;

namespace RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX
{
    /// <summary>
    /// The XML namespace set here is written into each file, so a file in another namespace does
    /// not deserialize into this type.
    /// </summary>
    [XmlRoot("PowerModule", Namespace =
    "RALBEVAN.RENNEDOR_Library_Creator.LibraryEntriesRALLAREX.PowerModule",
    IsNullable = false)]
    public class PowerModule : System.IComparable, System.IComparable<PowerModule>
    {
        #region Base Objects List

        private BaseObject _powerModuleThresholdGain;
        private BaseObject _powerModuleCompressor;
        private BaseObject _powerModuleEQ;

        /// <summary>
        /// Eight address names, passed with _powerModuleThresholdGainSize to each BaseObject built
        /// for the threshold gain block.
        /// </summary>
        private string[] _powerModuleThresholdGainAddressNames =
        {
         "MOD_POWER_MODULE_CONTROLS_COMPRESSOR1THRESHOLD_GAINALGNS145X17GAIN_ADDR",
         "MOD_POWER_MODULE_CONTROLS_COMPRESSOR2THRESHOLD_GAINALGNS145X18GAIN_ADDR",
         "MOD_POWER_MODULE_CONTROLS_COMPRESSOR3THRESHOLD_GAINALGNS145X20GAIN_ADDR",
         "MOD_POWER_MODULE_CONTROLS_COMPRESSOR4THRESHOLD_GAINALGNS145X21GAIN_ADDR",
         "MOD_POWER_MODULE_CONTROLS_COMPRESSOR5THRESHOLD_GAINALGNS145X22GAIN_ADDR",
         "MOD_POWER_MODULE_CONTROLS_COMPRESSOR6THRESHOLD_GAINALGNS145X23GAIN_ADDR",
         "MOD_POWER_MODULE_CONTROLS_COMPRESSOR7THRESHOLD_GAINALGNS145X24GAIN_ADDR",
         "MOD_POWER_MODULE_CONTROLS_COMPRESSOR8THRESHOLD_GAINALGNS145X25GAIN_ADDR"
        };
        private uint _powerModuleThresholdGainSize = 1;

        private string[] _powerModuleCompressorAddressNames =
        {
         "MOD_POWER_MODULE_CONTROLS_COMPRESSOR1_ALG0_STDRMSCOMPRESSOREXTDETS300ALG1POINTS0_ADDR",
         "MOD_POWER_MODULE_CONTROLS_COMPRESSOR2_ALG0_STDRMSCOMPRESSOREXTDETS300ALG2POINTS0_ADDR",
         "MOD_POWER_MODULE_CONTROLS_COMPRESSOR3_ALG0_MULTICHANRMSNOPOSTGAINS300FULLRANGE9POINTS0_ADDR",
         "MOD_POWER_MODULE_CONTROLS_COMPRESSOR4_ALG0_MULTICHANRMSNOPOSTGAINS300FULLRANGE10POINTS0_ADDR",
         "MOD_POWER_MODULE_CONTROLS_COMPRESSOR5_ALG0_MULTICHANRMSNOPOSTGAINS300FULLRANGE11POINTS0_ADDR",
         "MOD_POWER_MODULE_CONTROLS_COMPRESSOR6_ALG0_MULTICHANRMSNOPOSTGAINS300FULLRANGE12POINTS0_ADDR",
         "MOD_POWER_MODULE_CONTROLS_COMPRESSOR7_ALG0_MULTICHANRMSNOPOSTGAINS300FULLRANGE13POINTS0_ADDR",
         "MOD_POWER_MODULE_CONTROLS_COMPRESSOR8_ALG0_MULTICHANRMSNOPOSTGAINS300FULLRANGE14POINTS0_ADDR"
        };
        /// <summary>
        /// Size passed to BaseObject for the compressor block, alongside its eight address names.
        /// </summary>
        private uint _powerModuleCompressorSize = 53;

        private string[] _powerModuleEQAddressNames =
        {
         "MOD_POWER_MODULE_CONTROLS_POWEREQ1_ALG0_STAGE0_B2_ADDR",
         "MOD_POWER_MODULE_CONTROLS_POWEREQ2_ALG0_STAGE0_B2_ADDR",
         "MOD_POWER_MODULE_CONTROLS_POWEREQ3_ALG0_STAGE0_B2_ADDR",
         "MOD_POWER_MODULE_CONTROLS_POWEREQ4_ALG0_STAGE0_B2_ADDR",
         "MOD_POWER_MODULE_CONTROLS_POWEREQ5_ALG0_STAGE0_B2_ADDR",
         "MOD_POWER_MODULE_CONTROLS_POWEREQ6_ALG0_STAGE0_B2_ADDR",
         "MOD_POWER_MODULE_CONTROLS_POWEREQ7_ALG0_STAGE0_B2_ADDR",
         "MOD_POWER_MODULE_CONTROLS_POWEREQ8_ALG0_STAGE0_B2_ADDR"
        };
        /// <summary>
        /// Size passed to BaseObject for the EQ block, alongside its eight address names.
        /// </summary>
        private uint _powerModuleEQSize = 10;

        #endregion

        #region Conversions for Threshold Gain

        public double ThresholdGainDB
        {
            get
            {
                // Decodes the first threshold-gain parameter. For example, "0x00, 0x80, 0x00,
                // 0x00, " parses to 8388608, which divided by 2^24 is 0.5, and 20·log10(0.5) is
                // about -6.02 dB.
                return ReadBackValueToDB(
                  WriteValueToReadBackValue(
                    HexDataToWriteValue(_powerModuleThresholdGain.ParameterList[0].Data)
                  )
                );
            }
            set
            {
                // A module made by the parameterless constructor has no threshold block, so one is
                // created here with a single empty parameter before the data is written.
                if (_powerModuleThresholdGain == null)
                {
                    _powerModuleThresholdGain = new BaseObject(_powerModuleThresholdGainSize, _powerModuleThresholdGainAddressNames);
                    _powerModuleThresholdGain.ParameterList = new[] { new BaseParameter("", _powerModuleThresholdGainSize) };
                }

                // Encodes in the reverse direction. For example, 0 dB gives a linear value of 1.0,
                // then 16777216, then "0x01, 0x00, 0x00, 0x00, ".
                _powerModuleThresholdGain.ParameterList[0].Data =
                  WriteValueToHexDataLine(
                    ReadBackValueToWriteValue(
                      DbToReadBackValue(value)
                    )
                  );
            }
        }

        private uint HexDataToWriteValue(string hexData)
        {
            // Strips the "0x" prefixes, commas and spaces so that a data line such as "0x01, 0x00,
            // 0x00, 0x00, " becomes the plain hex digits "01000000". More than eight digits, or
            // none at all, makes the parse throw.
            string cleanHexData =
              hexData
                .Trim()
                .Replace("0x", "")
                .Replace(",", "")
                .Replace(" ", "");
            return UInt32.Parse(cleanHexData, System.Globalization.NumberStyles.HexNumber);
        }

        private double WriteValueToReadBackValue(uint writeValue)
        {
            // Treats the word as fixed point with 24 fraction bits, so 0x01000000 reads back as
            // 1.0.
            return ((double)writeValue) / Math.Pow(2.0, 24);
        }

        private double ReadBackValueToDB(double readBackValue)
        {
            // A linear value of 1.0 gives 0 dB. A raw value of zero gives negative infinity.
            return 20 * Math.Log10(readBackValue / 1.0);
        }

        private double DbToReadBackValue(double db)
        {
            // The result is always above zero, so the later conversion to uint never sees a
            // negative number.
            return Math.Pow(10.0, db / 20.0);
        }

        private uint ReadBackValueToWriteValue(double readBackValue)
        {
            // Convert.ToUInt32 throws OverflowException once the scaled value passes
            // uint.MaxValue. This happens for a linear value of about 256, which is roughly 48.2
            // dB.
            return Convert.ToUInt32(
              Math.Round(readBackValue * Math.Pow(2.0, 24))
            );
        }

        private string WriteValueToHexDataLine(uint writeValue)
        {
            // Upper-case hex padded to eight digits, so each uint yields exactly four bytes.
            string hexString = writeValue.ToString("X").PadLeft(8, '0');
            string dataLine = "";

            // Steps i through 0, 2, 4 and 6, emitting the bytes most significant first, each as
            // "0x" plus two digits plus ", ". The trailing separator is left in the line.
            for (int i = 0; i < 8; i = i + 2)
            {
                dataLine = dataLine + "0x" + hexString.Substring(i, 2) + ", ";
            }

            return dataLine;
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Reads each block for the given channel from paramRam, in the same order that
        /// ReplaceParameterRAM writes them back.
        /// </summary>
        public PowerModule(
          int channelNumber,
          BaseParameterRAM paramRam
        )
        {
            _powerModuleThresholdGain =
                new BaseObject(
                    _powerModuleThresholdGainSize,
                    _powerModuleThresholdGainAddressNames
                );
            _powerModuleThresholdGain.ReadData(channelNumber, paramRam);

            _powerModuleCompressor =
                new BaseObject(
                    _powerModuleCompressorSize,
                    _powerModuleCompressorAddressNames
                );
            _powerModuleCompressor.ReadData(channelNumber, paramRam);

            _powerModuleEQ =
                new BaseObject(
                    _powerModuleEQSize,
                    _powerModuleEQAddressNames
                );
            _powerModuleEQ.ReadData(channelNumber, paramRam);
        }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor. Instances made this way have all
        /// three blocks null until they are set or deserialized.
        /// </summary>
        public PowerModule() { }
        #endregion

        #region Properties

        public BaseObject PowerModuleThresholdGain
        {
            get { return _powerModuleThresholdGain; }
            set { _powerModuleThresholdGain = value; }
        }

        public BaseObject PowerModuleCompressor
        {
            get { return _powerModuleCompressor; }
            set { _powerModuleCompressor = value; }
        }

        public BaseObject PowerModuleEQ
        {
            get { return _powerModuleEQ; }
            set { _powerModuleEQ = value; }
        }

        [XmlIgnore]
        public string ShortKey
        {
            // Combines ID and Version, so ID 7 at Version 2 gives "7.2".
            get { return ID.ToString() + "." + Version.ToString(); }
        }

        [XmlIgnore]
        public string Key
        {
            get { return Description; }
        }

        [XmlIgnore]
        public string Description
        {
            // Name "Main" at Version 3 gives "Main v3". Key returns this same text.
            get { return this.Name + " v" + this.Version.ToString(); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Threshold gain and compressor are always added, even when null. EQ is added only when it
        /// is present.
        /// </summary>
        public List<BaseObject> GetBaseObjectList()
        {
            List<BaseObject> baseObjectList = new List<BaseObject>();
            baseObjectList.Add(_powerModuleThresholdGain);
            baseObjectList.Add(_powerModuleCompressor);
            if (_powerModuleEQ != null)
            {
                baseObjectList.Add(_powerModuleEQ);
            }

            return baseObjectList;
        }

        public List<BaseParameter> GetParameterList(int channelNumber)
        {
            // The list returned for the threshold block becomes the result, and the other blocks'
            // parameters are appended to it.
            List<BaseParameter> parameterList =
              _powerModuleThresholdGain.GetParameterList(channelNumber);

            parameterList.AddRange(_powerModuleCompressor.GetParameterList(channelNumber));

            if (_powerModuleEQ != null)
            {
                parameterList.AddRange(_powerModuleEQ.GetParameterList(channelNumber));
            }

            return parameterList;
        }

        public bool ReplaceParameterRAM(
          int channelNumber,
          ref BaseParameterRAM paramRam
        )
        {
            // Writes the blocks in the order threshold gain, compressor, EQ. Because of the &&
            // short-circuit, once one write reports failure the later blocks are not written, and
            // false is returned.
            bool replaceSuccess =
              _powerModuleThresholdGain.WriteDataRallarex(channelNumber, ref paramRam);

            replaceSuccess =
              replaceSuccess && _powerModuleCompressor.WriteDataRallarex(channelNumber, ref paramRam);

            if (_powerModuleEQ != null)
            {
                replaceSuccess =
                  replaceSuccess && _powerModuleEQ.WriteDataRallarex(channelNumber, ref paramRam);
            }

            return replaceSuccess;
        }

        #endregion

        #region Serializer

        /// <summary>
        /// Creates the target folder when the path names one, then writes the whole object as XML.
        /// Public fields and read/write properties are written, and the XmlIgnore keys are not. It
        /// returns true on each path that completes, while a failing write throws instead.
        /// </summary>
        public static bool Serialize(PowerModule powerModule, string fileName)
        {
            // Create the Directory if it doesn't already exist
            if (!string.IsNullOrEmpty(Path.GetDirectoryName(fileName)) && !Directory.Exists(Path.GetDirectoryName(fileName)))
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));

            // Serialize the option
            System.Xml.Serialization.XmlSerializer serializer =
              new System.Xml.Serialization.XmlSerializer(typeof(PowerModule));

            TextWriter textWriter = new StreamWriter(fileName);
            serializer.Serialize(textWriter, powerModule);
            textWriter.Close();

            return true;
        }


        /// <summary>
        /// Replaces the caller's reference with the newly read module. Read errors propagate as
        /// exceptions rather than a false result.
        /// </summary>
        public static bool Deserialize(ref PowerModule powerModule, string fileName)
        {
            // Create an instance of the XmlSerializer class;
            // specify the type of object to be deserialized.
            XmlSerializer serializer =
              new XmlSerializer(typeof(PowerModule));

            // A FileStream is needed to read the XML document.
            TextReader textReader = new StreamReader(fileName);

            // Use the Deserialize method to restore the object's state.
            powerModule = ((PowerModule)serializer.Deserialize(textReader));
            textReader.Close();

            return true;
        }

        /// <summary>
        /// Same read as the ref overload, but returns the module directly.
        /// </summary>
        public static PowerModule Deserialize(string fileName)
        {
            // Create an instance of the XmlSerializer class;
            // specify the type of object to be deserialized.
            XmlSerializer serializer =
              new XmlSerializer(typeof(PowerModule));

            // A FileStream is needed to read the XML document.
            TextReader textReader = new StreamReader(fileName);

            // Use the Deserialize method to restore the object's state.
            PowerModule powerModule =
              (PowerModule)serializer.Deserialize(textReader);
            textReader.Close();

            return powerModule;
        }

        #endregion Serializer

        #region Comparison

        /// <summary>
        /// The only value used to order and compare modules. CompareTo, Equals and GetHashCode
        /// ignore Name, ID and the blocks.
        /// </summary>
        public int Version = 1;
        public bool IsLatest;

        public string Name = "";
        public int ID;
        /// <summary>
        /// Defaults to four spaces rather than an empty string.
        /// </summary>
        public string ShortName = new string(' ', 4);

        public int CompareTo(PowerModule other)
        {
            if (object.ReferenceEquals(other, null))
                return 1;

            // Wraps each int as the major part of a System.Version, so 2 against 3 returns a
            // negative number. A negative Version makes the Version constructor throw.
            Version v1 = new Version(this.Version, 0);
            Version v2 = new Version(other.Version, 0);

            return v1.CompareTo(v2);
        }

        public static int Compare(PowerModule left, PowerModule right)
        {
            // When both are null, or are the same instance, the result is 0. When only right is
            // null, the result is 1 through CompareTo.
            if (object.ReferenceEquals(left, right))
            {
                return 0;
            }

            // The left is known to be null.
            if (object.ReferenceEquals(left, null))
            {
                return -1;
            }

            // Null is now known to sort before any non-null.
            return left.CompareTo(right);
        }

        public int CompareTo(object obj)
        {
            if (obj == null)
                return 1;

            PowerModule other = obj as PowerModule;

            // A non-null object of another type cannot be ordered against a module, so it throws
            // rather than returning a value.
            if (other == null)
                throw new ArgumentException("A PowerModule object is required for comparison.", "obj");

            return CompareTo(other);
        }

        public override bool Equals(object obj)
        {
            PowerModule p = obj as PowerModule;
            if (object.ReferenceEquals(p, null))
                return false;

            // Two modules with different names or blocks but the same Version count as equal.
            return CompareTo(p) == 0;
        }

        public override int GetHashCode()
        {
            // Returns the character code of the first digit of Version. For example, Version 12
            // gives '1', which is 49, so versions sharing a leading digit share a hash, and equal
            // versions always hash alike.
            char[] c = this.Version.ToString().ToCharArray();

            return c[0];
        }

        public static bool operator ==(PowerModule left, PowerModule right)
        {
            // Checks for null by reference before calling Equals, so that comparing a null left
            // side does not recurse into this operator or dereference null.
            if (object.ReferenceEquals(left, null))
                return object.ReferenceEquals(right, null);

            return left.Equals(right);
        }

        public static bool operator !=(PowerModule left, PowerModule right)
        {
            return !(left == right);
        }

        public static bool operator <(PowerModule left, PowerModule right)
        {
            // Goes through Compare so that a null on either side is ordered rather than throwing.
            return Compare(left, right) < 0;
        }

        public static bool operator >(PowerModule left, PowerModule right)
        {
            return Compare(left, right) > 0;
        }

        #endregion
    }
}
