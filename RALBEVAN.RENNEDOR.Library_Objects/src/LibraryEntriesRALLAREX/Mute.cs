/*
 * This Mute has the same shape as the LibraryEntries Mute but points at eight speaker-control mute
 * addresses and uses its own XML namespace. The channel constructor builds a BaseObject of size 1
 * from those address names and fills it from a BaseParameterRAM with ReadData. ReplaceParameterRAM
 * writes the object's data for a channel back into a RAM. The empty constructor serves
 * XmlSerializer, and MuteObject carries the wrapped object through serialization.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;

namespace RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX
{
    /// <summary>
    /// The namespace differs from the other Mute class's, so XML written by either class fails to
    /// deserialize as the other.
    /// </summary>
    [XmlRoot("Mute", Namespace = "RALBEVAN.RENNEDOR_Library_Creator.LibraryEntriesRALLAREX.Mute", IsNullable = false)]
    public class Mute
    {
        BaseObject _mute = null;

        public static bool Serialize(Mute mute, string fileName)
        {

            string directoryName = System.IO.Path.GetDirectoryName(fileName);
            // The directory is only created when the path has a folder part that does not exist
            // yet.
            if (!string.IsNullOrEmpty(directoryName) && !System.IO.Directory.Exists(directoryName))
                System.IO.Directory.CreateDirectory(directoryName);

            XmlSerializer serializer = new XmlSerializer(typeof(Mute));
            System.IO.TextWriter writer = new System.IO.StreamWriter(fileName);
            serializer.Serialize(writer, mute);
            writer.Close();
            return true;
        }

        public static bool Deserialize(ref Mute mute, string fileName)
        {
            // The instance stored in the ref argument is replaced; a missing file or XML with
            // another root throws.
            XmlSerializer serializer = new XmlSerializer(typeof(Mute));
            System.IO.TextReader reader = new System.IO.StreamReader(fileName);
            mute = (Mute)serializer.Deserialize(reader);
            reader.Close();
            return true;
        }

        /// <summary>
        /// Entry k names the k-th of the eight mute controls, MUTE0 to MUTE7.
        /// </summary>
        string[] _muteAddressNames = new string[] { 
            "MOD_SPEAKER_CONTROLS_SPEAKERMUTE_ALG0_MUTE0_ADDR",
            "MOD_SPEAKER_CONTROLS_SPEAKERMUTE_ALG0_MUTE1_ADDR",
            "MOD_SPEAKER_CONTROLS_SPEAKERMUTE_ALG0_MUTE2_ADDR",
            "MOD_SPEAKER_CONTROLS_SPEAKERMUTE_ALG0_MUTE3_ADDR",
            "MOD_SPEAKER_CONTROLS_SPEAKERMUTE_ALG0_MUTE4_ADDR",
            "MOD_SPEAKER_CONTROLS_SPEAKERMUTE_ALG0_MUTE5_ADDR",
            "MOD_SPEAKER_CONTROLS_SPEAKERMUTE_ALG0_MUTE6_ADDR",
            "MOD_SPEAKER_CONTROLS_SPEAKERMUTE_ALG0_MUTE7_ADDR"

                };
        /// <summary>
        /// Appending this suffix to an entry of _mutePrefix gives a name such as
        /// MOD_SPEAKER_CONTROLS_SPEAKERMUTE_ALG0_MUTE0_MEMORYPAGE.
        /// </summary>
        string _muteMemoryPageSuffix = "_MEMORYPAGE";
        /// <summary>
        /// Each prefix is the matching _muteAddressNames entry without its "_ADDR" ending.
        /// </summary>
        string[] _mutePrefix = new string[] {
                  "MOD_SPEAKER_CONTROLS_SPEAKERMUTE_ALG0_MUTE0",
                  "MOD_SPEAKER_CONTROLS_SPEAKERMUTE_ALG0_MUTE1",
                  "MOD_SPEAKER_CONTROLS_SPEAKERMUTE_ALG0_MUTE2",
                  "MOD_SPEAKER_CONTROLS_SPEAKERMUTE_ALG0_MUTE3",
                  "MOD_SPEAKER_CONTROLS_SPEAKERMUTE_ALG0_MUTE4",
                  "MOD_SPEAKER_CONTROLS_SPEAKERMUTE_ALG0_MUTE5",
                  "MOD_SPEAKER_CONTROLS_SPEAKERMUTE_ALG0_MUTE6",
                  "MOD_SPEAKER_CONTROLS_SPEAKERMUTE_ALG0_MUTE7"
                  };

        uint _muteSize = 1;

        /// <summary>
        /// XmlSerializer writes these public fields along with MuteObject, while the private arrays
        /// are recreated from their initializers on load.
        /// </summary>
        public float Version = 1.0f;
        public string Name = "";

        public Mute(int channelNumber, BaseParameterRAM paramRam)
        {
            // Only _muteAddressNames and _muteSize go into the BaseObject.
            _mute = new BaseObject(_muteSize, _muteAddressNames);
            _mute.ReadData(channelNumber, paramRam);
        }
        /// <summary>
        /// Leaves _mute null; GetParameterList and ReplaceParameterRAM need MuteObject to be set or
        /// deserialized first.
        /// </summary>
        public Mute()
        {
        }

        public BaseObject MuteObject
        {
            get { return _mute; }
            set { _mute = value; }
        }

        public List<BaseObject> GetBaseObjectList()
        {
            List<BaseObject> l = new List<BaseObject>();
            l.Add(this._mute);
            return l;
        }

        /// <summary>
        /// Returns the information for only one channel
        /// </summary>
        /// <param name="channelNumber"></param>
        /// <returns></returns>
        public List<BaseParameter> GetParameterList(int channelNumber)
        {
            return _mute.GetParameterList(channelNumber);
        }
        public bool ReplaceParameterRAM(int channelNumber, ref BaseParameterRAM paramRam)
        {
            // The data goes back into the RAM passed by ref for the given channel through
            // BaseObject.WriteDataRallarex, which also supplies the result.
            return _mute.WriteDataRallarex(channelNumber, ref paramRam);
        }

    }
}
