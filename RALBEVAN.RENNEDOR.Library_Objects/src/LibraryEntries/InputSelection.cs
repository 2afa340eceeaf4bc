/*
 * Wraps one block of input-selection parameters as a library entry that can be saved to and loaded
 * from XML and ordered by version. The channel constructor builds a BaseObject from eight address
 * names and reads its values for one channel out of a BaseParameterRAM. ReplaceParameterRAM later
 * writes that same BaseObject back. XmlSerializer persists the public fields and the Selection
 * property, so a loaded entry gets its BaseObject through that setter. Equality, ordering and the
 * comparison operators look only at Version rounded to one decimal place.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;

using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;

namespace RALBEVAN.RENNEDOR.Library_Objects.LibraryEntries
{
    /// <summary>
    /// Fixes the XML root element name and namespace; XmlSerializer rejects a file on reading
    /// unless its root matches both.
    /// </summary>
    [XmlRoot("InputSelection", Namespace="RALBEVAN.RENNEDOR_Library_Creator.LibraryEntries.InputSelection", IsNullable=false)]
    public class InputSelection :  IComparable, IComparable<InputSelection>
    {

        /// <summary>
        /// Null after the parameterless constructor until Selection is set or a file is loaded, and
        /// GetParameterList and ReplaceParameterRAM dereference it.
        /// </summary>
        BaseObject _inputSelection;

        public bool IsLatest;

        public int ID;

        /// <summary>
        /// Creates the target directory first when the path has one that is missing; a bare file
        /// name has an empty directory part and is written to the current directory. The result is
        /// always true, so failures surface only as exceptions.
        /// </summary>
        public static bool Serialize(InputSelection inputSelection, string fileName)
        {
            // Do we have a directory??
            if (!string.IsNullOrEmpty(Path.GetDirectoryName(fileName)) && !Directory.Exists(Path.GetDirectoryName(fileName)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            }

            // Open for Writing
            XmlSerializer serializer = new XmlSerializer(typeof(InputSelection));
            // StreamWriter replaces any existing file of this name.
            TextWriter writer = new StreamWriter(fileName);


            serializer.Serialize(writer, inputSelection);
            writer.Close();

            return true;
        }

        /// <summary>
        /// Replaces the caller's reference with a newly built object rather than filling the
        /// existing one.
        /// </summary>
        public static bool Deserialize(ref InputSelection inputSelection, string fileName)
        {
            // Open for reading
            XmlSerializer serializer = new XmlSerializer(typeof(InputSelection));
            TextReader reader = new StreamReader(fileName);

            inputSelection = (InputSelection)serializer.Deserialize(reader);
            reader.Close();

            return true;
        }

        public static InputSelection Deserialize(string fileName)
        {
            // Open for reading
            XmlSerializer serializer = new XmlSerializer(typeof(InputSelection));
            TextReader reader = new StreamReader(fileName);

            InputSelection entry = (InputSelection)serializer.Deserialize(reader);
            reader.Close();

            return entry;
        }

        [XmlIgnore()]
        public string ShortKey
        {
            get
            {
                // Uses the current culture, e.g. ID 3 and Version 1.0 give "3.1.0", or "3.1,0"
                // where the decimal separator is a comma.
                return ID + "." + Version.ToString("0.0");
            }
        }

        [XmlIgnore()]
        public string Key
        {
            get
            {
                return Description;
            }
        }


        [XmlIgnore()]
        public string Description
        {
            get
            {
                // Default float formatting drops the trailing zero, so Name "Main" with Version
                // 1.0 gives "Main v1"; Key returns this same text.
                return Name + " v" + Version;
            }
        }


        /// <summary>
        /// The eight address names passed with _inputSelectionize to the BaseObject built in the
        /// channel constructor; being private, they are not serialized and come from this
        /// initializer each time.
        /// </summary>
        string[] _inputSelectionAddressNames = new string[] 
            {
                "MOD_INPUTSELECT_NX1_1_ALG0_STAGE0_MONOSWITCHNOSLEW_ADDR",
                "MOD_INPUTSELECT_NX1_1_2_ALG0_STAGE0_MONOSWITCHNOSLEW_ADDR",
                "MOD_INPUTSELECT_NX1_1_3_ALG0_STAGE0_MONOSWITCHNOSLEW_ADDR",
                "MOD_INPUTSELECT_NX1_1_4_ALG0_STAGE0_MONOSWITCHNOSLEW_ADDR",
                "MOD_INPUTSELECT_NX1_1_5_ALG0_STAGE0_MONOSWITCHNOSLEW_ADDR",
                "MOD_INPUTSELECT_NX1_1_6_ALG0_STAGE0_MONOSWITCHNOSLEW_ADDR",
                "MOD_INPUTSELECT_NX1_1_7_ALG0_STAGE0_MONOSWITCHNOSLEW_ADDR",
                "MOD_INPUTSELECT_NX1_1_8_ALG0_STAGE0_MONOSWITCHNOSLEW_ADDR"
            };

        UInt32 _inputSelectionize = 9; 
        public float Version = 1.0f;
        public string Name = "";
        public string ShortName = new string(' ', 5);

        /// <summary>
        /// Reads the current values for channelNumber out of paramRam into a new BaseObject; later
        /// edits reach the RAM only through ReplaceParameterRAM.
        /// </summary>
        public InputSelection(int channelNumber, BaseParameterRAM paramRam)
        {
            _inputSelection = new BaseObject(_inputSelectionize, _inputSelectionAddressNames);
            _inputSelection.ReadData(channelNumber, paramRam);
        }


        /// <summary>
        /// Needed by XmlSerializer, which builds the object this way and then assigns the public
        /// fields and Selection.
        /// </summary>
        public InputSelection()
        {

        }

        public BaseObject Selection
        {
            get
            {
                return _inputSelection;
            }
            set
            {
                _inputSelection = value;
            }
        }

        public List<BaseObject> GetBaseObjectList()
        {
            List<BaseObject> baseObjectList = new List<BaseObject>();

            baseObjectList.Add(_inputSelection);

            return baseObjectList;
        }

        public List<BaseParameter> GetParameterList(int channelNumber)
        {
            return _inputSelection.GetParameterList(channelNumber);
        }

        /// <summary>
        /// Writes the held values back into paramRam for channelNumber and returns whatever
        /// WriteData reports.
        /// </summary>
        public bool ReplaceParameterRAM(int channelNumber, ref BaseParameterRAM paramRam)
        {
            return _inputSelection.WriteData(channelNumber, ref paramRam );
        }

        #region Compare routines

        /// <summary>
        /// Each Version is formatted invariantly with one decimal and parsed as System.Version, so
        /// 2.04 and 2.0 both become 2.0 and compare equal, and 1.5 (major 1, minor 5) sorts after
        /// 1.1. A null other counts as smaller, giving 1.
        /// </summary>
        public int CompareTo(InputSelection other)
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
        /// The same reference, including two nulls, gives 0 and a null left gives -1; a null right
        /// reaches CompareTo and gives 1.
        /// </summary>
        public static int Compare(InputSelection left, InputSelection right)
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

        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                return 1;
            }
            InputSelection temp = obj as InputSelection;
            if (temp == null)
            {
                throw new ArgumentException("A InputSelection object is required for comparison.", "obj");
            }

            return this.CompareTo(temp);
        }


        /// <summary>
        /// Entries with different Name, ID or parameters are still equal when their rounded
        /// versions match.
        /// </summary>
        public override bool Equals(object obj)
        {
            InputSelection right = obj as InputSelection;

            if (object.ReferenceEquals(right, null))
                return false;

            return this.CompareTo(right) == 0;

        }

        /// <summary>
        /// Returns the character code of the first character of the default Version text, e.g. 1.0
        /// gives "1" and 49, and 2.5 gives 50.
        /// </summary>
        public override int GetHashCode()
        {
            char[] temp = this.Version.ToString().ToCharArray();
            return temp[0];
        }


        /// <summary>
        /// Two nulls are equal; a null left with a non-null right is unequal, and Equals decides
        /// the rest.
        /// </summary>
        public static bool operator ==(InputSelection left, InputSelection right)
        {
            if (object.ReferenceEquals(left, null))
                return object.ReferenceEquals(right, null);
            return left.Equals(right);
        }

        public static bool operator !=(InputSelection left, InputSelection right)
        {
            return !(left == right);
        }

        public static bool operator <(InputSelection left, InputSelection right)
        {
            return InputSelection.Compare(left, right) < 0;
        }

        public static bool operator >(InputSelection left, InputSelection right)
        {
            return InputSelection.Compare(left, right) > 0;
        }


        #endregion
    }
}
