/*
 * Models one compensation library entry as a single BaseObject parameter block, with two
 * EqualizerBiquad views (EQ1 and EQ2) built over that block. Entries are saved and loaded as XML
 * with XmlSerializer, which only writes public fields and settable properties, so the private EQ
 * views are not stored. Every load path therefore calls InitEqs to rebuild them. The block
 * overload of Deserialize also rewrites the block's address names to the stage for the chosen
 * block. Ordering, equality and the comparison operators all depend on Version alone; Name and ID
 * play no part.
 */
namespace RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX
{
    using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;
    using RALBEVAN.RENNEDOR.Library_Objects.LibraryEntries;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Xml;
    using System.Xml.Serialization;

    [XmlRoot("Compensation", Namespace = "RALBEVAN.RENNEDOR_Library_Creator.LibraryEntriesRALLAREX.Compensation", IsNullable = false)]
    public class Compensation : IComparable, IComparable<Compensation>
    {
        /// <summary>
        /// The shared parameter block. The EQ views are built from it, and the setter of
        /// CompensationEQ does not rebuild them, so call InitEqs after replacing it.
        /// </summary>
        private BaseObject _compensationEQ;
        private EqualizerBiquad _eQ1;
        private EqualizerBiquad _eQ2;
        /// <summary>
        /// These are public fields, so XmlSerializer writes them and reads them back; they default
        /// to "None".
        /// </summary>
        public string FilterTypeEQ1 = "None";
        public string FilterParametersEQ1 = "None";
        public string FilterTypeEQ2 = "None";
        public string FilterParametersEQ2 = "None";
        /// <summary>
        /// Address names for the block built by the RAM-reading constructor; they match the STAGE0
        /// list from GetCompensationEQAddresseNames0.
        /// </summary>
        private string[] _compensationEQAddresseNames =
            {
                "MOD_INSTALLER_CONTROLS_INSTALLEREQ1_ALG0_STAGE0_B2_ADDR",
                "MOD_INSTALLER_CONTROLS_INSTALLEREQ2_ALG0_STAGE0_B2_ADDR",
                "MOD_INSTALLER_CONTROLS_INSTALLEREQ3_ALG0_STAGE0_B2_ADDR",
                "MOD_INSTALLER_CONTROLS_INSTALLEREQ4_ALG0_STAGE0_B2_ADDR",
                "MOD_INSTALLER_CONTROLS_INSTALLEREQ5_ALG0_STAGE0_B2_ADDR",
                "MOD_INSTALLER_CONTROLS_INSTALLEREQ6_ALG0_STAGE0_B2_ADDR",
                "MOD_INSTALLER_CONTROLS_INSTALLEREQ7_ALG0_STAGE0_B2_ADDR",
                "MOD_INSTALLER_CONTROLS_INSTALLEREQ8_ALG0_STAGE0_B2_ADDR",
            };

        /// <summary>
        /// The value count passed to BaseObject together with the eight address names above.
        /// </summary>
        private uint _compensationEQSize = 10;

        /// <summary>
        /// Creates the target directory first when the path has one, so "out/c.xml" creates "out",
        /// while a bare "c.xml" is written to the current directory. The method returns true
        /// whenever it completes; failures surface as exceptions instead.
        /// </summary>
        public static bool Serialize(Compensation compensation, string fileName)
        {
            if (!string.IsNullOrEmpty(Path.GetDirectoryName(fileName)) && !Directory.Exists(Path.GetDirectoryName(fileName)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            }

            var _serializer = new XmlSerializer(typeof(Compensation));
            TextWriter _textWriter = new StreamWriter(fileName);

            _serializer.Serialize(_textWriter, compensation);
            _textWriter.Close();

            return true;
        }
        
        /// <summary>
        /// Replaces the caller's reference with the loaded object and rebuilds its EQ views. Unlike
        /// the block overload, it keeps whatever address names were stored in the file.
        /// </summary>
        public static bool Deserialize(ref Compensation compensation, string fileName)
        {
            var _serializer = new XmlSerializer(typeof(Compensation));
            TextReader _textReader = new StreamReader(fileName);
            // DTDs are ignored and no resolver is set, so the reader does not fetch external
            // entities.
            var _xmlReader = XmlReader.Create(_textReader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null });

            compensation = (Compensation)_serializer.Deserialize(_xmlReader);
            compensation.InitEqs();


            _textReader.Close();

            return true;
        }

