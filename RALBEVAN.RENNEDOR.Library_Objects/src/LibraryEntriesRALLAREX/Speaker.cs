/*
 * Holds one speaker entry for the RALLAREX layout: name and identity fields, flags, and six
 * parameter blocks (three EQ banks, delay, mute, invert) that are saved to and loaded from XML. A
 * speaker gets its blocks in one of three ways: the channel constructor reads them from a
 * parameter RAM image, Deserialize loads them from a file, or CopyRennedorSpeakerSpeaker converts
 * an older entry by moving its biquad stages from 48 kHz to 96 kHz and filling the remaining
 * stages with unity filters. GetBaseObjectList and GetParameterList hand the blocks to callers,
 * and ReplaceParameterRAM writes them back into a RAM image. Ordering and equality between
 * speakers look only at Version.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;
using RALBEVAN.RENNEDOR.Library_Objects.LibraryEntries;
using RALBEVAN.Dsp;



namespace RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX
{
    /// <summary>
    /// The XML root name and namespace are fixed here, so a file is read back only if its root
    /// element has this exact name and namespace.
    /// </summary>
    [XmlRoot("Speaker", Namespace = "RALBEVAN.RENNEDOR_Library_Creator.LibraryEntriesRALLAREX.Speaker", IsNullable = false)]
    public class Speaker : IComparable, IComparable<Speaker>
    {      
        #region Variables

        /// <summary>
        /// Version feeds ShortKey, Key, DisplayName, Description and every comparison. Conversion
        /// sets it to the old entry's version plus 0.1, so 1.0 becomes 1.1.
        /// </summary>
        [DefaultValue(1d)]
        public float Version = 1;
        public string Name = "";
        public string ModelName = "";
        public double Sensitivity;
        public bool IsSoundBarCenter = true;
        public bool IsForWizard = true;
        /// <summary>
        /// Starts as twelve spaces. Key trims it, so an entry whose ShortName was never set gets a
        /// Key of " v1.0" with Version 1.
        /// </summary>
        public string ShortName = new string(' ', 12);
        public double BassmanageFreq;
        public double CompressorThreshold;
        public double CompressorThreshold100w;
        public double CompressorThreshold300w;
        public bool IsSoundBar;
        public bool IsSub;
        public bool IsMusic;
        public bool IsInWall;
        public bool IsSoftKnee;
        public bool IsLatest;        
        /// <summary>
        /// Combined with Version in ShortKey. Conversion copies it unchanged from the older entry.
        /// </summary>
        public int ID;

        #endregion 
        #region Serialize/Deserialize
        /// <summary>
        /// Creates any missing directory first, because StreamWriter cannot open a file in a folder
        /// that does not exist. A bare file name has an empty directory part, so no folder is
        /// created and the file goes to the working directory. Whenever the method returns, it
        /// returns true; a failure comes out as an exception.
        /// </summary>
        public static bool Serialize(Speaker speaker, string fileName)
        {
            if (!string.IsNullOrEmpty(Path.GetDirectoryName(fileName)) && !Directory.Exists(Path.GetDirectoryName(fileName)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            }
            // XmlSerializer writes the public fields and the public read/write properties, which
            // include the six block properties. Members marked XmlIgnore and the private address
            // tables are left out of the file.
            XmlSerializer serializer = new XmlSerializer(typeof(Speaker));
            TextWriter writer = new StreamWriter(fileName);
            serializer.Serialize(writer, speaker);
            writer.Close();

            return true;
        } 
        /// <summary>
        /// Overwrites the caller's reference with a new instance. The object passed in is never
        /// read.
        /// </summary>
        public static bool Deserialize(ref Speaker speaker, string fileName)
        {
            XmlSerializer deserializer = new XmlSerializer(typeof(Speaker));
            TextReader reader = new StreamReader(fileName);
            speaker = ((Speaker)(deserializer.Deserialize(reader)));
           
            // This has to run after deserializing, because SpeakerDelay exists only once the file
            // has been read. If the file has no SpeakerDelay element, the block stays null and
            // this call throws a NullReferenceException.
            speaker.UpdateDelayAddresses();

            reader.Close();

            return true;
        }
        /// <summary>
        /// Works like the ref overload but returns the new instance.
        /// </summary>
        public static Speaker Deserialize(string fileName)
        {
            Speaker speaker;

            XmlSerializer deserializer = new XmlSerializer(typeof(Speaker));
            TextReader reader = new StreamReader(fileName);
            speaker = ((Speaker)(deserializer.Deserialize(reader)));
           
            speaker.UpdateDelayAddresses();

            reader.Close();

            return speaker;
        }

        /// <summary>
        /// Hands this class's delay address-name table to the delay block. The table is private, so
        /// it is never part of the XML, and both load paths call this method.
        /// </summary>
        public void UpdateDelayAddresses()
        {
            SpeakerDelay.UpdateAddresses(_speakerDelayAddressNames);
        }
        #endregion
        #region Display Functions
        /// <summary>
        /// Invariant culture here, so ID 7 with Version 1.1 gives "7.1.1" on any machine.
        /// </summary>
        [XmlIgnore()]
        public string ShortKey
        {
            get
            {
                // Version is formatted with the invariant culture, so the decimal separator is
                // always a dot.
                return ID + "." + Version.ToString("0.0", CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// Gives the same string as ShortKey.
        /// </summary>
        [XmlIgnore()]
        public string Tag
        {
            get
            {
                return ShortKey;
            }
        }
        /// <summary>
        /// Uses the current culture, unlike ShortKey, so the decimal separator follows the
        /// machine's settings. A ModelName of "  AB " with Version 1 gives "AB v1.0".
        /// </summary>
        [XmlIgnore()]
        public string DisplayName
        {
            get
            {
                return ModelName.Trim() + " v" + Version.ToString("0.0");
            }
        }
        [XmlIgnore()]
        public string Key
        {
            get
            {
                return ShortName.Trim() + " v" + Version.ToString("0.0");
            }
        }
        /// <summary>
        /// The test is case-insensitive and ignores surrounding spaces, so " None " or "none" gives
        /// "DISABLED". Any other Name is returned untrimmed, followed by the version.
        /// </summary>
        [XmlIgnore()]
        public string Description
        {
            get
            {
                if (Name.ToUpper().Trim() == "NONE")
                {
                    return "DISABLED";
                }
                else
                {
                    return Name + " v" + Version.ToString("0.0");
                }
            }
        }
        #endregion

        #region Address Arrays
        /// <summary>
        /// Each table holds eight symbolic address names and is handed to BaseObject together with
        /// its size. The EQ sizes are counts of values that the conversion code walks in stages of
        /// five, so 50 gives ten stages.
        /// </summary>
        private string[] _speakerEqAddressNames = new string[] {"MOD_SPEAKER_CONTROLS_SPEAKEREQ1_1_ALG0_STAGE0_B2_ADDR",
                                                                "MOD_SPEAKER_CONTROLS_SPEAKEREQ2_1_ALG0_STAGE0_B2_ADDR",
                                                                "MOD_SPEAKER_CONTROLS_SPEAKEREQ3_1_ALG0_STAGE0_B2_ADDR",
                                                                "MOD_SPEAKER_CONTROLS_SPEAKEREQ4_1_ALG0_STAGE0_B2_ADDR",
                                                                "MOD_SPEAKER_CONTROLS_SPEAKEREQ5_1_ALG0_STAGE0_B2_ADDR",
                                                                "MOD_SPEAKER_CONTROLS_SPEAKEREQ6_1_ALG0_STAGE0_B2_ADDR",
                                                                "MOD_SPEAKER_CONTROLS_SPEAKEREQ7_1_ALG0_STAGE0_B2_ADDR",
                                                                "MOD_SPEAKER_CONTROLS_SPEAKEREQ8_1_ALG0_STAGE0_B2_ADDR"};
        private uint _speakerEqSize = 50;

        private string[] _speakerEq2AddressNames = new string[] {"MOD_SPEAKER_CONTROLS_SPEAKEREQ1_2_ALG0_STAGE0_B2_ADDR",
                                                                "MOD_SPEAKER_CONTROLS_SPEAKEREQ2_2_ALG0_STAGE0_B2_ADDR",
                                                                "MOD_SPEAKER_CONTROLS_SPEAKEREQ3_2_ALG0_STAGE0_B2_ADDR",
                                                                "MOD_SPEAKER_CONTROLS_SPEAKEREQ4_2_ALG0_STAGE0_B2_ADDR",
                                                                "MOD_SPEAKER_CONTROLS_SPEAKEREQ5_2_ALG0_STAGE0_B2_ADDR",
                                                                "MOD_SPEAKER_CONTROLS_SPEAKEREQ6_2_ALG0_STAGE0_B2_ADDR",
                                                                "MOD_SPEAKER_CONTROLS_SPEAKEREQ7_2_ALG0_STAGE0_B2_ADDR",
                                                                "MOD_SPEAKER_CONTROLS_SPEAKEREQ8_2_ALG0_STAGE0_B2_ADDR"};
        private uint _speakerEq2Size = 50;

        private string[] _speakerEq3AddressNames = new string[] {"MOD_SPEAKER_CONTROLS_SPEAKEREQ1_3_ALG0_STAGE0_B2_ADDR",
                                                                "MOD_SPEAKER_CONTROLS_SPEAKEREQ2_3_ALG0_STAGE0_B2_ADDR",
                                                                "MOD_SPEAKER_CONTROLS_SPEAKEREQ3_3_ALG0_STAGE0_B2_ADDR",
                                                                "MOD_SPEAKER_CONTROLS_SPEAKEREQ4_3_ALG0_STAGE0_B2_ADDR",
                                                                "MOD_SPEAKER_CONTROLS_SPEAKEREQ5_3_ALG0_STAGE0_B2_ADDR",
                                                                "MOD_SPEAKER_CONTROLS_SPEAKEREQ6_3_ALG0_STAGE0_B2_ADDR",
                                                                "MOD_SPEAKER_CONTROLS_SPEAKEREQ7_3_ALG0_STAGE0_B2_ADDR",
                                                                "MOD_SPEAKER_CONTROLS_SPEAKEREQ8_3_ALG0_STAGE0_B2_ADDR"};
        /// <summary>
        /// 35 values give seven stages of five. Conversion fills all seven with unity coefficients.
        /// </summary>
        private uint _speakerEq3Size = 35;

        private string[] _speakerDelayAddressNames = new string[] {"MOD_SPEAKER_CONTROLS_SPEAKERDELAY1_DELAYAMT_ADDR",
                                                                   "MOD_SPEAKER_CONTROLS_SPEAKERDELAY2_DELAYAMT_ADDR",
                                                                   "MOD_SPEAKER_CONTROLS_SPEAKERDELAY3_DELAYAMT_ADDR",
                                                                   "MOD_SPEAKER_CONTROLS_SPEAKERDELAY4_DELAYAMT_ADDR",
                                                                   "MOD_SPEAKER_CONTROLS_SPEAKERDELAY5_DELAYAMT_ADDR",
                                                                   "MOD_SPEAKER_CONTROLS_SPEAKERDELAY6_DELAYAMT_ADDR",
                                                                   "MOD_SPEAKER_CONTROLS_SPEAKERDELAY7_DELAYAMT_ADDR",
                                                                   "MOD_SPEAKER_CONTROLS_SPEAKERDELAY8_DELAYAMT_ADDR"};
        /// <summary>
        /// The delay, invert and mute blocks each hold one value. The code here reads and writes
        /// only index 0 of them.
        /// </summary>
        private uint _speakerDelaySize = 1;

        private string[] _speakerInvertAddressNames = new string[] {"MOD_SPEAKER_CONTROLS_SPEAKERINV1_EQS300INVERT1INVERT_ADDR",
                                                                    "MOD_SPEAKER_CONTROLS_SPEAKERINV2_EQS300INVERT2INVERT_ADDR",
                                                                    "MOD_SPEAKER_CONTROLS_SPEAKERINV3_EQS300INVERT3INVERT_ADDR",
                                                                    "MOD_SPEAKER_CONTROLS_SPEAKERINV4_EQS300INVERT4INVERT_ADDR",
                                                                    "MOD_SPEAKER_CONTROLS_SPEAKERINV5_EQS300INVERT5INVERT_ADDR",
                                                                    "MOD_SPEAKER_CONTROLS_SPEAKERINV6_EQS300INVERT6INVERT_ADDR",
                                                                    "MOD_SPEAKER_CONTROLS_SPEAKERINV7_EQS300INVERT7INVERT_ADDR",
                                                                    "MOD_SPEAKER_CONTROLS_SPEAKERINV8_EQS300INVERT8INVERT_ADDR"};
                                                                    
        private uint _speakerInvertSize = 1;

        private string[] _speakerMuteAddressNames = new string[] {"MOD_SPEAKER_CONTROLS_SPEAKERMUTE_ALG0_MUTE0_ADDR",
                                                                  "MOD_SPEAKER_CONTROLS_SPEAKERMUTE_ALG0_MUTE1_ADDR",
                                                                  "MOD_SPEAKER_CONTROLS_SPEAKERMUTE_ALG0_MUTE2_ADDR",
                                                                  "MOD_SPEAKER_CONTROLS_SPEAKERMUTE_ALG0_MUTE3_ADDR",
                                                                  "MOD_SPEAKER_CONTROLS_SPEAKERMUTE_ALG0_MUTE4_ADDR",
                                                                  "MOD_SPEAKER_CONTROLS_SPEAKERMUTE_ALG0_MUTE5_ADDR",
                                                                  "MOD_SPEAKER_CONTROLS_SPEAKERMUTE_ALG0_MUTE6_ADDR",
                                                                  "MOD_SPEAKER_CONTROLS_SPEAKERMUTE_ALG0_MUTE7_ADDR"};
        private uint _speakerMuteSize = 1;
        private string[] __speakerProgrammedSwitchAddressNames = new string[] { "MOD_GPIO_LED1_ISON_ADDR",
                                                                  "MOD_GPIO_LED2_ISON_ADDR",
                                                                  "MOD_GPIO_LED3_ISON_ADDR",
                                                                  "MOD_GPIO_LED4_ISON_ADDR",
                                                                  "MOD_GPIO_LED5_ISON_ADDR",
                                                                  "MOD_GPIO_LED6_ISON_ADDR",
                                                                  "MOD_GPIO_LED7_ISON_ADDR",
                                                                  "MOD_GPIO_LED8_ISON_ADDR" };
        #endregion

        #region Constructor
        /// <summary>
        /// Builds each block from its table and reads it from paramRam for the given channel, in
        /// the order EQ, EQ2, EQ3, delay, mute, invert. Name, ID and the flags keep their initial
        /// values, and Version stays 1.
        /// </summary>
        public Speaker(int channelNumber, BaseParameterRAM paramRam)
        {
            //////////////////// SPEAKER EQS ////////////////////
            _speakerEq = new BaseObject(_speakerEqSize, _speakerEqAddressNames);
            _speakerEq.ReadData(channelNumber, paramRam, true);
            _speakerEq2 = new BaseObject(_speakerEq2Size, _speakerEq2AddressNames);
            _speakerEq2.ReadData(channelNumber, paramRam, true);
            _speakerEq3 = new BaseObject(_speakerEq3Size, _speakerEq3AddressNames);
            _speakerEq3.ReadData(channelNumber, paramRam, true);
            _speakerDelay = new BaseObject(_speakerDelaySize, _speakerDelayAddressNames);
            _speakerDelay.ReadData(channelNumber, paramRam, true);
            _speakerMute = new BaseObject(_speakerMuteSize, _speakerMuteAddressNames);
            _speakerMute.ReadData(channelNumber, paramRam, true);
            _speakerInvert = new BaseObject(_speakerInvertSize, _speakerInvertAddressNames);
            _speakerInvert.ReadData(channelNumber, paramRam, true);
        }
       
        /// <summary>
        /// Needed by XmlSerializer. All six blocks stay null until a file is loaded or
        /// CopyRennedorSpeakerSpeaker runs.
        /// </summary>
        public Speaker(){}
        #endregion


        #region Python Hex Conversion
        /// <summary>
        /// Turns the float into fixed point with 24 fractional bits: the value is multiplied by
        /// 2^24 = 16777216 and rounded. For example, 0.5 gives 8388608 and 1.0 gives 16777216.
        /// </summary>
        private static int SIGMASTUDIOTYPE_8_24_CONVERT(float inFloatValue)
        {
            int multiplier = (int)Math.Round(Math.Pow(2, 24), 0);
            int scaledValue = (int)Math.Round(inFloatValue * multiplier);
            return scaledValue;
        }

        /// <summary>
        /// Prints the fixed-point value as eight hex digits, then splits them into four bytes, most
        /// significant first. For 0.5 that is 00800000, which becomes "0x00, 0x80, 0x00, 0x00". A
        /// negative value prints as two's complement, so -1.0 gives FF000000.
        /// </summary>
        public static string ConvertFloatToHex(float inFloatValue)
        {
            int decimalNum = SIGMASTUDIOTYPE_8_24_CONVERT(inFloatValue);
            string hexString = decimalNum.ToString("X8").PadLeft(8);
            hexString = hexString.Substring(hexString.Length - 8, 8);
            string format = "0x{0}, 0x{1}, 0x{2}, 0x{3}";
            string result;
            object[] bytes = new object[4];

            bytes[0] = hexString.Substring(0, 2);
            bytes[1] = hexString.Substring(2, 2);
            bytes[2] = hexString.Substring(4, 2);
            bytes[3] = hexString.Substring(6, 2);
            result = string.Format(format, bytes);
            return result;
        }


        /// <summary>
        /// Converts each five-value stage and writes it in a new order: old index 0 goes to new 2,
        /// 1 stays at 1, 2 goes to 0, 3 goes to 4, and 4 goes to 3. In other words, the first three
        /// values are reversed and the last two are swapped.
        /// </summary>
        private void CopyRennedorEqToRallarexEq(BaseObject oldEqData, ref BaseObject newEqData)
        {
            for (int i = 0; i < oldEqData.Size; i += 5)
            {
                newEqData.SetDataValue(i + 2, ConvertFloatToHex((float)oldEqData.GetValue(i)));
                newEqData.SetDataValue(i + 1, ConvertFloatToHex((float)oldEqData.GetValue(i + 1)));
                newEqData.SetDataValue(i, ConvertFloatToHex((float)oldEqData.GetValue(i + 2)));
                newEqData.SetDataValue(i + 4, ConvertFloatToHex((float)oldEqData.GetValue(i + 3)));
                newEqData.SetDataValue(i + 3, ConvertFloatToHex((float)oldEqData.GetValue(i + 4)));
            }
        }

        #endregion

        #region MakeRALLAREX
        
        /// <summary>
        /// Converts an older speaker entry into this layout. EQ, EQ2 and EQ3 are built fresh here,
        /// but invert, delay and mute are only written at index 0, so those three blocks must
        /// already exist (from the RAM constructor or a loaded file). Otherwise the calls at the
        /// end throw.
        /// </summary>
        public void CopyRennedorSpeakerSpeaker(RALBEVAN.RENNEDOR.Library_Objects.LibraryEntries.Speaker oldSpeaker)
        {
            // The old gain is only used further down, and only for the first EQ stage when it is
            // greater than 1.
            double oldSpeakerGain = oldSpeaker.SpeakerGain.GetValue(0);
            double gainCorrection = oldSpeakerGain;

            _speakerEq = new BaseObject(_speakerEqSize, _speakerEqAddressNames);

            BaseObject oldEqData = oldSpeaker.SpeakerEq;
            Eq eqConfig;
            eqConfig = new Eq(ref oldEqData, 1);
            // This block takes the old EQ block's parameter list, whereas EQ2 and EQ3 build theirs
            // with InitParameterList.
            _speakerEq.ParameterList = oldSpeaker.SpeakerEq.ParameterList;

            // RENNEDOR SPEAKER EQ, ONE TIME CONVERSION
            for (int i = 0; i < _speakerEq.Size; i += 5)
            {
                // 5 SpeakerEq Parameters
                //    Eq++++_Beta_Stage0_B2   [Parameter.05.103]
                //    Eq++++_Beta_Stage0_B1   [Parameter.05.104]
                //    Eq++++_Beta_Stage0_B0   [Parameter.05.105]
                //    Eq++++_Beta_Stage0_A2   [Parameter.05.106]
                //    Eq++++_Beta_Stage0_A1   [Parameter.05.107]

                eqConfig = new Eq(ref oldEqData, i / 5 + 1);

                // Builds a filter at 48000 Hz from the stage's five stored values, with a fixed 1
                // passed in between them.
                BiQuadFilter oldFilter = BiQuadFilter.FromCoefficients(48000, oldEqData.GetValue(i), oldEqData.GetValue(i + 1), oldEqData.GetValue(i + 2), 1, (float)oldEqData.GetValue(i + 3), (float)oldEqData.GetValue(i + 4));
                BiQuadFilter newFilter = null;
                float b0_24bit = 1;
                // A filter with only b0 set has no frequency dependence, so it is not resampled.
                // Its b0 is forced to 1 and the old b0 moves into b0_24bit, which then scales the
                // three numerator values. For example, an old b0 of 0.5 is written as b2=0, b1=0,
                // b0=0.5, a2=0, a1=0. newFilter refers to the same object as oldFilter here, so
                // forcing b0 changes both.
                if (oldFilter.a1 == 0 && oldFilter.a2 == 0 && oldFilter.b2 == 0 && oldFilter.b1 == 0)
                {
                    newFilter = oldFilter;
                    if (oldFilter.b0 != 1)
                    {
                        newFilter.b0 = 1;
                        b0_24bit = (float)oldFilter.b0;
                    }
                }
                else
                {
                    // Any stage that depends on frequency is moved from the 48 kHz rate to the 96
                    // kHz rate before it is written.
                    newFilter = BiQuadFilter.ChangeSamplingRate(48000, 96000, oldFilter);
                }

                // Order is b2,b1,b0,a2,a1
                if (gainCorrection > 1 && i == 0)
                {
                    _speakerEq.SetValueRallarex(i, newFilter.b2 * gainCorrection * b0_24bit);
                    _speakerEq.SetValueRallarex(i + 1, newFilter.b1 * gainCorrection * b0_24bit);
                    _speakerEq.SetValueRallarex(i + 2, newFilter.b0 * gainCorrection * b0_24bit);
                    _speakerEq.SetValueRallarex(i + 3, newFilter.a2);
                    _speakerEq.SetValueRallarex(i + 4, newFilter.a1);
                }
                else
                {
                    _speakerEq.SetValueRallarex(i, newFilter.b2 * b0_24bit);
                    _speakerEq.SetValueRallarex(i + 1, newFilter.b1 * b0_24bit);
                    _speakerEq.SetValueRallarex(i + 2, newFilter.b0 * b0_24bit);
                    _speakerEq.SetValueRallarex(i + 3, newFilter.a2);
                    _speakerEq.SetValueRallarex(i + 4, newFilter.a1);
                }
            }

            // EQ2 follows the same steps as the first bank, without any gain correction. The loop
            // runs over the old block's size, not the new one's.
            BaseObject oldEqData2 = oldSpeaker.SpeakerEq2;
            eqConfig = new Eq(ref oldEqData2, 1);

            _speakerEq2 = new BaseObject(_speakerEq2Size, _speakerEq2AddressNames);
            _speakerEq2.InitParameterList();
            //Add EQs.
            for (int i = 0; i < oldEqData2.Size; i += 5)
            {
                // eqConfig is rebuilt on each pass from the first bank's data, not from
                // oldEqData2.
                if (i == 0 && i < _speakerEq2.Size)//First iteration
                {
                    eqConfig = new Eq(ref oldEqData, 1);
                }
                else//Next iteration
                {
                    eqConfig = new Eq(ref oldEqData, i / 5 + 1);
                }

                BiQuadFilter oldFilter = null;
                // Stages that fit inside the new 50-value block take the old EQ2 coefficients. Any
                // stage beyond that gets the unity filter from the else branch.
                if (i < _speakerEq2.Size)
                {
                    oldFilter = BiQuadFilter.FromCoefficients(48000, oldEqData2.GetValue(i), oldEqData2.GetValue(i + 1), oldEqData2.GetValue(i + 2), 1f, (float)oldEqData2.GetValue(i + 3), (float)oldEqData2.GetValue(i + 4));
                }
                else//If there are only 5 additional locations in the speaker data.
                {
                    // This filter is built directly at 96000 Hz, because it does not go through
                    // the rate change at the old 48 kHz rate.
                    oldFilter = BiQuadFilter.FromCoefficients(96000, 1f, 0f, 0f, 1, 0, 0);//unity parameters
                }
                float b0_24bit = 1;
                BiQuadFilter newFilter = null;
                if (oldFilter.a1 == 0 && oldFilter.a2 == 0 && oldFilter.b2 == 0 && oldFilter.b1 == 0)
                {
                    newFilter = oldFilter;
                    if (oldFilter.b0 != 1)
                    {
                        newFilter.b0 = 1;
                        b0_24bit = (float)oldFilter.b0;
                    }
                }
                else
                {
                    newFilter = BiQuadFilter.ChangeSamplingRate(48000, 96000, oldFilter);
                }
                _speakerEq2.SetValueRallarex(i, newFilter.b2 * b0_24bit);
                _speakerEq2.SetValueRallarex(i + 1, newFilter.b1 * b0_24bit);
                _speakerEq2.SetValueRallarex(i + 2, newFilter.b0 * b0_24bit);
                _speakerEq2.SetValueRallarex(i + 3, newFilter.a2);
                _speakerEq2.SetValueRallarex(i + 4, newFilter.a1);
            }
           
            // EQ3 has no counterpart in the older entry, so every one of its stages is written
            // from this single unity filter.
            BiQuadFilter unityFilter = BiQuadFilter.FromCoefficients(96000, 1f, 0f, 0f, 1, 0, 0);
            _speakerEq3 = new BaseObject(_speakerEq3Size, _speakerEq3AddressNames);
            //Add unity vals
            _speakerEq3.InitParameterList();
            // SpeakerEq3 returns the _speakerEq3 created just above, so the loop covers its 35
            // values as seven stages.
            for (int i = 0; i < SpeakerEq3.Size; i += 5)
            {
                _speakerEq3.SetValueRallarex(i, unityFilter.b2);
                _speakerEq3.SetValueRallarex(i + 1, unityFilter.b1);
                _speakerEq3.SetValueRallarex(i + 2, unityFilter.b0);
                _speakerEq3.SetValueRallarex(i + 3, unityFilter.a2);
                _speakerEq3.SetValueRallarex(i + 4, unityFilter.a1);
            }

            // Invert is copied as it is. Delay and mute are rounded to whole numbers with
            // Math.Round's default banker's rounding, so 2.5 becomes 2 and 3.5 becomes 4.
            SpeakerInvert.SetValueRallarex(0, oldSpeaker.SpeakerInvert.GetValue(0));
            SpeakerDelay.SetValueRallarex(0, Math.Round(oldSpeaker.SpeakerDelay.GetValue(0)));//NEEDS TO BE ROUNDED TO AN INTEGER
            ShortName = oldSpeaker.ShortName;
            Name = oldSpeaker.Name;
            SpeakerMute.SetValueRallarex(0, Math.Round(oldSpeaker.SpeakerMute.GetValue(0)));//ROUND IT TOO
            Version = oldSpeaker.Version + 0.1f;
            // Marks the converted entry as the latest. Nothing here clears the flag on any other
            // entry.
            IsLatest = true;
            ID = oldSpeaker.ID;
        }
                       
        #region "Properties"

        /// <summary>
        /// These six properties are what XmlSerializer reads and writes for the blocks. They are
        /// also what the conversion and RAM-writing code use.
        /// </summary>
        public BaseObject SpeakerEq
        {
            get { return _speakerEq; }
            set { _speakerEq = value; }
        }

        public BaseObject SpeakerEq2
        {
            get { return _speakerEq2; }
            set { _speakerEq2 = value; }
        }

        public BaseObject SpeakerEq3
        {
            get { return _speakerEq3; }
            set { _speakerEq3 = value; }
        }

        public BaseObject SpeakerDelay
        {
            get { return _speakerDelay; }
            set { _speakerDelay = value; }
        }

        public BaseObject SpeakerInvert
        {
            get { return _speakerInvert; }
            set { _speakerInvert = value; }
        }

        public BaseObject SpeakerMute
        {
            get { return _speakerMute; }
            set { _speakerMute = value; }
        }


        /// <summary>
        /// All six fields stay null after the parameterless constructor until one of the channel
        /// constructor, a load or a conversion fills them.
        /// </summary>
        private BaseObject _speakerEq;
        private BaseObject _speakerEq2; 
        private BaseObject _speakerEq3;
        private BaseObject _speakerDelay;
        private BaseObject _speakerInvert;
        private BaseObject _speakerMute;

        #endregion

        #endregion

        #region Get Parameter Lists
        /// <summary>
        /// The list order is EQ, EQ2, EQ3, delay, mute, then invert if it exists. Delay goes in as
        /// a new BaseObject built from _speakerDelay, while the other blocks go in as the same
        /// instances held here. A null invert is skipped, but any other null block is added as
        /// null.
        /// </summary>
        public List<BaseObject> GetBaseObjectList(int channelNumber)
        {
            List<BaseObject> parameterList = new List<BaseObject>();

            parameterList.Add(_speakerEq);
            parameterList.Add(_speakerEq2);
            parameterList.Add(_speakerEq3);
            // add delay
            BaseObject newDelay = new BaseObject(_speakerDelay);
            parameterList.Add(newDelay);
            parameterList.Add(_speakerMute);
            if (_speakerInvert != null)
            {
                parameterList.Add(_speakerInvert);
            }
            return parameterList;
        }

        /// <summary>
        /// Removes "0x", commas and spaces, then reads what is left as one hex number. For example,
        /// "0x00, 0x00, 0x01, 0x2C, " becomes "0000012C", which is 300. More than eight digits
        /// throws OverflowException, and an empty result throws FormatException.
        /// </summary>
        private uint HexDataToSamples(string hexData)
        {
            string data = hexData.Trim().Replace("0x", "").Replace(",", "").Replace(" ", "");
            return uint.Parse(data, NumberStyles.HexNumber);
        }

        /// <summary>
        /// Does the reverse of HexDataToSamples: the value is padded to eight hex digits and
        /// written as four bytes, each followed by ", ". For example, 301 gives "0x00, 0x00, 0x01,
        /// 0x2D, ", trailing separator included.
        /// </summary>
        private string SamplesToHexDataLine(uint writeValue)
        {
            string paddedValue = writeValue.ToString("X").PadLeft(8, '0');
            string tempString = "";
            for (int i = 0; i < 8; i += 2)
            {
                tempString += "0x" + paddedValue.Substring(i, 2) + ", ";
            }
            return tempString;
        }


        /// <summary>
        /// Parameters are collected in the same block order as GetBaseObjectList, starting from the
        /// first EQ block's own list, to which the other blocks' lists are appended.
        /// </summary>
        public List<BaseParameter> GetParameterList(int channelNumber)
        {
            List<BaseParameter> parameterList = _speakerEq.GetParameterList(channelNumber);
            parameterList.AddRange(_speakerEq2.GetParameterList(channelNumber));
            parameterList.AddRange(_speakerEq3.GetParameterList(channelNumber));

            BaseObject newSpeakerDelay = new BaseObject(_speakerDelay);

            // Channels above 4 get one extra sample of delay, so a stored 300 is sent as 301. The
            // change is made on newSpeakerDelay and is not written back to _speakerDelay. Under
            // default unchecked arithmetic, 0xFFFFFFFF plus one wraps to 0.
            if (channelNumber > 4)
            {
                string speakerDelayData = newSpeakerDelay.Data[0];
                newSpeakerDelay.SetDataValue(0, SamplesToHexDataLine(HexDataToSamples(speakerDelayData) + 1));
            }

            parameterList.AddRange(newSpeakerDelay.GetParameterList(channelNumber));

            parameterList.AddRange(_speakerMute.GetParameterList(channelNumber));
            if (_speakerInvert != null)
            {
                parameterList.AddRange(_speakerInvert.GetParameterList(channelNumber));
            }

            return parameterList;
        }

        #endregion

        #region Replace Parameter RAM
        /// <summary>
        /// Any channel below 1 returns true without writing anything. The &amp;&amp; chain stops at
        /// the first failed write, so any later blocks are left untouched. A null invert counts as
        /// success. The delay written here is the stored value, without the extra sample that
        /// GetParameterList adds for channels above 4.
        /// </summary>
        public bool ReplaceParameterRAM(int channelNumber, ref BaseParameterRAM paramRam)
        {
            if (channelNumber < 1)
            {
                return true;
            }
            bool success = _speakerEq.WriteDataRallarex(channelNumber, ref paramRam);
            success = success && _speakerEq2.WriteDataRallarex(channelNumber, ref paramRam);
            success = success && _speakerEq3.WriteDataRallarex(channelNumber, ref paramRam);
            success = success && SpeakerDelay.WriteDataRallarex(channelNumber, ref paramRam);
            success = success && SpeakerMute.WriteDataRallarex(channelNumber, ref paramRam);

            success = success && (SpeakerInvert == null || SpeakerInvert.WriteDataRallarex(channelNumber, ref paramRam));
            return success;
        }

        #endregion

        #region IComparable

        /// <summary>
        /// A null other sorts below this speaker. Otherwise each Version is formatted with the
        /// invariant culture and parsed as a System.Version, so 1.1 reads as major 1, minor 1 and
        /// compares below 1.2. Name, ID and the blocks play no part in the comparison.
        /// </summary>
        public int CompareTo(Speaker other)
        {
            if (object.ReferenceEquals(other, null))
            {
                return 1;
            }
            var thisVersionObj = new System.Version(Version.ToString("0.0###", CultureInfo.InvariantCulture));
            var otherObjVersion = new System.Version(other.Version.ToString("0.0###", CultureInfo.InvariantCulture));

            return thisVersionObj.CompareTo(otherObjVersion);
        }

        /// <summary>
        /// Returns 0 for the same reference, which includes both being null. A null left sorts
        /// first, and a null right reaches CompareTo, which returns 1.
        /// </summary>
        public static int Compare(Speaker left, Speaker right)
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
        /// A null object sorts below this speaker. Any object that is not a Speaker throws
        /// ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null) return 1;

            Speaker otherObj = obj as Speaker;
            if (otherObj != null)
            {
                return this.CompareTo(otherObj);
            }
            else
            {
                throw new ArgumentException("A Speaker object is required for comparison.", "obj");
            }

        }

        /// <summary>
        /// Two speakers are equal when their versions compare equal, even if their names, IDs or
        /// coefficients differ.
        /// </summary>
        public override bool Equals(object obj)
        {
            Speaker item = obj as Speaker;
            if (object.ReferenceEquals(item, null))
            {
                return false;
            }

            return this.CompareTo(item) == 0;
        }

        /// <summary>
        /// The hash is the character code of the first character of Version's default string. For
        /// 1.1 that is '1', which is 49.
        /// </summary>
        public override int GetHashCode()
        {
            var chars = Version.ToString().ToCharArray();
            return chars[0];
        }

        /// <summary>
        /// Returns true when both sides are null and false when only left is null. Otherwise the
        /// result comes from left.Equals, which compares versions only.
        /// </summary>
        public static bool operator ==(Speaker left, Speaker right)
        {
            if (object.ReferenceEquals(left, null))
            {
                return object.ReferenceEquals(right, null);
            }

            // use left's Equals operator
            return left.Equals(right);
        }


        public static bool operator !=(Speaker left, Speaker right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Goes through Compare, so a null left is less than any non-null right.
        /// </summary>
        public static bool operator <(Speaker left, Speaker right)
        {
            return Compare(left, right) < 0;
        }


        /// <summary>
        /// Also goes through Compare, so a non-null left is greater than a null right.
        /// </summary>
        public static bool operator >(Speaker left, Speaker right)
        {
            return Compare(left, right) > 0;
        }

        #endregion

    }
}
