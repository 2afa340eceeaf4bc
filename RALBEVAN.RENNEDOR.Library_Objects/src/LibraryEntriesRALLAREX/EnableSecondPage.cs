namespace RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using System.Xml.Serialization;

    using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;

    /// <summary>
    /// The XML root name and namespace must match files already saved, or existing files will no
    /// longer deserialize.
    /// </summary>
    [XmlRoot("EnableSecondPage", Namespace = "RALBEVAN.RENNEDOR_Library_Creator.LibraryEntriesRALLAREX.EnableSecondPage", IsNullable = false)]
    public class EnableSecondPage
    {
        #region Serialization and Deserialization Methods
        
        public static bool Serialize(EnableSecondPage enableSecondPage, string fileName)
        {
            // A bare file name has no directory part, so no directory is created for it.
            if (!string.IsNullOrEmpty(Path.GetDirectoryName(fileName)) && !Directory.Exists(Path.GetDirectoryName(fileName)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            }

            XmlSerializer serializer = new XmlSerializer(typeof(EnableSecondPage));

            // The writer is not disposed if Serialize throws, leaving the file handle open until
            // collection.
            TextWriter writer = new StreamWriter(fileName);
            serializer.Serialize(writer, enableSecondPage);
            writer.Close();

            return true;
        }

        /// <summary>
        /// On success the caller's reference is replaced with a new instance, so edits made to the
        /// old object are not carried over.
        /// </summary>
        public static bool Deserialize(ref EnableSecondPage enableSecondPage, string fileName)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(EnableSecondPage));
            TextReader reader = new StreamReader(fileName);
            enableSecondPage = (EnableSecondPage)serializer.Deserialize(reader);
            reader.Close();
            return true;
        }

        #endregion

        #region Old Address Names
        /// <summary>
        /// The EnableSecondPage enableSecondPage._enableSecondPage names
        /// </summary>
        private string[] _enableSecondPageAddressNames = new string[] 
        {
            "IC_1_SECOND_PAGE_ENABLE",
            
            "IC_1_SECOND_PAGE_ENABLE",

            "IC_1_SECOND_PAGE_ENABLE",

            "IC_1_SECOND_PAGE_ENABLE",

            "IC_1_SECOND_PAGE_ENABLE",

            "IC_1_SECOND_PAGE_ENABLE" ,

            "IC_1_SECOND_PAGE_ENABLE",

            "IC_1_SECOND_PAGE_ENABLE",
        };

        /// <summary>
        /// The EnableSecondPage enableSecondPage._enableSecondPage sizes for each channel.
        /// </summary>
        private uint _enableSecondPageSize = 1;
        #endregion

        #region Fields
        /// <summary>
        /// The EnableSecondPage version
        /// </summary>
        public float Version = 1.0f;

        /// <summary>
        /// The EnableSecondPage name.
        /// </summary>
        public string Name = "";

        /// <summary>
        /// The second page enable on the input channels.
        /// </summary>
        private BaseObject _enableSecondPage;
        #endregion

        /// <summary>
        /// Initializes a new instance of the EnableSecondPage class.
        /// </summary>
        /// <param name="channelNumber">The channel number to read the EnableSecondPage enableSecondPage._enableSecondPage from.</param>
        /// <param name="paramRam">The DSP paramRam to read from.</param>
        public EnableSecondPage(int channelNumber, BaseParameterRAM paramRam)
        {

            // The size is passed before the names, and the per-channel name table has eight
            // entries, one per input channel.
            _enableSecondPage = new BaseObject(_enableSecondPageSize, _enableSecondPageAddressNames);
            // Channel number selects which entry of the name table is read from the parameter RAM.
            _enableSecondPage.ReadData(channelNumber, paramRam);
        }

        /// <summary>
        /// Initializes a new instance of an empty EnableSecondPage class.
        /// </summary>
        public EnableSecondPage() { }
        
        #region Properties
        /// <summary>
        /// This stays null for instances built with the empty constructor until deserialization or
        /// the setter fills it.
        /// </summary>
        public BaseObject EnableSecondPageObject 
        {
            get { return _enableSecondPage; }
            set { _enableSecondPage = value; }
        }
        #endregion

        /// <summary>
        /// Always returns a one-element list, which holds null if the object was never built or
        /// loaded.
        /// </summary>
        public List<BaseObject> GetBaseObjectList()
        {
            List<BaseObject> baseObjectList = new List<BaseObject>();
            baseObjectList.Add(_enableSecondPage);
            return baseObjectList;
        }

        public List<BaseParameter> GetParameterList(int channelNumber)
        {
            return _enableSecondPage.GetParameterList(channelNumber);
        }

        /// <summary>
        /// Writes the stored value back into the caller's parameter RAM through the RALLAREX write path;
        /// the returned flag comes from the base object.
        /// </summary>
        public bool ReplaceParameterRAM(int channelNumber, ref BaseParameterRAM paramRam)
        {
            return _enableSecondPage.WriteDataRallarex(channelNumber, ref paramRam);
        }
    }
}