        /// <summary>
        /// Defaults to block 1, which selects the STAGE2 address names.
        /// </summary>
        public static Compensation Deserialize(string fileName)
        {
            int block = 1;
            return Compensation.Deserialize(fileName, block);
        }

        /// <summary>
        /// Loads the entry, sets the STAGE0 names, runs InitEqs, and then overwrites the names for
        /// the block: 1 gives STAGE2, 2 gives STAGE4, 3 gives STAGE6 and 4 gives STAGE8. Any other
        /// block number keeps STAGE0.
        /// </summary>
        public static Compensation Deserialize(string fileName, int block)
        {
            var _serializer = new XmlSerializer(typeof(Compensation));
            TextReader _textReader = new StreamReader(fileName);
            var _xmlReader = XmlReader.Create(_textReader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null });
            Compensation compensation = null;

            compensation = (Compensation)_serializer.Deserialize(_xmlReader);
            // The file must contain a CompensationEQ element, because the parameterless
            // constructor leaves the block null and this line would then throw.
            compensation.CompensationEQ.ChannelAddressName = Compensation.GetCompensationEQAddresseNames0();
            compensation.InitEqs();

            _textReader.Close();

            switch (block)
            {
                case 1:
                    compensation.CompensationEQ.ChannelAddressName = Compensation.GetCompensationEQAddresseNames1();
                    break;
                case 2:
                    compensation.CompensationEQ.ChannelAddressName = Compensation.GetCompensationEQAddresseNames2();
                    break;
                case 3:
                    compensation.CompensationEQ.ChannelAddressName = Compensation.GetCompensationEQAddresseNames3();
                    break;
                case 4:
                    compensation.CompensationEQ.ChannelAddressName = Compensation.GetCompensationEQAddresseNames4();
                    break;
            }

            return compensation;

        }
        /// <summary>
        /// Each call returns a new array, so objects given these names never share one array
        /// instance.
        /// </summary>
        private static string[] GetCompensationEQAddresseNames0()
        {
            var _compensationEQAddresseNames =
               new string[]
                        {
                            "MOD_INSTALLER_CONTROLS_INSTALLEREQ1_ALG0_STAGE0_B2_ADDR",
                            "MOD_INSTALLER_CONTROLS_INSTALLEREQ2_ALG0_STAGE0_B2_ADDR",
                            "MOD_INSTALLER_CONTROLS_INSTALLEREQ3_ALG0_STAGE0_B2_ADDR",
                            "MOD_INSTALLER_CONTROLS_INSTALLEREQ4_ALG0_STAGE0_B2_ADDR",
                            "MOD_INSTALLER_CONTROLS_INSTALLEREQ5_ALG0_STAGE0_B2_ADDR",
                            "MOD_INSTALLER_CONTROLS_INSTALLEREQ6_ALG0_STAGE0_B2_ADDR",
                            "MOD_INSTALLER_CONTROLS_INSTALLEREQ7_ALG0_STAGE0_B2_ADDR",
                            "MOD_INSTALLER_CONTROLS_INSTALLEREQ8_ALG0_STAGE0_B2_ADDR",
                        };
            return _compensationEQAddresseNames;
        }

        /// <summary>
        /// Used for block 1; these are the same eight EQ names at STAGE2.
        /// </summary>
        private static string[] GetCompensationEQAddresseNames1()
        {
            var _compensationEQAddresseNames =
                new string[]
                        {
                            "MOD_INSTALLER_CONTROLS_INSTALLEREQ1_ALG0_STAGE2_B2_ADDR",
                            "MOD_INSTALLER_CONTROLS_INSTALLEREQ2_ALG0_STAGE2_B2_ADDR",
                            "MOD_INSTALLER_CONTROLS_INSTALLEREQ3_ALG0_STAGE2_B2_ADDR",
                            "MOD_INSTALLER_CONTROLS_INSTALLEREQ4_ALG0_STAGE2_B2_ADDR",
                            "MOD_INSTALLER_CONTROLS_INSTALLEREQ5_ALG0_STAGE2_B2_ADDR",
                            "MOD_INSTALLER_CONTROLS_INSTALLEREQ6_ALG0_STAGE2_B2_ADDR",
                            "MOD_INSTALLER_CONTROLS_INSTALLEREQ7_ALG0_STAGE2_B2_ADDR",
                            "MOD_INSTALLER_CONTROLS_INSTALLEREQ8_ALG0_STAGE2_B2_ADDR",
                        };
            return _compensationEQAddresseNames;
        }

