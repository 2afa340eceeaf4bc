/*
 * Holds a parameter RAM image as an ordered list of BaseParameter entries, built either by
 * scanning C header text or by XML deserialization. The stream constructors skip lines up to one
 * of two array-opening lines, then turn each later line into a BaseParameter with consecutive
 * addresses from zero, stopping at the closing "};" line or end of stream. XML round-trips go
 * through ParameterArray, because the list property is ignored by the serializer. GetParameterRAM
 * joins every entry's Data in list order.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

namespace RALBEVAN.RENNEDOR.Library_Objects.BaseObjects
{
    [XmlRoot("ParameterRAM", Namespace = "RALBEVAN.RENNEDOR_Library_Creator.BaseParameterRAM",
        IsNullable = false)]
    public class BaseParameterRAM
    {
        /// <summary>
        /// Two header forms are accepted; a line must match one exactly, with no extra whitespace,
        /// to count as the start.
        /// </summary>
        private const string _startOfParamRam = "ADI_REG_TYPE Param_Data[PARAM_SIZE] = {";
        private const string _startOfParamRamVer4 = "ADI_REG_TYPE Param_Data_IC_1[PARAM_SIZE_IC_1] = {";
        private const string _endOfParamRam = "};";
        private List<BaseParameter> _parameterList = new List<BaseParameter>();

        #region Serialization Methods
        public static bool Serialize(BaseParameterRAM parameterRAM, string fileName)
        {
            // The directory is created only when the path has a directory part, so a bare file
            // name is written to the current directory.
            if (!string.IsNullOrEmpty(Path.GetDirectoryName(fileName)) && !Directory.Exists(Path.GetDirectoryName(fileName)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fileName)); 
            }
            XmlSerializer serializer = new XmlSerializer(typeof(BaseParameterRAM));
            TextWriter writer = new StreamWriter(fileName);
            serializer.Serialize(writer, parameterRAM);
            writer.Close();
            // Returns true on every path that completes; failures surface as exceptions.
            return true;
        }

        public static BaseParameterRAM Deserialize(string fileName)
        {
            BaseParameterRAM retVal;
            XmlSerializer xs = new XmlSerializer(typeof(BaseParameterRAM));
            TextReader reader = new StreamReader(fileName);
            retVal = (BaseParameterRAM)xs.Deserialize(reader);
            reader.Close();
            return retVal;
        }
        #endregion

        #region Constructors
        public BaseParameterRAM(StreamReader sr)
        {
            uint address = 0;
            string line = sr.ReadLine();
            // If no header line is found, this stops at end of stream, the next read also yields
            // null, and the list ends up empty.
            while ((line != _startOfParamRam) && (line != _startOfParamRamVer4) && (line != null))
            {
                line = sr.ReadLine();
            }
            // Skips past the header line so that parsing starts at the first data line.
            line = sr.ReadLine();
            _parameterList.Clear();
            while ((line != _endOfParamRam) && (line != null))
            {
                // Addresses follow line order: the first data line gets 0, the second 1, and so
                // on.
                _parameterList.Add(new BaseParameter(line, address++));
                line = sr.ReadLine();
            }
        }

        public BaseParameterRAM(StreamReader sr, bool noHeader)
        {
            uint address = 0;
            string line = sr.ReadLine();
            // With noHeader set, the first line already read is treated as data.
            if (!noHeader)
            {
                while ((line != _startOfParamRam) && (line != _startOfParamRamVer4) && (line != null))
                {
                    line = sr.ReadLine();
                }
                line = sr.ReadLine();
            }
            _parameterList.Clear();
            while ((line != _endOfParamRam) && (line != null))
            {
                _parameterList.Add(new BaseParameter(line, address++));
                line = sr.ReadLine();
            }
        }
        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create the object before it fills
        /// ParameterArray.
        /// </summary>
        public BaseParameterRAM()
        {
        }
        #endregion

        #region Properties
        public BaseParameter[] ParameterArray
        {
            get
            {
                // Each get builds a new array, so resizing or replacing entries in it leaves the
                // list unchanged.
                BaseParameter[] retVal = new BaseParameter[_parameterList.Count];
                _parameterList.CopyTo(retVal);
                return retVal;
            }
            set
            {
                // A null assignment is ignored and keeps the current contents.
                if (value == null) return;
                _parameterList.Clear();
                foreach (BaseParameter param in value)
                {
                    _parameterList.Add(param);
                }
            }
        }

        [XmlIgnore]
        public List<BaseParameter> ParameterList
        {
            // Returns the live list, so callers' changes affect GetParameterRAM and serialization.
            get { return _parameterList; }
        } 
        #endregion

        #region Methods
        public string GetParameterRAM()
        {
            string retVal = "";
            foreach (BaseParameter param in _parameterList )
            {
                // Plain concatenation, so the result is the Data strings back to back with no
                // separators.
                retVal += param.Data;
            }
            return retVal;
        }
        #endregion
    }
}
