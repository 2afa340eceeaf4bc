/*
 * Holds one input-selection library entry: metadata saved to XML (Version, Name, ID and flags)
 * plus a BaseObject built over eight per-channel routing address names. An entry is either read
 * from parameter RAM for one channel by the two-argument constructor or loaded from XML, where the
 * serializer fills Selection through its setter. Unlike Compensation, the loaders do no processing
 * after reading. ReplaceParameterRAM writes the store back through WriteDataRallarex. Ordering and
 * equality depend only on Version rounded to one decimal, and Key is simply Description.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;      

using Console = System.Console;

namespace RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX
{
    /// <summary>
    /// Root name and namespace must match those in stored files for the serializer to accept them.
    /// </summary>
    [XmlRootAttribute("InputSelection", Namespace = "RALBEVAN.RENNEDOR_Library_Creator.LibraryEntriesRALLAREX.InputSelection", IsNullable = false)]
    public class InputSelection : IComparable, IComparable<InputSelection>
    {
        // Some import string Input Selection variables
        private string[] _inputSelectionAddressNames = new String[] { "MOD__ROUTING_ROUTERCH1_MONOMUXSIGMA300NS1INDEX_ADDR",
                                                                     "MOD__ROUTING_ROUTERCH2_MONOMUXSIGMA300NS2INDEX_ADDR",
                                                                     "MOD__ROUTING_ROUTERCH3_MONOMUXSIGMA300NS3INDEX_ADDR",
                                                                     "MOD__ROUTING_ROUTERCH4_MONOMUXSIGMA300NS4INDEX_ADDR",
                                                                     "MOD__ROUTING_ROUTERCH5_MONOMUXSIGMA300NS5INDEX_ADDR",
                                                                     "MOD__ROUTING_ROUTERCH6_MONOMUXSIGMA300NS6INDEX_ADDR",
                                                                     "MOD__ROUTING_ROUTERCH7_MONOMUXSIGMA300NS7INDEX_ADDR",
                                                                     "MOD__ROUTING_ROUTERCH8_MONOMUXSIGMA300NS8INDEX_ADDR"};
        private string _inputSelectionMemoryPageSuffix = "_MEMORYPAGE";

        /// <summary>
        /// The same eight address names without their _ADDR ending.
        /// </summary>
        private string[] _inputSelectionPrefix = new String[] { "MOD__ROUTING_ROUTERCH1_MONOMUXSIGMA300NS1INDEX",
                                                               "MOD__ROUTING_ROUTERCH2_MONOMUXSIGMA300NS2INDEX",
                                                               "MOD__ROUTING_ROUTERCH3_MONOMUXSIGMA300NS3INDEX",
                                                               "MOD__ROUTING_ROUTERCH4_MONOMUXSIGMA300NS4INDEX",
                                                               "MOD__ROUTING_ROUTERCH5_MONOMUXSIGMA300NS5INDEX",
                                                               "MOD__ROUTING_ROUTERCH6_MONOMUXSIGMA300NS6INDEX",
                                                               "MOD__ROUTING_ROUTERCH7_MONOMUXSIGMA300NS7INDEX",
                                                               "MOD__ROUTING_ROUTERCH8_MONOMUXSIGMA300NS8INDEX"};

        /// <summary>
        /// Holds the same eight strings as _inputSelectionAddressNames; the constructor passes only
        /// the latter to BaseObject.
        /// </summary>
        private string[] _inputSelectionAddressNamesParam = new String[] { "MOD__ROUTING_ROUTERCH1_MONOMUXSIGMA300NS1INDEX_ADDR",
                                                                          "MOD__ROUTING_ROUTERCH2_MONOMUXSIGMA300NS2INDEX_ADDR",
                                                                          "MOD__ROUTING_ROUTERCH3_MONOMUXSIGMA300NS3INDEX_ADDR",
                                                                          "MOD__ROUTING_ROUTERCH4_MONOMUXSIGMA300NS4INDEX_ADDR",
                                                                          "MOD__ROUTING_ROUTERCH5_MONOMUXSIGMA300NS5INDEX_ADDR",
                                                                          "MOD__ROUTING_ROUTERCH6_MONOMUXSIGMA300NS6INDEX_ADDR",
                                                                          "MOD__ROUTING_ROUTERCH7_MONOMUXSIGMA300NS7INDEX_ADDR",
                                                                          "MOD__ROUTING_ROUTERCH8_MONOMUXSIGMA300NS8INDEX_ADDR"};

        /// <summary>
        /// Size of one, passed to BaseObject together with the eight names.
        /// </summary>
        private uint _inputSelectionize = 1;
        /// <summary>
        /// Set by the RAM constructor or, on load, through Selection; null after the parameterless
        /// constructor otherwise.
        /// </summary>
        BaseObject _inputSelection;

        /// <summary>
        /// New entries start at 1.1; a loaded file's value replaces it.
        /// </summary>
        public float Version = 1.1f;
        public string Name = "";
        public bool IsLatest = false;
        public string ShortName = new String(' ', 5);
        public int ID = 0;

        /// <summary>
        /// Creates any missing directory named in the path, then overwrites the file with the XML
        /// form; failures throw rather than returning false.
        /// </summary>
        public static bool Serialize(InputSelection inputSelection, String fileName)
        {
            if (!String.IsNullOrEmpty(Path.GetDirectoryName(fileName)) && !Directory.Exists(Path.GetDirectoryName(fileName)))
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));

            XmlSerializer serializer = new XmlSerializer(typeof(InputSelection));
            TextWriter textWriter = new StreamWriter(fileName);
            serializer.Serialize(textWriter, inputSelection);
            textWriter.Close();

            return true;
        }

        /// <summary>
        /// Replaces the caller's reference with the loaded entry; nothing is recomputed or
        /// reassigned after loading.
        /// </summary>
        public static bool Deserialize(ref InputSelection inputSelection, String fileName)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(InputSelection));
            TextReader textReader = new StreamReader(fileName);
            inputSelection = (InputSelection)serializer.Deserialize(textReader);
            textReader.Close();

            return true;
        }

        /// <summary>
        /// Same as the ref overload but returns the entry; an unreadable file or a wrong root
        /// element throws.
        /// </summary>
        public static InputSelection  Deserialize(String fileName)
        {
            InputSelection inputSelection;

            XmlSerializer serializer = new XmlSerializer(typeof(InputSelection));
            TextReader textReader = new StreamReader(fileName);
            inputSelection = (InputSelection)serializer.Deserialize(textReader);
            textReader.Close();

            return inputSelection;
        }

        /// <summary>
        /// Uses the invariant culture: ID 3 with Version 1.1 gives "3.1.1".
        /// </summary>
        [XmlIgnore]
        public string ShortKey
        { get { return ID + "." + Version.ToString("0.0", CultureInfo.InvariantCulture); } }
        /// <summary>
        /// Same text as Description, so entries with equal Name and Version share a Key.
        /// </summary>
        [XmlIgnore]
        public string Key
        { get { return Description; } }
        /// <summary>
        /// Uses the default float text in the current culture: 1.1 gives "Name v1.1" but 1.0 gives
        /// "Name v1", unlike the "0.0" format in ShortKey.
        /// </summary>
        [XmlIgnore]
        public string Description
        { get { return Name + " v" + Version;} }

        /// <summary>
        /// Reads one channel into a store of size 1, passing true as ReadData's third argument,
        /// where Compensation passes only two.
        /// </summary>
        public InputSelection(int channelNumber, BaseParameterRAM paramRam)
        {
            _inputSelection = new BaseObject(_inputSelectionize, _inputSelectionAddressNames);
            _inputSelection.ReadData(channelNumber, paramRam, true);
        }

        /// <summary>
        /// Used by XmlSerializer; Selection stays null until it is set.
        /// </summary>
        public InputSelection()
        {
        }

        /// <summary>
        /// The serializer restores the store from XML through this setter.
        /// </summary>
        public BaseObject Selection
        {
            get { return _inputSelection; }
            set { _inputSelection = value; }
        }

        /// <summary>
        /// Returns a one-element list holding the store, whose element is null when no store is
        /// set.
        /// </summary>
        public List<BaseObject> GetBaseObjectList()
        {
            List<BaseObject> baseObjectList = new List<BaseObject>();

            baseObjectList.Add(_inputSelection);

            return baseObjectList;
        }

        /// <summary>
        /// Delegates to the store for the given channel and throws when no store is set.
        /// </summary>
        public List<BaseParameter> GetParameterList(int channelNumber)
        {
            return _inputSelection.GetParameterList(channelNumber);
        }

        public bool ReplaceParameterRAM(int channelNumber, ref BaseParameterRAM paramRam)
        {
            // Uses WriteDataRallarex rather than the WriteData that Compensation calls, and passes
            // its result straight back.
            return _inputSelection.WriteDataRallarex(channelNumber, ref paramRam);
        }




        ////////////////////////////////////////////////////////////////////////////////
        //                               Compare Stuff 
        ////////////////////////////////////////////////////////////////////////////////

        public int CompareTo(InputSelection other)
        {
            // A null other ranks below this entry.
            if (object.ReferenceEquals(other, null))
            {
                return 1;
            }
            // Each version is rounded to one decimal and compared as a System.Version, so 1.1
            // becomes major 1, minor 1. Entries such as 1.12 and 1.14 both round to "1.1" and
            // compare equal. A negative Version makes the Version constructor throw.
            Version thisVersion = new Version(this.Version.ToString("0.0", CultureInfo.InvariantCulture));
            Version otherVersion = new Version(other.Version.ToString("0.0", CultureInfo.InvariantCulture));

            return thisVersion.CompareTo(otherVersion);
        }

        /// <summary>
        /// Identical references, including two nulls, give 0; a null right with a non-null left
        /// reaches CompareTo and gives 1.
        /// </summary>
        public static int Compare(InputSelection left, InputSelection right)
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
            // A null ranks lowest; any object that is not an InputSelection throws
            // ArgumentException.
            if (obj == null)
                return 1;

            InputSelection other = obj as InputSelection;
            if (other == null)
                throw new ArgumentException("A InputSelection object is required for comparison.", "obj");

            return CompareTo(other);
        }

        // Determines whether two InputSelections have the same version. 
        // Overrides Object.Equals(Object).
        public override bool Equals(object obj)
        {
            // Name and ID are ignored: two Version 1.1 entries with different names are equal.
            InputSelection other = obj as InputSelection;
            if (object.ReferenceEquals(other, null))
                return false;

            return CompareTo(other) == 0;
        }

        // Returns a hash code for the InputSelection.
        // Overrides Object.GetHashCode().
        public override int GetHashCode()
        {
            // 1.1f formats as "1.1", so the hash is the code of '1', which is 49; 1.0 and 1.9 give
            // the same value.
            Char[] cArray = Version.ToString().ToCharArray();
            return (int)cArray[0];
        }

        /// <summary>
        /// Two nulls are equal and one null is not; otherwise Equals compares the rounded versions.
        /// </summary>
        public static bool operator ==(InputSelection left, InputSelection right)
        {
            if (object.ReferenceEquals(left, null))
                return object.ReferenceEquals(right, null);

            return left.Equals(right);
        }
        public static bool operator !=(InputSelection left, InputSelection right)
        { return !(left == right); }
        /// <summary>
        /// Both &lt; and &gt; go through Compare, so a null left is less than any non-null right.
        /// </summary>
        public static bool operator <(InputSelection left, InputSelection right)
        { return Compare(left, right) < 0; }
        public static bool operator >(InputSelection left, InputSelection right)
        { return Compare(left, right) > 0; }
    }
}
