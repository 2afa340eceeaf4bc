/*
 * Groups two BaseObjects, a noise-enable value and a pink-filter input gain, that are read from a
 * BaseParameterRAM for one channel and written back to it, and that can be saved as XML. The
 * channel constructor builds each object from a size and an eight-entry address-name table, then
 * reads its data for that channel. GetBaseObjectList, GetParameterList and ReplaceParameterRAM all
 * handle the enable object first and the trim object second. The parameterless constructor leaves
 * both objects null, so they must be set through the properties or by deserialization before those
 * methods are called.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;

namespace RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX
{
    [XmlRoot("PinkNoise", Namespace = "RALBEVAN.RENNEDOR_Library_Creator.LibraryEntriesRALLAREX.PinkNoise",
        IsNullable = false)]
    public class PinkNoise
    {
        #region Serialization Methods
        public static bool Serialize(PinkNoise pinkNoise, string fileName)
        {
            if (!string.IsNullOrEmpty(Path.GetDirectoryName(fileName)) && !Directory.Exists(Path.GetDirectoryName(fileName)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            }
            XmlSerializer serializer = new XmlSerializer(typeof(PinkNoise));
            TextWriter writer = new StreamWriter(fileName);
            serializer.Serialize(writer, pinkNoise);
            writer.Close();
            return true;
        }

        /// <summary>
        /// The ref parameter is replaced with the newly read instance; returns true on every path
        /// that completes.
        /// </summary>
        public static bool Deserialize(ref PinkNoise pinkNoise, string fileName)
        {
            XmlSerializer xs = new XmlSerializer(typeof(PinkNoise));
            TextReader reader = new StreamReader(fileName);
            pinkNoise = (PinkNoise)xs.Deserialize(reader);
            reader.Close();
            return true;
        }
        #endregion

        #region Local Variables
        private BaseObject _pinkNoise;
        /// <summary>
        /// All eight entries name the same address, and this table is passed to BaseObject together
        /// with _pinkNoiseSize.
        /// </summary>
        private string[] _pinkNoiseAddressNames = {
            "MOD_SIGNAL_SOURCES_WHITENOISE_ENABLENOISE_ADDR",
            "MOD_SIGNAL_SOURCES_WHITENOISE_ENABLENOISE_ADDR",
            "MOD_SIGNAL_SOURCES_WHITENOISE_ENABLENOISE_ADDR",
            "MOD_SIGNAL_SOURCES_WHITENOISE_ENABLENOISE_ADDR",
            "MOD_SIGNAL_SOURCES_WHITENOISE_ENABLENOISE_ADDR",
            "MOD_SIGNAL_SOURCES_WHITENOISE_ENABLENOISE_ADDR",
            "MOD_SIGNAL_SOURCES_WHITENOISE_ENABLENOISE_ADDR",
            "MOD_SIGNAL_SOURCES_WHITENOISE_ENABLENOISE_ADDR"
        };
        private uint _pinkNoiseSize = 1;

        private BaseObject _noiseTrim;
        /// <summary>
        /// As with the enable table, all eight entries are the same; here they are paired with a
        /// size of 2.
        /// </summary>
        private string[] _noiseTrimAddressNames = {
            "MOD_SIGNAL_SOURCES_PINKFLLTER_ALG0_PINKFALGS3001INPUTGAIN_ADDR",
            "MOD_SIGNAL_SOURCES_PINKFLLTER_ALG0_PINKFALGS3001INPUTGAIN_ADDR",
            "MOD_SIGNAL_SOURCES_PINKFLLTER_ALG0_PINKFALGS3001INPUTGAIN_ADDR",
            "MOD_SIGNAL_SOURCES_PINKFLLTER_ALG0_PINKFALGS3001INPUTGAIN_ADDR",
            "MOD_SIGNAL_SOURCES_PINKFLLTER_ALG0_PINKFALGS3001INPUTGAIN_ADDR",
            "MOD_SIGNAL_SOURCES_PINKFLLTER_ALG0_PINKFALGS3001INPUTGAIN_ADDR",
            "MOD_SIGNAL_SOURCES_PINKFLLTER_ALG0_PINKFALGS3001INPUTGAIN_ADDR",
            "MOD_SIGNAL_SOURCES_PINKFLLTER_ALG0_PINKFALGS3001INPUTGAIN_ADDR"
        };
        private uint _noiseTrimSize = 2;
        #endregion

        #region Serialization Variables
        /// <summary>
        /// Public fields are written by XmlSerializer as elements, alongside the two object
        /// properties.
        /// </summary>
        public Single Version = 1.0f;
        public string Name = "";
        #endregion

        #region Constructors and Destructors
        public PinkNoise(int channelNumber, BaseParameterRAM paramRam)
        {
            // Each object is built and then filled from paramRam for the given channel before the
            // next one is created.
            _pinkNoise = new BaseObject(_pinkNoiseSize, _pinkNoiseAddressNames);
            _pinkNoise.ReadData(channelNumber, paramRam);
        
            _noiseTrim = new BaseObject(_noiseTrimSize, _noiseTrimAddressNames);
            _noiseTrim.ReadData(channelNumber, paramRam);
        }
        public PinkNoise()
        { }
        #endregion 

        #region Properties
        /// <summary>
        /// Both properties have public setters, which lets XmlSerializer restore the objects on
        /// deserialization.
        /// </summary>
        public BaseObject PinkNoiseObject
        {
            get { return _pinkNoise; }
            set {
                _pinkNoise = value;
            }
        }

        public BaseObject NoiseTrimObject
        {
            get { return _noiseTrim; }
            set
            {
                _noiseTrim = value;
            }
        }
        #endregion

        #region Methods
        public List<BaseObject> GetBaseObjectList()
        {
            List<BaseObject> retVal = new List<BaseObject>();
            retVal.Add(_pinkNoise);
            retVal.Add(_noiseTrim);
            return retVal;
        } // GetBaseObjectList

        public List<BaseParameter> GetParameterList(int channelNumber)
        {
            // The trim parameters are appended after the enable parameters, on the list that
            // _pinkNoise returns.
            List<BaseParameter> parameters = _pinkNoise.GetParameterList(channelNumber);
            parameters.AddRange(_noiseTrim.GetParameterList(channelNumber));
            return parameters;
        } // GetParameterList

        /// <summary>
        /// Both objects write into the same paramRam in enable-then-trim order; the method returns
        /// true on every path that completes.
        /// </summary>
        public bool ReplaceParameterRAM(int channelNumber, ref BaseParameterRAM paramRam)
        {
            _pinkNoise.WriteDataRallarex(channelNumber, ref paramRam);
            _noiseTrim.WriteDataRallarex(channelNumber, ref paramRam);
            return true;
        } // Replace parameter RAM
        #endregion
    }
}