        /// <summary>
        /// Used for block 2; the names are at STAGE4.
        /// </summary>
        private static string[] GetCompensationEQAddresseNames2()
        {
            var _compensationEQAddresseNames =
                new string[]
                        {
                            "MOD_INSTALLER_CONTROLS_INSTALLEREQ1_ALG0_STAGE4_B2_ADDR",
                            "MOD_INSTALLER_CONTROLS_INSTALLEREQ2_ALG0_STAGE4_B2_ADDR",
                            "MOD_INSTALLER_CONTROLS_INSTALLEREQ3_ALG0_STAGE4_B2_ADDR",
                            "MOD_INSTALLER_CONTROLS_INSTALLEREQ4_ALG0_STAGE4_B2_ADDR",
                            "MOD_INSTALLER_CONTROLS_INSTALLEREQ5_ALG0_STAGE4_B2_ADDR",
                            "MOD_INSTALLER_CONTROLS_INSTALLEREQ6_ALG0_STAGE4_B2_ADDR",
                            "MOD_INSTALLER_CONTROLS_INSTALLEREQ7_ALG0_STAGE4_B2_ADDR",
                            "MOD_INSTALLER_CONTROLS_INSTALLEREQ8_ALG0_STAGE4_B2_ADDR",
                        };
            return _compensationEQAddresseNames;
        }

        /// <summary>
        /// Used for block 3; the names are at STAGE6.
        /// </summary>
        private static string[] GetCompensationEQAddresseNames3()
        {
            var _compensationEQAddresseNames =
                new string[]
                        {
                            "MOD_INSTALLER_CONTROLS_INSTALLEREQ1_ALG0_STAGE6_B2_ADDR",
                            "MOD_INSTALLER_CONTROLS_INSTALLEREQ2_ALG0_STAGE6_B2_ADDR",
                            "MOD_INSTALLER_CONTROLS_INSTALLEREQ3_ALG0_STAGE6_B2_ADDR",
                            "MOD_INSTALLER_CONTROLS_INSTALLEREQ4_ALG0_STAGE6_B2_ADDR",
                            "MOD_INSTALLER_CONTROLS_INSTALLEREQ5_ALG0_STAGE6_B2_ADDR",
                            "MOD_INSTALLER_CONTROLS_INSTALLEREQ6_ALG0_STAGE6_B2_ADDR",
                            "MOD_INSTALLER_CONTROLS_INSTALLEREQ7_ALG0_STAGE6_B2_ADDR",
                            "MOD_INSTALLER_CONTROLS_INSTALLEREQ8_ALG0_STAGE6_B2_ADDR",
                        };
            return _compensationEQAddresseNames;
        }

        /// <summary>
        /// Used for block 4; the names are at STAGE8.
        /// </summary>
        private static string[] GetCompensationEQAddresseNames4()
        {
            var _compensationEQAddresseNames =
               new string[]
                        {
                            "MOD_INSTALLER_CONTROLS_INSTALLEREQ1_ALG0_STAGE8_B2_ADDR",
                            "MOD_INSTALLER_CONTROLS_INSTALLEREQ2_ALG0_STAGE8_B2_ADDR",
                            "MOD_INSTALLER_CONTROLS_INSTALLEREQ3_ALG0_STAGE8_B2_ADDR",
                            "MOD_INSTALLER_CONTROLS_INSTALLEREQ4_ALG0_STAGE8_B2_ADDR",
                            "MOD_INSTALLER_CONTROLS_INSTALLEREQ5_ALG0_STAGE8_B2_ADDR",
                            "MOD_INSTALLER_CONTROLS_INSTALLEREQ6_ALG0_STAGE8_B2_ADDR",
                            "MOD_INSTALLER_CONTROLS_INSTALLEREQ7_ALG0_STAGE8_B2_ADDR",
                            "MOD_INSTALLER_CONTROLS_INSTALLEREQ8_ALG0_STAGE8_B2_ADDR",
                        };
            return _compensationEQAddresseNames;
        }

