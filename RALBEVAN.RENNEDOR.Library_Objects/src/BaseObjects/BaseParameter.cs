using System;

namespace RALBEVAN.RENNEDOR.Library_Objects.BaseObjects
{
  /// <summary>
  /// BaseParameter holds a unit of DSP parameter memory.
  /// </summary>
  public class BaseParameter
  {
    #region Data Members

    /// <summary>
    /// Address of base parameter.
    /// </summary>
    public uint Address;

    /// <summary>
    /// Page of base parameter.
    /// </summary>
    public byte PageNumber;

    /// <summary>
    /// Hex Data of base parameter.
    /// </summary>
    public string Data = "";

    /// <summary>
    /// Parameter name of base parameter
    /// Used for linking base parameters to EZ-Configurator parameters.
    /// </summary>
    public string ParameterName = "";

    /// <summary>
    /// Cell name of base parameter.
    /// Used for linking parameter cells to EZ-Configurator parameters.
    /// </summary>
    public string CellName = "";

    #endregion

    #region Constructors

    /// <summary>
    /// Create BaseParameter.
    /// </summary>
    public BaseParameter() { }

    /// <summary>
    /// Create BaseParameter.
    /// </summary>
    /// <param name="data">Hex string data.</param>
    /// <param name="address">Address of base parameter.</param>
    public BaseParameter(string data, uint address)
    {
      // The two-argument form places the parameter on page 0.
      this.intialize(data, address, 0, "");
    }

    /// <summary>
    /// Create BaseParameter.
    /// </summary>
    /// <param name="data">Hex string data.</param>
    /// <param name="address">Address of base parameter.</param>
    public BaseParameter(string data, uint address, byte pageNumber)
    {
      this.intialize(data, address, pageNumber, "");
    }

    #endregion

    #region Implementation

    /// <summary>
    /// Initialize a new BaseParameter.
    /// </summary>
    /// <param name="data">Hex string data.</param>
    /// <param name="address">Address of base parameter.</param>
    /// <param name="pageNumber">Base parameter page number.</param>
    /// <param name="parameterName">Base parameter name.</param>
    private void intialize(string data, uint address, byte pageNumber, string parameterName)
    {
      Data = data;
      Address = address;
      PageNumber = pageNumber;
    }

    /// <summary>
    /// Create a copy of this BaseParameter.
    /// </summary>
    /// <returns>New reference BaseParameter.</returns>
    public virtual BaseParameter Clone()
    {
      // Returns a separate instance, so later changes to its fields leave this one as it is.
      BaseParameter newBaseParameter = new BaseParameter();
      newBaseParameter.Data = this.Data;
      newBaseParameter.Address = this.Address;
      newBaseParameter.PageNumber = this.PageNumber;
      newBaseParameter.ParameterName = this.ParameterName;
      newBaseParameter.CellName = this.CellName;

      return newBaseParameter;
    }

    /// <summary>
    /// Override of Object ToString().
    /// Prints BaseParameter as [Address-Data]
    /// </summary>
    /// <returns>string</returns>
    public override string ToString()
    {
      // Address prints in decimal, not hex: address 16 with data "0x0A" gives "16-0x0A".
      return this.Address.ToString() + "-" + this.Data;
    }

    #endregion
  }
}
