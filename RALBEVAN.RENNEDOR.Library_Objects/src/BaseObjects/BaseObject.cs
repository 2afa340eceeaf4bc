using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Collections.Concurrent;

namespace RALBEVAN.RENNEDOR.Library_Objects.BaseObjects
{
    /// <summary>
    /// This class is the most basic class it relates addresses in the dsp to a certain addresslist
    /// </summary>
    public class BaseObject
    {
        /// <summary>
        /// Needed by XmlSerializer; addresses stay zero until ChannelAddressName is set.
        /// </summary>
        public BaseObject()
        {
        }

        public BaseObject(UInt32 size, UInt32[] channelAddress)
        {
            _size = size;
            _channelAddress = channelAddress;
        }

        public BaseObject(UInt32 size, string[] channelAddressNames)
        {
            _size = size;
            _channelAddressNames = channelAddressNames;
            updateAddresses();
        }

        /// <summary>
        /// startingAddress is not used; this behaves like the two-argument constructor.
        /// </summary>
        public BaseObject(UInt32 size, string[] channelAddressNames, int startingAddress)
        {
            _size = size;
            _channelAddressNames = channelAddressNames;
            updateAddresses();
        }

        public BaseObject(BaseObject baseObjectToCopy)
        {
            _size = baseObjectToCopy.Size;
            // The name array is shared with the source object, while the address array and
            // parameters are copied.
            _channelAddressNames = baseObjectToCopy.ChannelAddressName;
            _channelAddress = baseObjectToCopy.ChannelAddress == null ? null : (UInt32[])baseObjectToCopy.ChannelAddress.Clone();

            // more complex copy so that parameters list reference new objects
            _parameterList = new List<BaseParameter>();

            foreach (BaseParameter param in baseObjectToCopy.ParameterList)
            {
                this._parameterList.Add(param.Clone());
            }
        }

        private UInt32 _size; 
        /// <summary>
        /// Fixed at eight entries, so name arrays longer than eight fail in updateAddresses.
        /// </summary>
        private UInt32[] _channelAddress=new UInt32[8];
        private string[] _channelAddressNames = new string[] { "", "", "", "", "", "", "", "" };
        private List<BaseParameter> _parameterList = new List<BaseParameter>();

        public UInt32 Size
        {
            get { 
                return this._size; 
            }

            set{ 
                this._size = value;
            }
        }

        public string[] ChannelAddressName
        {
            get { 
                return this._channelAddressNames;
            }

            // Setting names, including through XML deserialization, recomputes the numeric
            // addresses.
            set { 
                this._channelAddressNames = value;
                this.updateAddresses();
            }
        }

        private void updateAddresses()
        {
            for (int i = 0; i < _channelAddressNames.Length; i++) {
                _channelAddress[i] = Library.NameToAddress(_channelAddressNames[i]);
            }
        }

        public void UpdateAddresses(string[] channelAddressNames)
        {
            _channelAddressNames = channelAddressNames;
            updateAddresses();
        }

        /// <summary>
        /// Not saved to XML because it is rebuilt from the address names when they are set.
        /// </summary>
        [XmlIgnore]
        public UInt32[] ChannelAddress
        {
            get {
                return this._channelAddress;
            }

            set {
                this._channelAddress = value;
            }
        }

        public BaseParameter[] ParameterList
        {
            // Returns a copy of the array, so replacing elements in it does not change the list,
            // though the parameter objects are shared.
            get
            {
                BaseParameter[] returnParameterList = new BaseParameter[_parameterList.Count];
                this._parameterList.CopyTo(returnParameterList);
                return returnParameterList;
            }

            set {
                // important to keep the reference
                if (value == null) {
                    return;
                }

                BaseParameter[] returnParameterList = value;                
                _parameterList.Clear();
                foreach (BaseParameter param in returnParameterList) {
                    _parameterList.Add(param);
                }
            }
        }

        public void InitParameterList()
        {
            _parameterList.Clear();
            for (int i = 0; i < _size; i++) {
                BaseParameter param = new BaseParameter();
                _parameterList.Add(param);
            }
        }

        public void SetDataValue(int Index, string value)
        {
            _parameterList[Index].Data = value;
        }


        /// <summary>
        /// This is a list of same size as _addressList that contains the hex values
        /// in string format analagous to what would be read or written to the DSP.
        /// </summary>
        [XmlIgnore]
        public string[] Data
        {
            get {
                string[] Data = new string[_parameterList.Count];
                int i = 0;
                foreach (BaseParameter param in _parameterList) {
                    Data[i] = param.Data;
                    i++;
                }
                return Data;
            }
        }

