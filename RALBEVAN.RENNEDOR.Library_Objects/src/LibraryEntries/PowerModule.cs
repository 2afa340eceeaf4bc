using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;
using System.Collections.Generic;

namespace RALBEVAN.RENNEDOR.Library_Objects.LibraryEntries
{
  /// <summary>
  /// Serializable structure for Power modules.
  /// </summary>
  [XmlRootAttribute("PowerModule", Namespace = "RALBEVAN.RENNEDOR_Library_Creator.LibraryEntries.PowerModule", IsNullable = false)]
  public class PowerModule : System.IComparable, System.IComparable<PowerModule>
  {
    private BaseObject _powerModuleGainEq;

    /// <summary>
    /// Eight names, CH1 to CH8 in order. They are passed to BaseObject together with the size
    /// below.
    /// </summary>
    private string[] _powerModuleGainEqAddressNames = new string[]
    {"MOD_POWERMODULEGAIN_PARAMEQCH1_ALG0_STAGE0_B0_ADDR",
      "MOD_POWERMODULEGAIN_PARAMEQCH2_ALG0_STAGE0_B0_ADDR",
      "MOD_POWERMODULEGAIN_PARAMEQCH3_ALG0_STAGE0_B0_ADDR",
    "MOD_POWERMODULEGAIN_PARAMEQCH4_ALG0_STAGE0_B0_ADDR",
    "MOD_POWERMODULEGAIN_PARAMEQCH5_ALG0_STAGE0_B0_ADDR",
    "MOD_POWERMODULEGAIN_PARAMEQCH6_ALG0_STAGE0_B0_ADDR",
      "MOD_POWERMODULEGAIN_PARAMEQCH7_ALG0_STAGE0_B0_ADDR",
      "MOD_POWERMODULEGAIN_PARAMEQCH8_ALG0_STAGE0_B0_ADDR"};

    private uint _powerModuleGainEqSize = 10;

    private BaseObject _powerModuleClipLimit;

    private string[] _powerModuleClipLimitAddressNames = new string[]
    {
      "MOD_POWERMODULEGAIN_CLIPLIMITCH_1_ALG0_MONNOPOSGAIN3DBFIX10_ADDR",
      "MOD_POWERMODULEGAIN_CLIPLIMITCH_2_ALG0_MONNOPOSGAIN3DBFIX20_ADDR",
      "MOD_POWERMODULEGAIN_CLIPLIMITCH_3_ALG0_MONNOPOSGAIN3DBFIX30_ADDR",
      "MOD_POWERMODULEGAIN_CLIPLIMITCH_4_ALG0_MONNOPOSGAIN3DBFIX40_ADDR",
      "MOD_POWERMODULEGAIN_CLIPLIMITCH_5_ALG0_MONNOPOSGAIN3DBFIX50_ADDR",
      "MOD_POWERMODULEGAIN_CLIPLIMITCH_6_ALG0_MONNOPOSGAIN3DBFIX60_ADDR",
      "MOD_POWERMODULEGAIN_CLIPLIMITCH_7_ALG0_MONNOPOSGAIN3DBFIX70_ADDR",
      "MOD_POWERMODULEGAIN_CLIPLIMITCH_8_ALG0_MONNOPOSGAIN3DBFIX80_ADDR"
    };

    private uint _powerModuleClipLimitSize = 44;

    public bool IsLatest = false;
    public int ID = 0;
    public int Version = 1;
    public string Name = "";
    public string ShortName = new string(' ', 4);

    
    [XmlIgnore]
    public string ShortKey
    {
      get
      {
        // ID 3 with Version 2 gives "3.2".
        return ID.ToString() + "." + Version.ToString();
      }
    }

    [XmlIgnore]
    public string Key
    {
      get
      {
        // Same text as Description, for example "Amp v2".
        return Description;
      }
    }

    [XmlIgnore]
    public string Description
    {
      get
      {
        return Name + " v" + Version.ToString();
      }
    }

