/*
 * Holds one compensation library entry: metadata saved to XML (Version, Name, ID and flags) plus a
 * BaseObject of parameters built over eight channel address names. An entry is either read from
 * parameter RAM for one channel by the two-argument constructor or loaded from XML. When loaded,
 * the serializer's parameterless constructor leaves the Eq pair null until InitEqs runs over the
 * CompensationEQ the serializer has set. The block-taking Deserialize then swaps in one of four
 * address-name lists, so the same stored parameters can be written back to different address sets
 * through ReplaceParameterRAM. Ordering and equality look only at Version, rounded to one decimal.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;      

namespace RALBEVAN.RENNEDOR.Library_Objects.LibraryEntries
{
    /// <summary>
    /// The root element name and namespace must match those in stored files, since XmlSerializer
    /// rejects a document whose root element differs.
    /// </summary>
    [XmlRootAttribute("Compensation", Namespace = "RALBEVAN.RENNEDOR_Library_Creator.LibraryEntries.Compensation", IsNullable = false)]
    public class Compensation : IComparable, IComparable<Compensation>
    {
        /// <summary>
        /// Channel 1 to 8 address names, identical to the block 0 list; the RAM-reading constructor
        /// hands them to BaseObject.
        /// </summary>
        private string[] _compensationEQAddresseNames = new String[] { "MOD_COMPENSATIONEQ_PARAMEQCH1_ALG0_STAGE0_B0_ADDR",
                                                                      "MOD_COMPENSATIONEQ_PARAMEQCH2_ALG0_STAGE0_B0_ADDR",
                                                                      "MOD_COMPENSATIONEQ_PARAMEQCH3_ALG0_STAGE0_B0_ADDR",
                                                                      "MOD_COMPENSATIONEQ_PARAMEQCH4_ALG0_STAGE0_B0_ADDR",
                                                                      "MOD_COMPENSATIONEQ_PARAMEQCH5_ALG0_STAGE0_B0_ADDR",
                                                                      "MOD_COMPENSATIONEQ_PARAMEQCH6_ALG0_STAGE0_B0_ADDR",
                                                                      "MOD_COMPENSATIONEQ_PARAMEQCH7_ALG0_STAGE0_B0_ADDR",
                                                                      "MOD_COMPENSATIONEQ_PARAMEQCH8_ALG0_STAGE0_B0_ADDR"};

        /// <summary>
        /// Size passed to the BaseObject constructor together with the eight names when reading
        /// from RAM.
        /// </summary>
        private uint _compensationEQSize = 10;


        /// <summary>
        /// Shared parameter store: both Eq objects are built over it by ref, and XML serialization
        /// reaches it through the CompensationEQ property.
        /// </summary>
        BaseObject _compensationEQ;

        /// <summary>
        /// Public fields are written to XML as elements; Version also decides ordering, equality
        /// and the hash code.
        /// </summary>
        public float Version = 1.0f;
        public string Name = "";
        public bool IsLatest = false;
        /// <summary>
        /// Ten spaces by default; a loaded file's value replaces it.
        /// </summary>
        public string ShortName = new String(' ', 10);
        public int ID = 0;

        /// <summary>
        /// Built with indices 1 and 2 by InitEqs or the RAM constructor; null after the
        /// parameterless constructor until InitEqs runs.
        /// </summary>
        Eq _eQ1;
        Eq _eQ2;


        /// <summary>
        /// Creates the directory when the path names one that does not exist (a bare file name has
        /// an empty directory part and skips this), then writes the XML, overwriting any existing
        /// file. Failures throw; the method returns true whenever it completes.
        /// </summary>
        public static bool Serialize(Compensation compensation, String fileName)
        {
            if (!String.IsNullOrEmpty(Path.GetDirectoryName(fileName)) && !Directory.Exists(Path.GetDirectoryName(fileName)))
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));

            XmlSerializer serializer = new XmlSerializer(typeof(Compensation));
            TextWriter textWriter = new StreamWriter(fileName);

            serializer.Serialize(textWriter, compensation);
            textWriter.Close();

            return true;
        }

        /// <summary>
        /// Replaces the caller's reference with the freshly read entry and rebuilds its Eq pair;
        /// unlike the block overload, it assigns no ChannelAddressName.
        /// </summary>
        public static bool Deserialize(ref Compensation compensation, String fileName)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Compensation));
            TextReader textReader = new StreamReader(fileName);

            compensation = (Compensation)serializer.Deserialize(textReader);
            // The serializer builds the object through the parameterless constructor, so _eQ1 and
            // _eQ2 stay null until this call, which relies on CompensationEQ having been set from
            // the file.
            compensation.InitEqs();

            textReader.Close();

            return true;
        }

        /// <summary>
        /// Defaults to block 1, so the result carries the INSTALLEREQS stage 0 names rather than
        /// the COMPENSATIONEQ ones.
        /// </summary>
        public static Compensation Deserialize(String fileName)
        {
            return Deserialize(fileName, 1);
        }

        /// <summary>
        /// Loads an entry and points its store at one of four address-name sets chosen by block;
        /// the file itself is not changed.
        /// </summary>
        public static Compensation Deserialize(String fileName, int block)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Compensation));
            TextReader textReader = new StreamReader(fileName);

            Compensation compensation = (Compensation)serializer.Deserialize(textReader);

            // Block 0 names are assigned first, so a block outside 0 to 3 ends with these; if the
            // file held no CompensationEQ, this line throws.
            compensation.CompensationEQ.ChannelAddressName = GetCompensationEQAddresseNames0();
            compensation.InitEqs();

            textReader.Close();

            // The list is picked after InitEqs. For example, block 2 gives the INSTALLEREQS STAGE2
            // names for channels 1 to 8, while block 7 matches no case and keeps the block 0 names
            // set above.
            switch (block)
            {
               case 0:
                    compensation.CompensationEQ.ChannelAddressName = GetCompensationEQAddresseNames0();
                    break;
                case 1:
                    compensation.CompensationEQ.ChannelAddressName = GetCompensationEQAddresseNames1();
                    break;
                case 2:
                    compensation.CompensationEQ.ChannelAddressName = GetCompensationEQAddresseNames2();
                    break;
                case 3:
                    compensation.CompensationEQ.ChannelAddressName = GetCompensationEQAddresseNames3();
                    break;
            }

            return compensation;
        }

        /// <summary>
        /// Each of the four getters builds a new eight-element array per call, one name per channel
        /// 1 to 8, so a caller that changes the result affects no other entry.
        /// </summary>
        private static string[] GetCompensationEQAddresseNames0()
        {
            string[] compensationEQAddresseNames = new String[] { "MOD_COMPENSATIONEQ_PARAMEQCH1_ALG0_STAGE0_B0_ADDR",
                                                                  "MOD_COMPENSATIONEQ_PARAMEQCH2_ALG0_STAGE0_B0_ADDR",
                                                                  "MOD_COMPENSATIONEQ_PARAMEQCH3_ALG0_STAGE0_B0_ADDR",
                                                                  "MOD_COMPENSATIONEQ_PARAMEQCH4_ALG0_STAGE0_B0_ADDR",
                                                                  "MOD_COMPENSATIONEQ_PARAMEQCH5_ALG0_STAGE0_B0_ADDR",
                                                                  "MOD_COMPENSATIONEQ_PARAMEQCH6_ALG0_STAGE0_B0_ADDR",
                                                                  "MOD_COMPENSATIONEQ_PARAMEQCH7_ALG0_STAGE0_B0_ADDR",
                                                                  "MOD_COMPENSATIONEQ_PARAMEQCH8_ALG0_STAGE0_B0_ADDR"};
            return compensationEQAddresseNames;
        }

        /// <summary>
        /// Same channel layout under INSTALLEREQS at stage 0; the one-argument Deserialize uses
        /// this list.
        /// </summary>
        private static string[] GetCompensationEQAddresseNames1()
        {
            string[] compensationEQAddresseNames = new String[] { "MOD_INSTALLEREQS_PARAMEQCH1_ALG0_STAGE0_B0_ADDR",
                                                                  "MOD_INSTALLEREQS_PARAMEQCH2_ALG0_STAGE0_B0_ADDR",
                                                                  "MOD_INSTALLEREQS_PARAMEQCH3_ALG0_STAGE0_B0_ADDR",
                                                                  "MOD_INSTALLEREQS_PARAMEQCH4_ALG0_STAGE0_B0_ADDR",
                                                                  "MOD_INSTALLEREQS_PARAMEQCH5_ALG0_STAGE0_B0_ADDR",
                                                                  "MOD_INSTALLEREQS_PARAMEQCH6_ALG0_STAGE0_B0_ADDR",
                                                                  "MOD_INSTALLEREQS_PARAMEQCH7_ALG0_STAGE0_B0_ADDR",
                                                                  "MOD_INSTALLEREQS_PARAMEQCH8_ALG0_STAGE0_B0_ADDR"};
            return compensationEQAddresseNames;
        }

        /// <summary>
        /// INSTALLEREQS names at stage 2, chosen by block 2.
        /// </summary>
        private static string[] GetCompensationEQAddresseNames2()
        {
            string[] compensationEQAddresseNames = new String[] { "MOD_INSTALLEREQS_PARAMEQCH1_ALG0_STAGE2_B0_ADDR",
                                                                  "MOD_INSTALLEREQS_PARAMEQCH2_ALG0_STAGE2_B0_ADDR",
                                                                  "MOD_INSTALLEREQS_PARAMEQCH3_ALG0_STAGE2_B0_ADDR",
                                                                  "MOD_INSTALLEREQS_PARAMEQCH4_ALG0_STAGE2_B0_ADDR",
                                                                  "MOD_INSTALLEREQS_PARAMEQCH5_ALG0_STAGE2_B0_ADDR",
                                                                  "MOD_INSTALLEREQS_PARAMEQCH6_ALG0_STAGE2_B0_ADDR",
                                                                  "MOD_INSTALLEREQS_PARAMEQCH7_ALG0_STAGE2_B0_ADDR",
                                                                  "MOD_INSTALLEREQS_PARAMEQCH8_ALG0_STAGE2_B0_ADDR"};
            return compensationEQAddresseNames;
        }

        /// <summary>
        /// INSTALLEREQS names at stage 4, chosen by block 3.
        /// </summary>
        private static string[] GetCompensationEQAddresseNames3()
        {
            string[] compensationEQAddresseNames = new String[] { "MOD_INSTALLEREQS_PARAMEQCH1_ALG0_STAGE4_B0_ADDR",
                                                                  "MOD_INSTALLEREQS_PARAMEQCH2_ALG0_STAGE4_B0_ADDR",
                                                                  "MOD_INSTALLEREQS_PARAMEQCH3_ALG0_STAGE4_B0_ADDR",
                                                                  "MOD_INSTALLEREQS_PARAMEQCH4_ALG0_STAGE4_B0_ADDR",
                                                                  "MOD_INSTALLEREQS_PARAMEQCH5_ALG0_STAGE4_B0_ADDR",
                                                                  "MOD_INSTALLEREQS_PARAMEQCH6_ALG0_STAGE4_B0_ADDR",
                                                                  "MOD_INSTALLEREQS_PARAMEQCH7_ALG0_STAGE4_B0_ADDR",
                                                                  "MOD_INSTALLEREQS_PARAMEQCH8_ALG0_STAGE4_B0_ADDR"};
            return compensationEQAddresseNames;
        }

        /// <summary>
        /// Formats with the current culture: ID 7 with Version 1.0 gives "7.1.0" where the decimal
        /// separator is a point and "7.1,0" where it is a comma. XmlIgnore keeps these computed
        /// keys out of the file.
        /// </summary>
        [XmlIgnore]
        public string ShortKey
        { get { return ID + "." +  Version.ToString("0.0"); } }
        /// <summary>
        /// Name plus version to one decimal; for example, Name "Flat" with Version 1.0 gives "Flat
        /// v1.0".
        /// </summary>
        [XmlIgnore]
        public string Key
        { get { return Name + " v" + Version.ToString("0.0"); } }
        [XmlIgnore]
        public string Description
        { 
            get 
            {
                // NONE and CUSTOM are matched after upper-casing and trimming, but Name is
                // returned untrimmed, so " custom " comes back as " custom " with no version
                // suffix.
                if (Name.ToUpper().Trim() == "NONE" || Name.ToUpper().Trim() == "CUSTOM")
                {
                    return Name;
                }
                return Name + " v" + Version.ToString("0.0"); 
            } 
        }

        /// <summary>
        /// Call again after assigning CompensationEQ, since each Eq is constructed over whatever
        /// _compensationEQ holds at that moment.
        /// </summary>
        public void InitEqs()
        {
            _eQ1 = new Eq(ref _compensationEQ, 1);
            _eQ2 = new Eq(ref _compensationEQ, 2);
        }

        /// <summary>
        /// Reads one channel from paramRam into a new store of size 10 using the block 0 names. The
        /// Eq pair is built last so it is constructed over the store just read.
        /// </summary>
        public Compensation(int channelNumber, BaseParameterRAM paramRam)
        {
            _compensationEQ = new BaseObject(_compensationEQSize, _compensationEQAddresseNames);
            _compensationEQ.ReadData(channelNumber, paramRam);

            _eQ1 = new Eq(ref _compensationEQ, 1);
            _eQ2 = new Eq(ref _compensationEQ, 2);
        }

        public Eq EQ1
        {
            get { return _eQ1; }
        }

        public Eq EQ2
        {
            get {return _eQ2; }
        }

        /// <summary>
        /// Used by XmlSerializer; leaves the store and the Eq pair null, so InitEqs must follow
        /// once CompensationEQ is set.
        /// </summary>
        public Compensation()
        {
        }

        /// <summary>
        /// The serializer restores the store through this setter; assigning here does not rebuild
        /// EQ1 and EQ2.
        /// </summary>
        public BaseObject CompensationEQ
        {
            get { return _compensationEQ; }
            set { _compensationEQ = value; }
        }

        /// <summary>
        /// Wraps the single store in a new list; the element is null for an instance from the
        /// parameterless constructor with no store assigned.
        /// </summary>
        public List<BaseObject> GetBaseObjectList()
        {
            List<BaseObject> baseObjectList = new List<BaseObject>();

            baseObjectList.Add(_compensationEQ);

            return baseObjectList;
        }

        /// <summary>
        /// Delegates to the store for the given channel and throws when no store is set.
        /// </summary>
        public List<BaseParameter> GetParameterList(int channelNumber)
        {
            return _compensationEQ.GetParameterList(channelNumber);
        }

        /// <summary>
        /// Writes through WriteData, whereas InputSelection writes through WriteDataRallarex.
        /// </summary>
        public bool ReplaceParameterRAM(int channelNumber, ref BaseParameterRAM paramRam)
        {
            return _compensationEQ.WriteData(channelNumber, ref paramRam);
        }


        ////////////////////////////////////////////////////////////////////////////////
        //                               Compare Stuff 
        ////////////////////////////////////////////////////////////////////////////////

        public int CompareTo(Compensation other)
        {
            // A null other ranks below this entry.
            if (object.ReferenceEquals(other, null))
            {
                return 1;
            }
            // Each version is rounded to one decimal and compared as a System.Version, so 1.0 and
            // 1.04 compare equal. A negative Version throws.
            Version thisVersion = new Version(this.Version.ToString("0.0", CultureInfo.InvariantCulture));
            Version otherVersion = new Version(other.Version.ToString("0.0", CultureInfo.InvariantCulture));

            return thisVersion.CompareTo(otherVersion);
        }

        /// <summary>
        /// Identical references, including two nulls, give 0; a null right with a non-null left
        /// reaches CompareTo and gives 1.
        /// </summary>
        public static int Compare(Compensation left, Compensation right)
        {
            if (object.ReferenceEquals(left, right))
                return 0;

            // Other's value is considered greater.
            if (object.ReferenceEquals(left, null))
                return -1;

            return left.CompareTo(right);
        }

        // IComparable
        public int CompareTo(object obj)
        {
            // A null ranks lowest; any object that is not a Compensation throws ArgumentException.
            if (obj == null)
                return 1;

            Compensation other = obj as Compensation;
            if (other == null)
                throw new ArgumentException("A Compensation object is required for comparison.", "obj");
            
            return CompareTo(other);
        }

        // Determines whether two Compensations have the same version. 
        // Overrides Object.Equals(Object).
        public override bool Equals(object obj)
        {
            // Name and ID play no part: two entries with different names but Version 1.2 each are
            // equal.
            Compensation other = obj as Compensation;
            if (object.ReferenceEquals(other, null))
                return false;

            return CompareTo(other) == 0;
        }

        // Returns a hash code for the Compensation.
        // Overrides Object.GetHashCode().
        public override int GetHashCode()
        {
            // Uses the character code of the first character of the default float text: 1.0f
            // formats as "1" and hashes to 49, and 1.5 hashes to 49 as well.
            Char[] cArray = Version.ToString().ToCharArray();
            return (int)cArray[0];

        }


        /// <summary>
        /// Two nulls are equal and one null is unequal; otherwise Equals compares the rounded
        /// versions.
        /// </summary>
        public static bool operator ==(Compensation left, Compensation right)
        {
            if (object.ReferenceEquals(left, null))
                return object.ReferenceEquals(right, null);

            return left.Equals(right);
        }
        public static bool operator !=(Compensation left, Compensation right)
        { return !(left == right); }
        /// <summary>
        /// Both &lt; and &gt; go through Compare, so a null left is less than any non-null right.
        /// </summary>
        public static bool operator <(Compensation left, Compensation right)
        { return Compare(left, right) < 0; }
        public static bool operator >(Compensation left, Compensation right)
        { return Compare(left, right) > 0; }
    }
}