        /// <summary>
        /// These offsets and the transition address are used by the RALLAREX read and write methods and
        /// by ReplaceParams.
        /// </summary>
        static public int page1Offset = -16;
        static public int page2Offset = -7558;
        static public int pageTransition = 10000;

        public bool ReadData(int channel, BaseParameterRAM parameterRam, bool IsRallarex)
        {
            _parameterList.Clear();
            UInt32 address = this._channelAddress[channel - 1];

            // The two checks run in sequence, so an address moved by the first check is tested
            // again by the second.
            if (IsRallarex == true && address <= pageTransition) {
                address = address + (UInt32)page1Offset + 16;
            }

            if (IsRallarex == true && address > pageTransition) {
                address = address + (UInt32)page2Offset + 16;
            }


            // go through the parameterRam and add objects to the 
            foreach (BaseParameter parameter in parameterRam.ParameterList) {
                // Collects every parameter whose address falls in [address, address + size); the
                // parameter objects are shared with parameterRam, not copied.
                if ((parameter.Address >= address) && (parameter.Address < (address + this._size))) {
                    _parameterList.Add(parameter);
                }
            }

            return true;

        }


        /// <summary>
        /// Returns whether data was read or not.  For each instance of a Base Object, it 
        /// has a size and an address of where it lies in DSP memory.  Read the Parameter RAM
        /// and look to see if there is a match based on the address there.  
        /// </summary>
        public bool ReadData(int channel, BaseParameterRAM parameterRam)
        {
           
            // The list is rebuilt from scratch, so if no address matches, it ends up empty.
            _parameterList.Clear();

            // go through the parameterRam and add objects to the 
            foreach (BaseParameter parameter in parameterRam.ParameterList)
            {
                // Channel is 1-based, so channel 0 or above 8 throws.
                if ((parameter.Address >= this._channelAddress[channel-1]) && (parameter.Address < (this._channelAddress[channel-1] + this._size)))
                {
                    _parameterList.Add(parameter);
                }
            }

            return true;
        }


        public List<BaseParameter> GetParameterList(int channelNumber)
        {
            List<BaseParameter> parameterList = new List<BaseParameter>();

            // Needs at least _size parameters loaded, otherwise indexing throws.
            for (int i = 0; i < _size; i++)
            {
                // Builds new parameters at consecutive addresses from the channel base, leaving
                // the stored ones unchanged.
                BaseParameter param = new BaseParameter(this._parameterList[i].Data, this._channelAddress[channelNumber - 1] + Convert.ToUInt32(i));
                parameterList.Add(param);
            }
            return parameterList;
        }

        public bool WriteData(int channel, ref BaseParameterRAM parameterRam)
        {
            UInt32 Add = this._channelAddress[channel - 1];
            for (int i = 0; i < _size; i++) {
                BaseParameter param = new BaseParameter(this._parameterList[i].Data, this._channelAddress[channel - 1] + Convert.ToUInt32(i));
                // The parameter RAM list is indexed directly by address, so an address beyond its
                // length throws.
                parameterRam.ParameterList[Convert.ToInt32(param.Address)] = param;
            }
            return true;
        }

        public bool WriteDataRallarex(int channel, ref BaseParameterRAM parameterRam)
        {
            Int32 Add = 0;
            UInt32 Add1 = this._channelAddress[channel - 1];
            for (int i = 0; i < _size; i++) {

                Add = Convert.ToInt32(this._channelAddress[channel - 1]);

                // At or above the transition the extra -16 is applied as well, for example 10016
                // becomes 10016 - 7558 - 16 = 2442.
                if (Add < pageTransition) {
                    Add = Add + page1Offset;
                } else {
                    Add = Add + page2Offset - 16;
                }

                // Unlike ReadData with IsRallarex, this does not add 16 back, so the two address
                // mappings differ.
                BaseParameter param = new BaseParameter(this._parameterList[i].Data, Convert.ToUInt32(Add+i));
                parameterRam.ParameterList[Convert.ToInt32(param.Address)] = param;
            }
            return true;
        }