        [XmlIgnore]
        public string ShortKey
        {
            get
            {
                // Version is formatted with the invariant culture, so ID 7 with version 1.5 gives
                // "7.1.5".
                return ID + "." + Version.ToString("0.0", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// This uses the current culture, unlike ShortKey, so version 1.5 shows as "v1,5" under a
        /// culture with a comma decimal separator.
        /// </summary>
        [XmlIgnore]
        public string Key
        {
            get
            {
                return Name + " v" + Version.ToString("0.0");
            }
        }

        /// <summary>
        /// Names such as " none" or "Custom" match after trimming and upper-casing and are returned
        /// as stored, without a version. All other names get the same suffix as Key.
        /// </summary>
        [XmlIgnore]
        public string Description
        {
            get
            {
                if (Name.ToUpper().Trim() == "NONE" || Name.ToUpper().Trim() == "CUSTOM")
                {
                    return this.Name;
                }
                
                return this.Name + " v" + Version.ToString("0.0");
            }
        }

        /// <summary>
        /// Builds EQ1 as index 1 and EQ2 as index 2 over the same block. Call it after the block is
        /// set; until then, objects made with the parameterless constructor have null EQ views.
        /// </summary>
        public void InitEqs()
        {
            _eQ1 = new EqualizerBiquad(ref _compensationEQ, 1);
            _eQ2 = new EqualizerBiquad(ref _compensationEQ, 2);
        }


        /// <summary>
        /// Drives every comparison and equality check; it is formatted to one decimal place before
        /// it is compared.
        /// </summary>
        public float Version = 1.0F;
        public string Name = "";
        /// <summary>
        /// Defaults to ten spaces.
        /// </summary>
        public string ShortName = new String(' ', 10);
        public bool IsLatest;
        /// <summary>
        /// Forms the first part of ShortKey.
        /// </summary>
        public int ID;


        /// <summary>
        /// Creates the block with the STAGE0 names, fills it from the given channel's RAM data, and
        /// then builds the EQ views. Name stays empty and Version stays 1.0.
        /// </summary>
        public Compensation(int channelNumber, BaseParameterRAM paramRam)
        {
            this._compensationEQ = new BaseObject(this._compensationEQSize, this._compensationEQAddresseNames);

            _compensationEQ.ReadData(channelNumber, paramRam);
            _eQ1 = new EqualizerBiquad(ref _compensationEQ, 1);
            _eQ2 = new EqualizerBiquad(ref _compensationEQ, 2);
        }


        /// <summary>
        /// Copies the metadata from the LibraryEntries entry and raises the version by 0.1, so 1.0
        /// becomes 1.1 once formatted. The block comes from the first element of the source's base
        /// object list.
        /// </summary>
        public Compensation(RALBEVAN.RENNEDOR.Library_Objects.LibraryEntries.Compensation proComp)
        {
            this.Name = proComp.Name;
            this.ShortName = proComp.ShortName;
            this.Version = proComp.Version + 0.1F;
            this.ID = proComp.ID;
            this.IsLatest = proComp.IsLatest;

            this._compensationEQ = new BaseObject(proComp.GetBaseObjectList()[0]);
            this.InitEqs();
        }
        /// <summary>
        /// This property is get-only, so XmlSerializer does not store it; InitEqs recreates it
        /// after loading.
        /// </summary>
        public EqualizerBiquad EQ1
        {
            get
            {
                return this._eQ1;
            }
        }

        public EqualizerBiquad EQ2
        {
            get
            {
                return this._eQ2;
            }
        }

        /// <summary>
        /// XmlSerializer needs this constructor. It leaves the block and both EQ views null until
        /// deserialization and InitEqs fill them.
        /// </summary>
        public Compensation()
        {
        }


        /// <summary>
        /// This public settable property is the block content that XmlSerializer writes and reads.
        /// </summary>
        public BaseObject CompensationEQ
        {
            get
            {
                return _compensationEQ;
            }
            set
            {
                _compensationEQ = value;
            }
        }

        #region GenericMethodes
        /// <summary>
        /// Returns a new one-element list holding the block itself.
        /// </summary>
        public List<BaseObject> GetBaseObjectList()
        {
            var _baseObjectList = new List<BaseObject>();

            _baseObjectList.Add(this._compensationEQ);

            return _baseObjectList;
        }

        /// <summary>
        /// Delegates to the block, which builds the parameter list for the given channel.
        /// </summary>
        public List<BaseParameter> GetParameterList(int channelNumber)
        {
            return _compensationEQ.GetParameterList(channelNumber);
        }

        /// <summary>
        /// Writes the block into the given channel's slot of paramRam through WriteDataRallarex.
        /// </summary>
        public bool ReplaceParameterRAM(int channelNumber, ref BaseParameterRAM paramRam)
        {
            // The result passes through WriteDataRallarex's success value.
            if (_compensationEQ.WriteDataRallarex(channelNumber, ref paramRam))
            { return true; }

            return false;
        }
        #endregion GenericMethodes

        /// <summary>
        /// A null argument sorts before this entry. Both versions are formatted to one decimal
        /// place and parsed as System.Version, so 1.04 and 1.0 both become "1.0" and compare equal.
        /// A negative Version makes the Version constructor throw.
        /// </summary>
        public int CompareTo(Compensation other)
        {
            if (object.ReferenceEquals(other, null))
            {
                return 1;
            }

            var _thisVersion = new Version(this.Version.ToString("0.0", CultureInfo.InvariantCulture));
            var _otherVersion = new Version(other.Version.ToString("0.0", CultureInfo.InvariantCulture));

            return _thisVersion.CompareTo(_otherVersion);
        }

        /// <summary>
        /// Returns an integer that indicates whether the current Compensation object precedes, follows, or occurs in the same position in the sort order as the left and right.
        /// </summary>
        /// <param name="left">first Compensation object.</param>
        /// <param name="right">second Compensation object.</param>
        /// <returns>A signed integer that indicates the relative order of the left and right objects being compared.<br/>
        /// -1 - This left object precedes the right object.<br/> 
        /// 0 - This left object occurs in the same position as obj in the sort order.<br />  
        /// 1 - This left object follows the right object.
        /// </returns>
        public static int Compare(Compensation left, Compensation right)
        {
            // Returns 0 when both arguments are the same reference or both are null, and sorts a
            // null left argument first. In all other cases it uses CompareTo, which returns 1 for
            // a null right argument.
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
        /// Null sorts before this entry; a non-Compensation argument throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                return 1;
            }

            var other = obj as Compensation;

            if (other == null)
            {
                throw new ArgumentException("A Compensation object is required for comparison.", "obj");
            }

            return CompareTo(other);
        }

        #region operator
        /// <summary>
        /// Equality compares rounded versions only, so two entries with different names but version
        /// 1.0 are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var item = obj as Compensation;

            if (object.ReferenceEquals(item, null))
            {
                return false;
            }

            return CompareTo(item) == 0;
        }

        public override int GetHashCode()
        {
            // Hashes the character code of the first character of Version.ToString(); for example,
            // 1.5 gives '1', which is 49.
            return Version.ToString().ToCharArray()[0];
        }

        /// <summary>
        /// Handles a null left operand here because calling Equals on it would throw. Two nulls are
        /// equal.
        /// </summary>
        public static bool operator ==(Compensation left, Compensation right)
        {
            if (object.ReferenceEquals(left, null))
            {
                return object.ReferenceEquals(right, null);
            }

            return left.Equals(right);
        }

        public static bool operator !=(Compensation left, Compensation right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Uses Compare, so a null left operand is less than any non-null entry.
        /// </summary>
        public static bool operator <(Compensation left, Compensation right)
        {
            return Compare(left, right) < 0;
        }

        /// <summary>
        /// Uses Compare, so a null left operand is never greater, and a null right operand is less
        /// than any non-null left operand.
        /// </summary>
        public static bool operator >(Compensation left, Compensation right)
        {
            return Compare(left, right) > 0;
        }
        #endregion    


    }
}
