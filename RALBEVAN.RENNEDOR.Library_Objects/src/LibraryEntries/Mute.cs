/*
 * Mute wraps a single BaseObject of size 1 built from eight mute address names, and it round-trips
 * through XML files. The constructor that takes a channel and a BaseParameterRAM fills the object
 * with ReadData, while the empty constructor exists for XmlSerializer and leaves the object null
 * until MuteObject is set. ReplaceParameterRAM writes the object's data for one channel back into
 * a parameter RAM.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;

namespace RALBEVAN.RENNEDOR.Library_Objects.LibraryEntries
{
    /// <summary>
    /// Deserialize only accepts XML whose root element is "Mute" in exactly this namespace, so
    /// files written by the other Mute class are rejected.
    /// </summary>
    [XmlRoot("Mute", Namespace = "RALBEVAN.RENNEDOR_Library_Creator.LibraryEntries.Mute", IsNullable = false)]
    public class Mute
    {
        BaseObject _mute = null;

        public static bool Serialize(Mute mute, string fileName)
        {

            // A bare file name has an empty directory part, so no folder is created and the file
            // goes in the current directory.
            if (!string.IsNullOrEmpty(System.IO.Path.GetDirectoryName(fileName)) && !System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(fileName)))
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(fileName));

            XmlSerializer serializer = new XmlSerializer(typeof(Mute));
            System.IO.TextWriter writer = new System.IO.StreamWriter(fileName);
            serializer.Serialize(writer, mute);
            writer.Close();
            return true;
        }

        /// <summary>
        /// The ref argument is replaced with a new instance read from the file; a missing file or
        /// malformed XML throws.
        /// </summary>
        public static bool Deserialize(ref Mute mute, string fileName)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Mute));
            System.IO.TextReader reader = new System.IO.StreamReader(fileName);
            mute = (Mute)serializer.Deserialize(reader);
            reader.Close();
            return true;
        }

        /// <summary>
        /// There are eight names, passed together with _muteSize to BaseObject in the channel
        /// constructor.
        /// </summary>
        string[] _muteAddressNames = new string[] {"MOD_MUTE_MUTE1_ALG0_MUTNOSLEALG3MUTE_ADDR",
                "MOD_MUTE_MUTE2_ALG0_MUTNOSLEALG4MUTE_ADDR",
                "MOD_MUTE_MUTE3_ALG0_MUTNOSLEALG5MUTE_ADDR",
                "MOD_MUTE_MUTE4_ALG0_MUTNOSLEALG6MUTE_ADDR",
                "MOD_MUTE_MUTE5_ALG0_MUTNOSLEALG1MUTE_ADDR",
                "MOD_MUTE_MUTE6_ALG0_MUTNOSLEALG2MUTE_ADDR",
                "MOD_MUTE_MUTE7_ALG0_MUTNOSLEALG11MUTE_ADDR",
                "MOD_MUTE_MUTE8_ALG0_MUTNOSLEALG12MUTE_ADDR"};

        uint _muteSize = 1;

        /// <summary>
        /// XmlSerializer stores only the public members (Version, Name and MuteObject), so the
        /// private fields are rebuilt from their initializers on load.
        /// </summary>
        public float Version = 1.0f;
        public string Name = "";

        public Mute(int channelNumber, BaseParameterRAM paramRam)
        {
            _mute = new BaseObject(_muteSize, _muteAddressNames);
            _mute.ReadData(channelNumber, paramRam);
        }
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
            // The list holds null when the empty constructor was used and MuteObject was never
            // set.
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
            // Both this method and GetParameterList need _mute to be set, either by the channel
            // constructor, by deserialization or through MuteObject.
            return _mute.WriteDataRallarex(channelNumber, ref paramRam);
        }

    }
}