        /// <summary>
        /// Each key is a starting address and its strings fill consecutive addresses, after the
        /// same page offsets as WriteDataRallarex.
        /// </summary>
        public static bool ReplaceParams(ConcurrentDictionary<UInt16, List<string>> dspRegisterMap, ref BaseParameterRAM parameterRam)
        {
            Int32 Add = 0;
            foreach (KeyValuePair<UInt16, List<string>> DictPair in dspRegisterMap) {

                int p = DictPair.Value.Count;
                Add = Convert.ToInt32(DictPair.Key);
                if (Add < pageTransition) {
                    Add = Add + page1Offset;
                } else {
                    // Same mapping as WriteDataRallarex, for example key 5 becomes 5 - 16 = -11, and
                    // the conversion to UInt32 then throws.
                    Add = Add + page2Offset - 16;
                }

                for (int i = 0; i < p; i++) {

                    BaseParameter param = new BaseParameter(DictPair.Value[i], Convert.ToUInt32(Add+i));
                    parameterRam.ParameterList[Convert.ToInt32(param.Address)] = param;
                }
            }
            return true;
        }





        /// <summary>
        /// Gets the value based on the data associated with the _address lines
        /// </summary>
        /// <returns></returns>
        public double GetValue(int index)
        {
            string hexDataLine = this._parameterList[index].Data;
            return WriteValueToReadBackValue(HexDataToWriteValue(hexDataLine));
        }


        /// <summary>
        /// Gets the value based on the data associated with the _address lines
        /// </summary>
        /// <returns></returns>
        public double GetValueRallarex(int index)
        {
            string hexDataLine = this._parameterList[index].Data;
            return WriteValueToReadBackValueRallarex(HexDataToWriteValue(hexDataLine));
        }

        /// <summary>
        /// Sets the value
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        public void SetValue(int index, double value)
        {
            string hexDataLine = WriteValueToHexDataLine(ReadBackValueToWriteValue(value));
            this._parameterList[index].Data = hexDataLine;
        }


        /// <summary>
        /// Sets the value
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        public void SetValueRallarex(int index, double value)
        {
            string hexDataLine = WriteValueToHexDataLine(ReadBackValueToWriteValueRallarex(value));
            this._parameterList[index].Data = hexDataLine;
        }


        /// <summary>
        /// This converts the hex Data to the write value which is an int
        /// </summary>
        /// <param name="hexData"></param>
        /// <returns></returns>
        private int HexDataToWriteValue(string hexData)
        {
            string data = "0x"+hexData.Trim().Replace("0x", "").Replace(",", "").Replace(" ", "");
            // Once "0x" is added at the front, a leading "0x0F" becomes "FF", so "0x0F, 0xFF, ..."
            // parses as a negative Int32.
            string hexDataNoSpaces = data.Trim().Replace("0x0F", "FF").Replace("0x", "");
            return Int32.Parse(hexDataNoSpaces, System.Globalization.NumberStyles.HexNumber);
        }


        /// <summary>
        ///  Shift down 23 places = same as taking 2^23
        /// </summary>
        /// <param name="writeValue"></param>
        private double WriteValueToReadBackValue(int writeValue)
        {
            // A signed value with 23 fractional bits, so 0x00800000 is 1.0 and negative words give
            // negative values.
            return (double)writeValue / Math.Pow(2, 23);
        }


        /// <summary>
        /// Converts a readBackValue to a WriteValue
        /// </summary>
        /// <param name="readBackValue"></param>
        /// <returns></returns>
        private int ReadBackValueToWriteValue(double readBackValue)
        {
            return (int)(Math.Round(readBackValue * Math.Pow(2, 23)));
        }

        /// <summary>
        ///  Shift down 24 places = same as taking 2^24
        /// </summary>
        /// <param name="writeValue"></param>
        private double WriteValueToReadBackValueRallarex(int writeValue)
        {
            // The RALLAREX form uses 24 fractional bits, so 0x01000000 is 1.0.
            return (double)writeValue / Math.Pow(2, 24);
        }


        /// <summary>
        /// Converts a readBackValue to a WriteValue
        /// </summary>
        /// <param name="readBackValue"></param>
        /// <returns></returns>
        private int ReadBackValueToWriteValueRallarex(double readBackValue)
        {
            return (int)(Math.Round(readBackValue * Math.Pow(2, 24)));
        }


        /// <summary>
        /// Converts to hex data line
        /// </summary>
        /// <param name="writeValue"></param>
        /// <returns></returns>
        private string WriteValueToHexDataLine(int writeValue)
        {
            // Negative values print as eight hex digits in two's complement, so the padding only
            // affects positive values.
            string writeValueString = writeValue.ToString("X").PadLeft(8, '0');
            string hexDataLin = "";
            for (int i = 0; i < 8; i = i + 2)
            {
                hexDataLin = hexDataLin + "0x" + writeValueString.Substring(i, 2) + ", ";
            }
            return hexDataLin;
        }

    }
}
