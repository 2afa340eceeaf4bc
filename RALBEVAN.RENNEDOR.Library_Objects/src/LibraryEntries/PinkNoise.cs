/*
 * Maps the pink-noise enable word to one channel, holding it in a one-word BaseObject whose
 * address is looked up from an eight-entry name table. The constructor with arguments builds that
 * BaseObject and fills it from a parameter RAM snapshot. ReplaceParameterRAM writes it back.
 * Serialize and Deserialize move the object through XML. XmlSerializer needs the parameterless
 * constructor, which leaves _pinkNoise null until PinkNoiseObject is set or filled by
 * deserialization.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;

namespace RALBEVAN.RENNEDOR.Library_Objects.LibraryEntries
{
    [XmlRoot(Namespace = "RALBEVAN.RENNEDOR_Library_Creator.LibraryEntries.PinkNoise", IsNullable = false)]
    public class PinkNoise
    {
        static public bool Serialize(PinkNoise pinkNoise, string fileName)
        {
            // The directory is created only when the path has a directory part, so a bare file
            // name is written to the current directory.
            if (!string.IsNullOrEmpty(Path.GetDirectoryName(fileName)) && !Directory.Exists(Path.GetDirectoryName(fileName)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            }
            XmlSerializer s = new XmlSerializer(typeof(PinkNoise));
            TextWriter w = new StreamWriter(fileName);
            s.Serialize(w, pinkNoise);
            w.Close();
            return true;
        }

        static public bool Deserialize(ref PinkNoise pinkNoise, string fileName)
        {
            XmlSerializer s = new XmlSerializer(typeof(PinkNoise));
            TextReader r = new StreamReader(fileName);
            // The caller's reference is replaced, and Version and Name come back as public fields.
            pinkNoise = (PinkNoise)s.Deserialize(r);
            r.Close();
            return true;
        }

        /// <summary>
        /// BaseObject indexes this table by channel minus one, so channels 1 to 8 are valid, and
        /// all eight resolve to the same address.
        /// </summary>
        private string[] _pinkNoiseAddressNames = new string[] { "MOD_PINK_NOISE_WNOISE1_ALG0_ENABLENOISE_ADDR",
                                                                 "MOD_PINK_NOISE_WNOISE1_ALG0_ENABLENOISE_ADDR",
                                                                 "MOD_PINK_NOISE_WNOISE1_ALG0_ENABLENOISE_ADDR",
                                                                 "MOD_PINK_NOISE_WNOISE1_ALG0_ENABLENOISE_ADDR",
                                                                 "MOD_PINK_NOISE_WNOISE1_ALG0_ENABLENOISE_ADDR",
                                                                 "MOD_PINK_NOISE_WNOISE1_ALG0_ENABLENOISE_ADDR",
                                                                 "MOD_PINK_NOISE_WNOISE1_ALG0_ENABLENOISE_ADDR",
                                                                 "MOD_PINK_NOISE_WNOISE1_ALG0_ENABLENOISE_ADDR"};

        /// <summary>
        /// With size 1, only the single word at the channel address is read or written.
        /// </summary>
        private UInt32 _pinkNoiseSize = 1;

        public float Version = 1.0f;
        public string Name = "";

        private BaseObject _pinkNoise;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="channelNumber"></param>
        /// <param name="paramRam"></param>
        public PinkNoise(int channelNumber, BaseParameterRAM paramRam)
        {
            _pinkNoise = new BaseObject(_pinkNoiseSize, _pinkNoiseAddressNames);
            // Keeps only RAM entries whose address equals the channel address. If none match, the
            // list stays empty, and later index-0 accesses throw.
            _pinkNoise.ReadData(channelNumber, paramRam);
        }

        public PinkNoise()
        {

        }

        public BaseObject PinkNoiseObject
        {
            get { return this._pinkNoise; }
            set { this._pinkNoise = value; }
        }


        /// <summary>
        /// Return a List of BaseOBjects
        /// </summary>
        /// <returns></returns>
        public List<BaseObject> GetBaseObjectList()
        {
            List<BaseObject> baseObjectList = new List<BaseObject>();
            baseObjectList.Add(_pinkNoise);
            return baseObjectList;
        }

        public List<BaseParameter> GetParameterList(int channelNumber)
        {
            // Returns new parameters built from the current data at the channel address, detached
            // from any RAM.
            return _pinkNoise.GetParameterList(channelNumber);
        }

        public bool ReplaceParameterRAM(int channelNumber, ref BaseParameterRAM paramRam)
        {
            // The address is used as an index into parameterRam.ParameterList, so the entry stored
            // there is overwritten.
            return _pinkNoise.WriteData(channelNumber, ref paramRam);
        }
    }
}