    /// <summary>
    /// Creates the target folder if needed and overwrites an existing file. Returns true whenever
    /// it returns; failures surface as exceptions.
    /// </summary>
    public static bool Serialize(PowerModule powerModule, string fileName)
    {
      if (!string.IsNullOrEmpty(Path.GetDirectoryName(fileName)) && !Directory.Exists(Path.GetDirectoryName(fileName)))
      {
        Directory.CreateDirectory(Path.GetDirectoryName(fileName));
      }

      //Serialize the .xml power module file.
      XmlSerializer serializer = new XmlSerializer(typeof(PowerModule));
      TextWriter textWriter = new StreamWriter(fileName);
      serializer.Serialize(textWriter, powerModule);
      textWriter.Close();

      return true;
    }

    /// <summary>
    /// Replaces the caller's reference with a new instance read from the file. Address-name arrays
    /// are not serialized, so the loaded object holds their initializer values.
    /// </summary>
    public static bool Deserialize(ref PowerModule powerModule, string fileName)
    {
      //Deserialize the .xml power module file.
      XmlSerializer serializer = new XmlSerializer(typeof(PowerModule));
      TextReader textReader = new StreamReader(fileName);
      powerModule = (PowerModule)serializer.Deserialize(textReader);
      textReader.Close();

      return true;
    }

    public static PowerModule Deserialize(string fileName)
    {
      //Deserialize the .xml powermodule file.
      XmlSerializer serializer = new XmlSerializer(typeof(PowerModule));
      TextReader textReader = new StreamReader(fileName);
      PowerModule powerModule = (PowerModule)serializer.Deserialize(textReader);
      textReader.Close();

      return powerModule;
    }

    /// <summary>
    /// Reads the gain block and then the clip-limit block for one channel from paramRam.
    /// </summary>
    public PowerModule(int channelNumber, BaseParameterRAM paramRam)
    {
      _powerModuleGainEq = new BaseObject(_powerModuleGainEqSize, _powerModuleGainEqAddressNames);
      _powerModuleGainEq.ReadData(channelNumber, paramRam);

      _powerModuleClipLimit = new BaseObject(_powerModuleClipLimitSize, _powerModuleClipLimitAddressNames);
      _powerModuleClipLimit.ReadData(channelNumber, paramRam);

    }
    /// <summary>
    /// Used by XmlSerializer. Both blocks stay null until set from XML or through the properties.
    /// </summary>
    public PowerModule() { }

    public BaseObject PowerModuleGain
    {
      get { return _powerModuleGainEq; }
      set { _powerModuleGainEq = value; }
    }

    public BaseObject PowerModuleClipLimit
    {
      get { return _powerModuleClipLimit; }
      set { _powerModuleClipLimit = value; }
    }

    public List<BaseObject> GetBaseObjectList()
    {
      List<BaseObject> baseObjectList = new List<BaseObject>();
      baseObjectList.Add(_powerModuleGainEq);
      baseObjectList.Add(_powerModuleClipLimit);
      return baseObjectList;
    }

    public List<BaseParameter> GetParameterList(int channelNumber)
    {
      // Gain parameters come first, then the clip-limit parameters.
      List<BaseParameter> paramList = _powerModuleGainEq.GetParameterList(channelNumber);

      paramList.AddRange(_powerModuleClipLimit.GetParameterList(channelNumber));
        
      return paramList;
    }

    public bool ReplaceParameterRAM(int channelNumber, ref BaseParameterRAM paramRam)
    {
      // The clip limit is written only if the gain write succeeded. Otherwise paramRam keeps only
      // the gain write's effects and the result is false.
      bool ok = _powerModuleGainEq.WriteData(channelNumber, ref paramRam);

      ok = ok && _powerModuleClipLimit.WriteData(channelNumber, ref paramRam);

      return ok;
    }

    #region IComparable<PowerModule>

    /// <summary>
    /// Compare PowerModule objects.  
    /// Compares their Version properties.  Null is considered to evaluate as less than itself.
    /// </summary>
    /// <param name="other">PowerModule</param>
    /// <returns>0 if equal, 1 (greater than) if the other object is null, else comparison of Version.</returns>
    public int CompareTo(PowerModule other)
    {
      if (object.ReferenceEquals(other, null))
      {
        return 1;
      }

      // Only Version takes part; ID and Name are ignored, so modules with equal versions compare
      // and test equal. A negative Version makes the System.Version constructor throw
      // ArgumentOutOfRangeException.
      Version thisVersion = new Version(this.Version, 0);
      Version otherVersion = new Version(other.Version, 0);

      return thisVersion.CompareTo(otherVersion);
    }

