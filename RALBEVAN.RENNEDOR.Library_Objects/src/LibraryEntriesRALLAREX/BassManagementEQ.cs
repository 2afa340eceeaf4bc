/*
 * Holds a pair of bass-management EQ parameter blocks, high and low, as a library entry that
 * round-trips through XML and orders by version. The channel constructor reads both blocks from a
 * BaseParameterRAM, high before low. ReplaceParameterRAM writes them back in that order with
 * WriteDataRallarex. GetBaseObjectList and GetParameterList keep the same high-then-low order. The
 * two BaseObjects are persisted through their public properties, while the address names and block
 * size are rebuilt in code.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;

using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;

namespace RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX
{
    /// <summary>
    /// A file is read back only if its root element name and namespace match these.
    /// </summary>
    [XmlRoot("BassManagementEQ", Namespace="RALBEVAN.RENNEDOR_Library_Creator.LibraryEntriesRALLAREX.BassManagementEQ", IsNullable=false)]
    public class BassManagementEQ : IComparable, IComparable<BassManagementEQ>
    {
        /// <summary>
        /// Both stay null after the parameterless constructor until their properties are set, as
        /// loading from XML does when the file holds them.
        /// </summary>
        private BaseObject _bassManagementEQHigh;
        private BaseObject _bassManagementEQLow;

        public bool IsLatest;
        public int ID;

        /// <summary>
        /// Makes the missing directory first; a bare file name has no directory part and goes to
        /// the current directory. StreamWriter overwrites an existing file, and failures surface as
        /// exceptions since the result is always true.
        /// </summary>
        public static bool Serialize(BassManagementEQ bassManagementEQ, string fileName)
        {
            // Do we have a directory??
            if (!string.IsNullOrEmpty(Path.GetDirectoryName(fileName)) && !Directory.Exists(Path.GetDirectoryName(fileName)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            }

            // Open for Writing
            XmlSerializer serializer = new XmlSerializer(typeof(BassManagementEQ));
            TextWriter writer = new StreamWriter(fileName);
            serializer.Serialize(writer, bassManagementEQ);
            writer.Close();
            return true;
        }

        /// <summary>
        /// The caller's reference is replaced by a new object; the previous one is left untouched.
        /// </summary>
        public static bool Deserialize(ref BassManagementEQ bassManagementEQ, string fileName)
        {
            // Open for reading
            XmlSerializer serializer = new XmlSerializer(typeof(BassManagementEQ));
            TextReader reader = new StreamReader(fileName);
            bassManagementEQ = (BassManagementEQ)serializer.Deserialize(reader);
            reader.Close();
            return true;
        }

        /// <summary>
        /// Forwards to the two-argument overload with block 1.
        /// </summary>
        public static BassManagementEQ Deserialize(string fileName)
        {
            return Deserialize(fileName, 1);
        }

        public static BassManagementEQ Deserialize(string fileName, int block)
        {
            // Open for reading
            XmlSerializer serializer = new XmlSerializer(typeof(BassManagementEQ));
            TextReader reader = new StreamReader(fileName);
            BassManagementEQ entry = (BassManagementEQ)serializer.Deserialize(reader);
            reader.Close();

            return entry;

        }

        /// <summary>
        /// Each call builds a new array of eight names, so changes made by one receiver do not
        /// reach the next.
        /// </summary>
        private static string[] GetBassManagementEQAddresseNamesHigh()
        {
            string[] bassManagementEQAddressNamesHigh = 
            {
                "MOD_BASS_MANAGEMENT_BASSMANAGEEQ1HIGH_ALG0_STAGE0_B2_ADDR",
                "MOD_BASS_MANAGEMENT_BASSMANAGEEQ2HIGH_ALG0_STAGE0_B2_ADDR",
                "MOD_BASS_MANAGEMENT_BASSMANAGEEQ3HIGH_ALG0_STAGE0_B2_ADDR",
                "MOD_BASS_MANAGEMENT_BASSMANAGEEQ4HIGH_ALG0_STAGE0_B2_ADDR",
                "MOD_BASS_MANAGEMENT_BASSMANAGEEQ5HIGH_ALG0_STAGE0_B2_ADDR",
                "MOD_BASS_MANAGEMENT_BASSMANAGEEQ6HIGH_ALG0_STAGE0_B2_ADDR",
                "MOD_BASS_MANAGEMENT_BASSMANAGEEQ7HIGH_ALG0_STAGE0_B2_ADDR",
                "MOD_BASS_MANAGEMENT_BASSMANAGEEQ8HIGH_ALG0_STAGE0_B2_ADDR"
            };

            return bassManagementEQAddressNamesHigh;
        }

        private static string[] GetBassManagementEQAddresseNamesLow()
        {
            string[] bassManagementEQAddressNamesLow = 
            {
                "MOD_BASS_MANAGEMENT_BASSMANAGEEQ1LOW_ALG0_STAGE0_B2_ADDR",
                "MOD_BASS_MANAGEMENT_BASSMANAGEEQ2LOW_ALG0_STAGE0_B2_ADDR",
                "MOD_BASS_MANAGEMENT_BASSMANAGEEQ3LOW_ALG0_STAGE0_B2_ADDR",
                "MOD_BASS_MANAGEMENT_BASSMANAGEEQ4LOW_ALG0_STAGE0_B2_ADDR",
                "MOD_BASS_MANAGEMENT_BASSMANAGEEQ5LOW_ALG0_STAGE0_B2_ADDR",
                "MOD_BASS_MANAGEMENT_BASSMANAGEEQ6LOW_ALG0_STAGE0_B2_ADDR",
                "MOD_BASS_MANAGEMENT_BASSMANAGEEQ7LOW_ALG0_STAGE0_B2_ADDR",
                "MOD_BASS_MANAGEMENT_BASSMANAGEEQ8LOW_ALG0_STAGE0_B2_ADDR"
            };

            return bassManagementEQAddressNamesLow;
        }

        /// <summary>
        /// Block size passed to both BaseObjects; private fields are not serialized, so it comes
        /// from this initializer on every construction, loading included.
        /// </summary>
        UInt32 _bassManagementEQSize = 10;
        public float Version = 1.0f;
        public string Name = "";
        public string ShortName = new string(' ', 10);

        [XmlIgnore()]
        public string ShortKey
        {
            get
            {
                // Culture-sensitive, e.g. ID 4 and Version 2.0 give "4.2.0".
                return ID + "." + Version.ToString("0.0");
            }
        }

        [XmlIgnore()]
        public string Key
        {
            get
            {
                // Always includes the version with one decimal, e.g. "Flat v1.0", unlike
                // Description.
                return Name + " v" + Version.ToString("0.0");
            }
        }

        [XmlIgnore()]
        public string Description
        {
            get
            {
                // Trimming and upper-casing apply only to the test, so " none " and "Custom" come
                // back unchanged and without a version. Any other name gets one, e.g. "Sub" with
                // 1.5 gives "Sub v1.5". A null Name throws here.
                if (Name.ToUpper().Trim() == "NONE" || Name.ToUpper().Trim() == "CUSTOM")
                {
                    return Name;
                }
                else
                {
                    return Name + " v" + Version.ToString("0.0");
                }
            }
        }

        /// <summary>
        /// Each block is built from the shared size and its own name list, then filled for
        /// channelNumber from paramRam; high is read first.
        /// </summary>
        public BassManagementEQ(int channelNumber, BaseParameterRAM paramRam)
        {
            _bassManagementEQHigh = new BaseObject(_bassManagementEQSize, GetBassManagementEQAddresseNamesHigh());
            _bassManagementEQHigh.ReadData(channelNumber, paramRam);

            _bassManagementEQLow = new BaseObject(_bassManagementEQSize, GetBassManagementEQAddresseNamesLow());
            _bassManagementEQLow.ReadData(channelNumber, paramRam);
        }

        public BassManagementEQ()
        {
        }

        public BaseObject BassManagementEQHigh
        {
            get
            {
                return _bassManagementEQHigh;
            }
            set
            {
                _bassManagementEQHigh = value;
            }
        }

        public BaseObject BassManagementEQLow
        {
            get
            {
                return _bassManagementEQLow;
            }
            set
            {
                _bassManagementEQLow = value;
            }
        }

        /// <summary>
        /// High is at index 0 and low at index 1; entries are null if the blocks were never set.
        /// </summary>
        public List<BaseObject> GetBaseObjectList()
        {
            List<BaseObject> baseObjectList = new List<BaseObject>();

            baseObjectList.Add(_bassManagementEQHigh);
            baseObjectList.Add(_bassManagementEQLow);

            return baseObjectList;
        }

        /// <summary>
        /// High parameters come first, then low, each from its own block for the same channel.
        /// </summary>
        public List<BaseParameter> GetParameterList(int channelNumber)
        {
            List<BaseParameter> parameterList = new List<BaseParameter>();

            parameterList.AddRange(_bassManagementEQHigh.GetParameterList(channelNumber));
            parameterList.AddRange(_bassManagementEQLow.GetParameterList(channelNumber));
            
            return parameterList;
        }

        public bool ReplaceParameterRAM(int channelNumber, ref BaseParameterRAM paramRam)
        {
            // Low is written only if high reports success, because && skips the second call; a
            // false result can leave high written and low unchanged.
            bool returnCode = _bassManagementEQHigh.WriteDataRallarex(channelNumber, ref paramRam);
            returnCode = returnCode && _bassManagementEQLow.WriteDataRallarex(channelNumber, ref paramRam);
            return returnCode;
        }



        #region Compare routines

        /// <summary>
        /// Versions are rounded to one decimal in the invariant culture and parsed as
        /// System.Version, e.g. 1.04 becomes 1.0 and equals 1.0, while 1.1 sorts before 1.5 (minor
        /// 1 against 5). A null other counts as smaller.
        /// </summary>
        public int CompareTo(BassManagementEQ other)
        {
            if (object.ReferenceEquals(other, null))
            {
                return 1;
            }
            System.Version thisMajorVersion = new System.Version(this.Version.ToString("0.0", CultureInfo.InvariantCulture));
            System.Version otherMajorVersion = new System.Version(other.Version.ToString("0.0", CultureInfo.InvariantCulture));
            
            return thisMajorVersion.CompareTo(otherMajorVersion);
        }

        /// <summary>
        /// Identical references, two nulls included, give 0; a null left gives -1, and a null right
        /// gives 1 through CompareTo.
        /// </summary>
        public static int Compare(BassManagementEQ left, BassManagementEQ right)
        {
            if (object.ReferenceEquals(left, right))
            {
                return 0;
            }
            if (object.ReferenceEquals(left, null))
            {
                return -1;
            }

            return left.CompareTo(right);
        }

        /// <summary>
        /// A non-null object of another type raises ArgumentException instead of being compared.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                return 1;
            }
            BassManagementEQ temp = obj as BassManagementEQ;
            if (temp == null)
            {
                throw new ArgumentException("A BassManagementEQ object is required for comparison.", "obj");
            }

            return this.CompareTo(temp);
        }


        /// <summary>
        /// Only the rounded Version decides equality, so a high/low pair with different names or
        /// parameters still equals another of the same version.
        /// </summary>
        public override bool Equals(object obj)
        {
            BassManagementEQ right = obj as BassManagementEQ;
            
            if (object.ReferenceEquals(right, null))
                return false;
            
            return this.CompareTo(right) == 0;

        }

        /// <summary>
        /// Uses the character code of the first character of Version's default text, e.g. 1.0 gives
        /// "1" and 49, and 3.2 gives 51.
        /// </summary>
        public override int GetHashCode()
        {
            char[] temp = this.Version.ToString().ToCharArray();
            return temp[0];
        }


        /// <summary>
        /// Two nulls compare equal; a null left with a non-null right does not.
        /// </summary>
        public static bool operator ==(BassManagementEQ left, BassManagementEQ right)
        {
            if (object.ReferenceEquals(left, null))
                return object.ReferenceEquals(right, null);
            return left.Equals(right);
        }

        public static bool operator !=(BassManagementEQ left, BassManagementEQ right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Both ordering operators route through Compare, so null operands do not throw, and null
        /// &lt; x is true for any non-null x.
        /// </summary>
        public static bool operator <(BassManagementEQ left, BassManagementEQ right)
        {
            return BassManagementEQ.Compare(left, right) < 0;
        }

        public static bool operator >(BassManagementEQ left, BassManagementEQ right)
        {
            return BassManagementEQ.Compare(left, right) > 0;
        }

 
        #endregion
    }
}
