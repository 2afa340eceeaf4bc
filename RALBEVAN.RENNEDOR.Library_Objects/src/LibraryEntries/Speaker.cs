/*
 * Gathers per-channel blocks of DSP parameter memory (gain, two EQ blocks, delay, dynamics,
 * invert, mute and a GPIO LED switch) into a versioned entry that XmlSerializer can save and load.
 * The channel constructor builds each BaseObject from a size and eight address names, then reads
 * its data from the given parameter RAM. GetBaseObjectList, GetParameterList and
 * ReplaceParameterRAM hand the blocks back in one fixed order, using a delay one sample longer for
 * channels above 4. Both Deserialize overloads call UpdateDelayAddresses after loading.
 * Comparison, Equals and the operators look only at Version, so speakers with different names but
 * the same version compare equal.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;
using System.Collections.Generic;
using System.ComponentModel;

namespace RALBEVAN.RENNEDOR.Library_Objects.LibraryEntries
{
  /// <summary>
  /// Serializable structure for speakers.
  /// </summary>
  [XmlRootAttribute("Speaker", Namespace = "RALBEVAN.RENNEDOR_Library_Creator.LibraryEntries.Speaker", IsNullable = false)]
  public class Speaker : System.IComparable, System.IComparable<Speaker>
  {

    #region Object Definitions

    #region Speaker Gain

    /// <summary>
    /// Gain block, set either by the channel constructor or by XmlSerializer through the
    /// SpeakerGain property.
    /// </summary>
    private BaseObject _speakerGain;

    /// <summary>
    /// Eight address names, passed to BaseObject together with the block size.
    /// </summary>
    private string[] _speakerGainAddressNames = new string[]
    {"MOD_SPEAKERGAIN_GAINCH1_ALG0_GAIN1940ALGNS1_ADDR",
      "MOD_SPEAKERGAIN_GAINCH2_ALG0_GAIN1940ALGNS2_ADDR",
      "MOD_SPEAKERGAIN_GAINCH3_ALG0_GAIN1940ALGNS3_ADDR",
    "MOD_SPEAKERGAIN_GAINCH4_ALG0_GAIN1940ALGNS4_ADDR",
    "MOD_SPEAKERGAIN_GAINCH5_ALG0_GAIN1940ALGNS5_ADDR",
    "MOD_SPEAKERGAIN_GAINCH6_ALG0_GAIN1940ALGNS6_ADDR",
      "MOD_SPEAKERGAIN_GAINCH7_ALG0_GAIN1940ALGNS7_ADDR",
      "MOD_SPEAKERGAIN_GAINCH8_ALG0_GAIN1940ALGNS8_ADDR"};

    /// <summary>
    /// Size handed to BaseObject with the names: gain, delay, invert, mute and switch use 1, the EQ
    /// blocks use 50 and 45, and dynamics uses 44.
    /// </summary>
    private uint _speakerGainSize = 1;

    #endregion

    #region Speaker Eq

    private BaseObject _speakerEq;

    private string[] _speakerEqAddressNames = new string[]
    {
      "MOD_SPEAKEREQ_PARAMEQCH1_ALG0_STAGE0_B0_ADDR",
      "MOD_SPEAKEREQ_PARAMEQCH2_ALG0_STAGE0_B0_ADDR",
      "MOD_SPEAKEREQ_PARAMEQCH3_ALG0_STAGE0_B0_ADDR",
      "MOD_SPEAKEREQ_PARAMEQCH4_ALG0_STAGE0_B0_ADDR",
      "MOD_SPEAKEREQ_PARAMEQCH5_ALG0_STAGE0_B0_ADDR",
      "MOD_SPEAKEREQ_PARAMEQCH6_ALG0_STAGE0_B0_ADDR",
      "MOD_SPEAKEREQ_PARAMEQCH7_ALG0_STAGE0_B0_ADDR",
      "MOD_SPEAKEREQ_PARAMEQCH8_ALG0_STAGE0_B0_ADDR"
    };

    private uint _speakerEqSize = 50;

    private BaseObject _speakerEq2;

    private string[] _speakerEq2AddressNames = new string[]
    {
      "MOD_SPEAKEREQ_2_PARAMEQCH1_ALG0_STAGE0_B0_ADDR",
      "MOD_SPEAKEREQ_2_PARAMEQCH2_ALG0_STAGE0_B0_ADDR",
      "MOD_SPEAKEREQ_2_PARAMEQCH3_ALG0_STAGE0_B0_ADDR",
      "MOD_SPEAKEREQ_2_PARAMEQCH4_ALG0_STAGE0_B0_ADDR",
      "MOD_SPEAKEREQ_2_PARAMEQCH5_ALG0_STAGE0_B0_ADDR",
      "MOD_SPEAKEREQ_2_PARAMEQCH6_ALG0_STAGE0_B0_ADDR",
      "MOD_SPEAKEREQ_2_PARAMEQCH7_ALG0_STAGE0_B0_ADDR",
      "MOD_SPEAKEREQ_2_PARAMEQCH8_ALG0_STAGE0_B0_ADDR"
    };

    private uint _speakerEq2Size = 45;
    

    #endregion

    #region Speaker Delay

    private BaseObject _speakerDelay;

    /// <summary>
    /// Besides construction, these names are applied again by UpdateDelayAddresses after every
    /// Deserialize, so editing them also changes speakers loaded from file.
    /// </summary>
    private string[] _speakerDelayAddressNames = new string[]
    {
      "MOD_SPEAKERDELAY_DELAYCH1_ALG0_DELAYAMT_ADDR",
      "MOD_SPEAKERDELAY_DELAYCH2_ALG0_DELAYAMT_ADDR",
      "MOD_SPEAKERDELAY_DELAYCH3_ALG0_DELAYAMT_ADDR",
      "MOD_SPEAKERDELAY_DELAYCH4_ALG0_DELAYAMT_ADDR",
      "MOD_SPEAKERDELAY_DELAYCH5_DELAYAMT_ADDR",
      "MOD_SPEAKERDELAY_DELAYCH6_DELAYAMT_ADDR",
      "MOD_SPEAKERDELAY_DELAYCH7_DELAYAMT_ADDR",
      "MOD_SPEAKERDELAY_DELAYCH8_DELAYAMT_ADDR"
    };

    private uint _speakerDelaySize = 1;

    #endregion

    #region Speaker Dynamics

    private BaseObject _speakerDynamics;

    private string[] _speakerDynamicsAddressNames = new string[]
    {"MOD_SPEAKERDYNAMICS_COMPRESSORCH1_ALG0_MONNOPOSGAIN3DBFIX90_ADDR",
      "MOD_SPEAKERDYNAMICS_COMPRESSORCH2_ALG0_MONNOPOSGAIN3DBFIX100_ADDR",
      "MOD_SPEAKERDYNAMICS_COMPRESSORCH3_ALG0_MONNOPOSGAIN3DBFIX110_ADDR",
    "MOD_SPEAKERDYNAMICS_COMPRESSORCH4_ALG0_MONNOPOSGAIN3DBFIX120_ADDR",
    "MOD_SPEAKERDYNAMICS_COMPRESSORCH5_ALG0_MONNOPOSGAIN3DBFIX130_ADDR",
    "MOD_SPEAKERDYNAMICS_COMPRESSORCH6_ALG0_MONNOPOSGAIN3DBFIX140_ADDR",
      "MOD_SPEAKERDYNAMICS_COMPRESSORCH7_ALG0_MONNOPOSGAIN3DBFIX150_ADDR",
      "MOD_SPEAKERDYNAMICS_COMPRESSORCH8_ALG0_MONNOPOSGAIN3DBFIX160_ADDR"
    };

    private uint _speakerDynamicsSize = 44;
    

    #endregion

    #region Speaker Invert

    private BaseObject _speakerInvert;

    private string[] _speakerInvertAddressNames = new string[]
    {"MOD_SPEAKERINVERT_INV1_EQ1940INVERT1GAIN_ADDR",
      "MOD_SPEAKERINVERT_INV2_EQ1940INVERT2GAIN_ADDR",
      "MOD_SPEAKERINVERT_INV3_EQ1940INVERT3GAIN_ADDR",
    "MOD_SPEAKERINVERT_INV4_EQ1940INVERT4GAIN_ADDR",
    "MOD_SPEAKERINVERT_INV5_EQ1940INVERT5GAIN_ADDR",
    "MOD_SPEAKERINVERT_INV6_EQ1940INVERT6GAIN_ADDR",
      "MOD_SPEAKERINVERT_INV7_EQ1940INVERT7GAIN_ADDR",
      "MOD_SPEAKERINVERT_INV8_EQ1940INVERT8GAIN_ADDR"};

    private uint _speakerInvertSize = 1;

    #endregion

    #region Speaker Mute

    private BaseObject _speakerMute;

    private string[] _speakerMuteAddressNames = new string[]
    {"MOD_SPEAKERMUTE_MUTE1_ALG0_MUTNOSLEALG7MUTE_ADDR",
      "MOD_SPEAKERMUTE_MUTE2_ALG0_MUTNOSLEALG8MUTE_ADDR",
      "MOD_SPEAKERMUTE_MUTE3_ALG0_MUTNOSLEALG9MUTE_ADDR",
    "MOD_SPEAKERMUTE_MUTE4_ALG0_MUTNOSLEALG10MUTE_ADDR",
    "MOD_SPEAKERMUTE_MUTE5_ALG0_MUTNOSLEALG13MUTE_ADDR",
    "MOD_SPEAKERMUTE_MUTE6_ALG0_MUTNOSLEALG14MUTE_ADDR",
      "MOD_SPEAKERMUTE_MUTE7_ALG0_MUTNOSLEALG15MUTE_ADDR",
      "MOD_SPEAKERMUTE_MUTE8_ALG0_MUTNOSLEALG16MUTE_ADDR"};

    private uint _speakerMuteSize = 1;

    #endregion

    #region Speaker ProgrammedSwitch

    private BaseObject _speakerProgrammedSwitch;

    /// <summary>
    /// Address names for the programmed-switch block, passed to BaseObject in the channel
    /// constructor.
    /// </summary>
    private string[] __speakerProgrammedSwitchAddressNames = new string[]
    {"MOD_GPIO_CONTROL_LED1_ISON_ADDR",
      "MOD_GPIO_CONTROL_LED2_ISON_ADDR",
      "MOD_GPIO_CONTROL_LED3_ISON_ADDR",
    "MOD_GPIO_CONTROL_LED4_ISON_ADDR",
    "MOD_GPIO_CONTROL_LED5_ISON_ADDR",
    "MOD_GPIO_CONTROL_LED6_ISON_ADDR",
      "MOD_GPIO_CONTROL_LED7_ISON_ADDR",
      "MOD_GPIO_CONTROL_LED8_ISON_ADDR"};

    private uint _speakerProgrammedSwitchSize = 1;

    #endregion

    #endregion

    public bool IsLatest = false;
    public int ID = 0;
    /// <summary>
    /// Version is a float, but ShortKey, Key, Description and CompareTo all format it with "0.0".
    /// For example, 2.04 shows as "2.0" and compares equal to 2.0.
    /// </summary>
    [DefaultValue(1.0)]
    public float Version = 1.0f;
    public string Name = "";
    /// <summary>
    /// ShortName starts as twelve spaces.
    /// </summary>
    public string ShortName = new string(' ', 12);

    /// <summary>
    /// Writes the speaker as XML, replacing any existing file at that path. It returns true on
    /// success; any failure comes out as an exception instead.
    /// </summary>
    public static bool Serialize(Speaker speaker, string fileName)
    {
      // For a bare name such as "speaker.xml", GetDirectoryName is empty, so no directory is
      // created and the file goes to the current directory.
      if (!string.IsNullOrEmpty(Path.GetDirectoryName(fileName)) && !Directory.Exists(Path.GetDirectoryName(fileName)))
      {
        Directory.CreateDirectory(Path.GetDirectoryName(fileName));
      }

      //Serialize the .xml speaker file.
      XmlSerializer serializer = new XmlSerializer(typeof(Speaker));
      TextWriter textWriter = new StreamWriter(fileName);
      serializer.Serialize(textWriter, speaker);
      textWriter.Close();

      return true;
    }

    /// <summary>
    /// Replaces the caller's reference with the newly read Speaker.
    /// </summary>
    public static bool Deserialize(ref Speaker speaker, string fileName)
    {
      //Deserialize the .xml speaker file.
      XmlSerializer serializer = new XmlSerializer(typeof(Speaker));
      TextReader textReader = new StreamReader(fileName);
      speaker = (Speaker)serializer.Deserialize(textReader);

      // Sets the delay block's addresses again from _speakerDelayAddressNames. If the file has no
      // SpeakerDelay element, _speakerDelay is still null here and this call throws.
      speaker.UpdateDelayAddresses();

      textReader.Close();

      return true;
    }

    /// <summary>
    /// Same as the ref overload, but returns the loaded Speaker.
    /// </summary>
    public static Speaker Deserialize(string fileName)
    {
      //Deserialize the .xml speaker file.
      XmlSerializer serializer = new XmlSerializer(typeof(Speaker));
      TextReader textReader = new StreamReader(fileName);
      Speaker speaker = (Speaker)serializer.Deserialize(textReader);

      speaker.UpdateDelayAddresses();
      
      textReader.Close();

      return speaker;
    }

    /// <summary>
    /// Needs _speakerDelay to be set first, either by the channel constructor or by
    /// deserialization.
    /// </summary>
    public void UpdateDelayAddresses()
    {
      _speakerDelay.UpdateAddresses(_speakerDelayAddressNames);
    }

    [XmlIgnore]
    public string ShortKey
    {
      get
      {
        // With ID 3 and Version 1.0 this gives "3.1.0". The "0.0" format uses the current culture,
        // so a comma-decimal culture gives "3.1,0".
        return ID.ToString() + "." + Version.ToString("0.0");
      }
    }

    [XmlIgnore]
    public string Key
    {
      get
      {
        // Unlike Description, Key does not special-case the name "NONE".
        return Name + " v" + Version.ToString("0.0");
      }
    }

    [XmlIgnore]
    public string Description
    {
      get
      {
        // The check ignores case and surrounding spaces, so " none " gives "DISABLED".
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

    /// <summary>
    /// Reads every block for the given channel from paramRam, each block built first from its size
    /// and names.
    /// </summary>
    public Speaker(int channelNumber, BaseParameterRAM paramRam)
    {
      _speakerGain = new BaseObject(_speakerGainSize, _speakerGainAddressNames);
      _speakerGain.ReadData(channelNumber, paramRam);

      _speakerEq = new BaseObject(_speakerEqSize, _speakerEqAddressNames);
      _speakerEq.ReadData(channelNumber, paramRam);

      _speakerEq2 = new BaseObject(_speakerEq2Size, _speakerEq2AddressNames);
      _speakerEq2.ReadData(channelNumber, paramRam);

      _speakerDelay = new BaseObject(_speakerDelaySize, _speakerDelayAddressNames);
      _speakerDelay.ReadData(channelNumber, paramRam);

      _speakerDynamics = new BaseObject(_speakerDynamicsSize, _speakerDynamicsAddressNames);
      _speakerDynamics.ReadData(channelNumber, paramRam);

      _speakerMute = new BaseObject(_speakerMuteSize, _speakerMuteAddressNames);
      _speakerMute.ReadData(channelNumber, paramRam);

      _speakerInvert = new BaseObject(_speakerInvertSize, _speakerInvertAddressNames);
      _speakerInvert.ReadData(channelNumber, paramRam);

      _speakerProgrammedSwitch = new BaseObject(_speakerProgrammedSwitchSize, __speakerProgrammedSwitchAddressNames);
      _speakerProgrammedSwitch.ReadData(channelNumber, paramRam);
    }
    /// <summary>
    /// Used by XmlSerializer. Every block stays null until its property is set from the XML.
    /// </summary>
    public Speaker() { }
    
    /// <summary>
    /// The public block properties are what XmlSerializer writes and reads. The private name arrays
    /// and sizes are not stored in the file.
    /// </summary>
    public BaseObject SpeakerGain
    {
      get { return _speakerGain; }
      set { _speakerGain = value; }
    }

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

    public BaseObject SpeakerDelay
    {
      get { return _speakerDelay; }
      set { _speakerDelay = value; }
    }

    public BaseObject SpeakerDynamics
    {
      get { return _speakerDynamics; }
      set { _speakerDynamics = value; }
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

    public BaseObject SpeakerProgrammedSwitch
    {
      get { return _speakerProgrammedSwitch; }
      set { _speakerProgrammedSwitch = value; }
    }

    /// <summary>
    /// channelNumber changes only the delay entry. Only invert is left out when null; the other
    /// blocks are added even if null.
    /// </summary>
    public List<BaseObject> GetBaseObjectList(int channelNumber)
    {
      List<BaseObject> baseObjectList = new List<BaseObject>();
      baseObjectList.Add(_speakerGain);
      baseObjectList.Add(_speakerEq);
      baseObjectList.Add(_speakerEq2);

      // The adjusted delay goes into newSpeakerDelay, built from _speakerDelay. That is the delay
      // object placed in the list.
      BaseObject newSpeakerDelay = new BaseObject(_speakerDelay);
      // For channels 5 and up, a first data line of "0x00, 0x00, 0x00, 0x0A, " (10 samples)
      // becomes "0x00, 0x00, 0x00, 0x0B, " (11 samples).
      if (channelNumber > 4)
      {
        //Increase the delay by one sample
        string data = newSpeakerDelay.Data[0];
        newSpeakerDelay.SetDataValue(0,
          SamplesToHexDataLine(
          HexDataToSamples(data) + 1)
          );
      }

      // Added in the slot where the delay belongs, so the order matches GetParameterList and
      // ReplaceParameterRAM.
      baseObjectList.Add(newSpeakerDelay);

      baseObjectList.Add(_speakerDynamics);
      baseObjectList.Add(_speakerMute);
      if (_speakerInvert != null)
      {
        baseObjectList.Add(_speakerInvert);
      }
      baseObjectList.Add(_speakerProgrammedSwitch);

      return baseObjectList;
    }

    /// <summary>
    /// Strips "0x", commas and spaces, then parses what remains as hex. For example, "0x00, 0x00,
    /// 0x01, 0x2C," becomes "0000012C", which is 300. Non-hex text throws FormatException, and more
    /// than eight significant hex digits throw OverflowException.
    /// </summary>
    private uint HexDataToSamples(string hexData)
    {
      string numberString = hexData.Trim().Replace("0x", "").Replace(",", "").Replace(" ", "");

      return uint.Parse(numberString, System.Globalization.NumberStyles.HexNumber);
    }

    /// <summary>
    /// Builds uppercase hex padded to eight digits, then emits four byte pairs as "0xNN, ", keeping
    /// the trailing comma and space. For example, 300 becomes "0000012C", then "0x00, 0x00, 0x01,
    /// 0x2C, ". Adding 1 to 0xFFFFFFFF wraps to 0 in the default unchecked context.
    /// </summary>
    private string SamplesToHexDataLine(uint writeValue)
    {
      string writeString = writeValue.ToString("X").PadLeft(8, '0');

      string finalString = "";

      for (int i = 0; i < 8; i += 2)
      {
        finalString += "0x" + writeString.Substring(i, 2) + ", ";
      }

      return finalString;
    }
    
    /// <summary>
    /// Returns the parameters in the same block order as GetBaseObjectList, with the same
    /// one-sample delay increase for channels above 4. A null block other than invert would throw
    /// here.
    /// </summary>
    public List<BaseParameter> GetParameterList(int channelNumber)
    {
      List<BaseParameter> paramList = _speakerGain.GetParameterList(channelNumber);

      paramList.AddRange(_speakerEq.GetParameterList(channelNumber));

      paramList.AddRange(_speakerEq2.GetParameterList(channelNumber)); 

      // Same delay adjustment as in GetBaseObjectList and ReplaceParameterRAM; the three must stay
      // in step.
      BaseObject newSpeakerDelay = new BaseObject(_speakerDelay);
      if (channelNumber > 4)
      {
        //Increase the delay by one sample
        string data = newSpeakerDelay.Data[0];
        newSpeakerDelay.SetDataValue(0,
          SamplesToHexDataLine(
          HexDataToSamples(data) + 1)
          );
      }

      paramList.AddRange(newSpeakerDelay.GetParameterList(channelNumber));
      

      paramList.AddRange(_speakerDynamics.GetParameterList(channelNumber));

      paramList.AddRange(_speakerMute.GetParameterList(channelNumber));

      if (_speakerInvert != null)
      {
        paramList.AddRange(_speakerInvert.GetParameterList(channelNumber));
      }

      paramList.AddRange(_speakerProgrammedSwitch.GetParameterList(channelNumber));

      return paramList;
    }

    /// <summary>
    /// Writes the blocks into paramRam in the fixed order. Because of &amp;&amp;, once one
    /// WriteData returns false no later block is written, so paramRam can be left partly updated
    /// while the method returns false.
    /// </summary>
    public bool ReplaceParameterRAM(int channelNumber, ref BaseParameterRAM paramRam)
    {
      bool ok = _speakerGain.WriteData(channelNumber, ref paramRam);
      ok = ok && _speakerEq.WriteData(channelNumber, ref paramRam);
      ok = ok && _speakerEq2.WriteData(channelNumber, ref paramRam);

      BaseObject newSpeakerDelay = new BaseObject(_speakerDelay);
      if (channelNumber > 4)
      {
        //Increase the delay by one sample
        string data = newSpeakerDelay.Data[0];
        newSpeakerDelay.SetDataValue(0,
          SamplesToHexDataLine(
          HexDataToSamples(data) + 1)
          );
      }
      // The adjusted delay is written, not _speakerDelay, so channels 5 to 8 receive one extra
      // sample.
      ok = ok && newSpeakerDelay.WriteData(channelNumber, ref paramRam);

      ok = ok && _speakerDynamics.WriteData(channelNumber, ref paramRam);
      ok = ok && _speakerMute.WriteData(channelNumber, ref paramRam);
      // Invert is skipped when absent, and ok keeps its value from the earlier blocks.
      if (_speakerInvert != null)
      {
        ok = ok && _speakerInvert.WriteData(channelNumber, ref paramRam);
      }
      ok = ok && _speakerProgrammedSwitch.WriteData(channelNumber, ref paramRam);
      return ok;
    }

    #region IComparable<Speaker> Members

    /// <summary>
    /// Compare Speaker objects.  
    /// Compares their Version properties.  Null is considered to evaluate as less than itself.
    /// </summary>
    /// <param name="other">Speaker</param>
    /// <returns>0 if equal, 1 (greater than) if the other object is null, else comparison of Version.</returns>
    public int CompareTo(Speaker other)
    {
      // A non-null speaker sorts after null.
      if (object.ReferenceEquals(other, null))
      {
        return 1;
      }

      // Formats Version with one decimal under the invariant culture and parses it as
      // System.Version. For example, 2.0 versus 1.9 becomes (2,0) against (1,9), a positive
      // result. A negative Version makes the Version constructor throw.
      Version thisVersion = new Version(this.Version.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture));
      Version otherVersion = new Version(other.Version.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture));

      return thisVersion.CompareTo(otherVersion);
    }

    /// <summary>
    /// Generalized Compare given two Speakers.  
    /// Null is considered to evaluate as less than itself.
    /// Compares their Version properties.  Null is considered to evaluate as less than itself.
    /// </summary>
    /// <param name="left">Speaker</param>
    /// <param name="right">Speaker</param>
    /// <returns>0 if equal, -1 (less than) if the left object is null, else comparison of Version.</returns>
    public static int Compare(Speaker left, Speaker right)
    {
      // If they're the same object, or both are null, short-circuit
      if (object.ReferenceEquals(left, right))
      {
        // Covers both the same instance and both arguments being null.
        return 0;
      }

      // Check for null on left side.
      if (object.ReferenceEquals(left, null))
      {
        // A null left side sorts before any speaker.
        return -1;  // null is always less
      }

      // The right side may be null here; CompareTo returns 1 in that case.
      return left.CompareTo(right);
    }

    #endregion

    #region IComparable Members

    /// <summary>
    /// Compare Speaker objects.  
    /// Compares their Version properties.  Null is considered to evaluate as less than itself.
    /// </summary>
    /// <param name="obj">Object used for comparison</param>
    /// <returns>0 if equal, 1 (greater than) if the other object is null, else comparison of Version.</returns>
    public int CompareTo(object obj)
    {
      if (obj == null)
      {
        // Any instance compares greater than null.
        return 1;
      }

      Speaker other = obj as Speaker;
      if (other == null)
      {
        // A non-null object of another type cannot be ordered against a Speaker.
        throw new ArgumentException("A Speaker object is required for comparison.", "obj");
      }

      return this.CompareTo(other);
    }

    #endregion

    #region Object Overrides

    /// <summary>
    /// Override for the Equals method.  Defines equality of two Speaker objects.
    /// </summary>
    /// <param name="obj">Object to comare with "this" object.</param>
    /// <returns>Boolean value.</returns>
    public override bool Equals(object obj)
    {
      Speaker other = obj as Speaker;

      // Null object is only equal to itself.
      if (object.ReferenceEquals(other, null))
      {
        return false;
      }

      // Two different speakers with equal formatted versions, such as 1.0 and 1.04, are Equal.
      return (this.CompareTo(other) == 0);
    }

    /// <summary>
    /// Hash code for Speaker.
    /// </summary>
    /// <returns>hash code for the Speaker.</returns>
    public override int GetHashCode()
    {
      // The hash is the character code of the first character of Version.ToString(). For example,
      // 1.0 gives '1' (49), and so does 12.5.
      char[] chars = this.Version.ToString().ToCharArray();

      return chars[0];
    }

    #endregion

    #region Operator Overriding

    /// <summary>
    /// Equality test between Speaker objects.
    /// </summary>
    /// <param name="left">Left side of equality</param>
    /// <param name="right">Right side of equality</param>
    /// <returns></returns>
    public static bool operator ==(Speaker left, Speaker right)
    {
      // null == null is true, and null == speaker is false. Otherwise the result comes from
      // Equals, which compares versions only.
      if (object.ReferenceEquals(left, null))
      {
        return object.ReferenceEquals(right, null);
      }

      return left.Equals(right);
    }

    /// <summary>
    /// Negated equality test between Speaker objects.
    /// </summary>
    /// <param name="left">Left side of non-equality</param>
    /// <param name="right">Right side of non-equality</param>
    /// <returns></returns>
    public static bool operator !=(Speaker left, Speaker right)
    {
      // Defined through == so the null handling is the same.
      return !(left == right);
    }

    /// <summary>
    /// Less than test.
    /// </summary>
    /// <param name="left">Left side of inequality</param>
    /// <param name="right">Right side of inequality</param>
    /// <returns></returns>
    public static bool operator <(Speaker left, Speaker right)
    {
      // Check for null on left side.
      // No need to check right side since compareTo does so.
      return Compare(left, right) < 0;
    }

    /// <summary>
    /// Greater than test.
    /// </summary>
    /// <param name="left">Left side of inequality</param>
    /// <param name="right">Right side of inequality</param>
    /// <returns></returns>
    public static bool operator >(Speaker left, Speaker right)
    {
      // Check for null on left side.
      // No need to check right side since compareTo does so.
      return Compare(left, right) > 0;
    }

    #endregion

  }
}