    /// <summary>
    /// Generalized Compare given two PowerModules.  
    /// Null is considered to evaluate as less than itself.
    /// Compares their Version properties.  Null is considered to evaluate as less than itself.
    /// </summary>
    /// <param name="left">PowerModule</param>
    /// <param name="right">PowerModule</param>
    /// <returns>0 if equal, -1 (less than) if the left object is null, else comparison of Version.</returns>
    public static int Compare(PowerModule left, PowerModule right)
    {
      // If they're the same object, or both are null, short-circuit
      if (object.ReferenceEquals(left, right))
      {
        return 0;
      }

      // Check for null on left side.
      if (object.ReferenceEquals(left, null))
      {
        // A null left sorts first. A null right is handled by CompareTo returning 1.
        return -1;  // null is always less
      }

      return left.CompareTo(right);
    }

    #endregion


    #region IComparable Members

    /// <summary>
    /// Compare PowerModule objects.  
    /// Compares their Version properties.  Null is considered to evaluate as less than itself.
    /// </summary>
    /// <param name="obj">Object used for comparison</param>
    /// <returns>0 if equal, 1 (greater than) if the other object is null, else comparison of Version.</returns>
    public int CompareTo(object obj)
    {
      if (obj == null)
      {
        // A null argument sorts before this instance. Any non-PowerModule argument throws
        // ArgumentException.
        return 1;
      }

      PowerModule other = obj as PowerModule;
      if (other == null)
      {
        throw new ArgumentException("A PowerModule object is required for comparison.", "obj");
      }

      return this.CompareTo(other);
    }

    #endregion

    #region Inherited from Object

    /// <summary>
    /// Override for the Equals method.
    /// </summary>
    /// <param name="obj">Object to compare with "this" object.</param>
    /// <returns>Boolean value.</returns>
    public override bool Equals(object obj)
    {
      // Anything that is not a PowerModule, null included, is unequal.
      PowerModule other = obj as PowerModule;

      // Null object is only equal to itself.
      if (object.ReferenceEquals(other, null))
      {
        return false;
      }

      return (this.CompareTo(other) == 0);
    }

    /// <summary>
    /// Hash code for PowerModule.
    /// </summary>
    /// <returns></returns>
    public override int GetHashCode()
    {
      // The hash is the first character of Version's text, so Version 12 and Version 1 both give
      // '1', which is 49. Equal versions always hash alike, as Equals requires.
      char[] chars = this.Version.ToString().ToCharArray();

      return chars[0];
    }

    #endregion

    #region Operator Overriding

    /// <summary>
    /// Equality test between PowerModule objects.
    /// </summary>
    /// <param name="left">Left side of equality</param>
    /// <param name="right">Right side of equality</param>
    /// <returns></returns>
    public static bool operator ==(PowerModule left, PowerModule right)
    {
      if (object.ReferenceEquals(left, null))
      {
        // Two nulls are equal. A null left with a non-null right is not.
        return object.ReferenceEquals(right, null);
      }

      return left.Equals(right);
    }

    /// <summary>
    /// Negated equality test between PowerModule objects.
    /// </summary>
    /// <param name="left">Left side of non-equality</param>
    /// <param name="right">Right side of non-equality</param>
    /// <returns></returns>
    public static bool operator !=(PowerModule left, PowerModule right)
    {
      return !(left == right);
    }

    /// <summary>
    /// Less than test.
    /// </summary>
    /// <param name="left">Left side of inequality</param>
    /// <param name="right">Right side of inequality</param>
    /// <returns></returns>
    public static bool operator <(PowerModule left, PowerModule right)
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
    public static bool operator >(PowerModule left, PowerModule right)
    {
      // Check for null on left side.
      // No need to check right side since compareTo does so.
      return Compare(left, right) > 0;
    }

    #endregion

  }
}
