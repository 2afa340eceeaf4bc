/*
 * Tracks whether a mute setting is on or off. When constructed, it loads two library mute entries,
 * one for each state. Every accessor (address, data, name, base objects, parameters and RAM
 * replacement) reads from the entry that matches the current state, so changing IsMuteOn switches
 * all of them at once. IsModified records that the state was assigned, and only the caller clears
 * it.
 */
using System.Collections.Generic;
using RALBEVAN.RENNEDOR.Library_Objects;
using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;
using LibraryEntriesRALLAREX = RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX;

namespace RALLAREX.SoundTools.Model
{
    public class ChannelMute
    {
        private bool m_IsModified;
        private LibraryEntriesRALLAREX.Mute m_LibraryMuteOn;
        private LibraryEntriesRALLAREX.Mute m_LibraryMuteOff;
        private bool m_IsMuteOn;

        public static ChannelMute CreateChannelMute(bool muteOn)
        {
            return new ChannelMute(muteOn);
        }
        public ChannelMute(bool muteOn)
        {
            m_IsModified = false;
            m_IsMuteOn = muteOn;
            LoadLibraryMute();
        }

        public bool IsMuteOn
        {
            get { return m_IsMuteOn; }
            set
            {
                // Any assignment marks the object modified, even one that leaves the value
                // unchanged.
                m_IsMuteOn = value;
                m_IsModified = true;
            }
        }

        /// <summary>
        /// channelNumber is 1-based: channel 1 reads ChannelAddress[0] and channel 2 reads
        /// ChannelAddress[1].
        /// </summary>
        public uint GetDataAddress(int channelNumber)
        {
            if (m_IsMuteOn)
            {
                return m_LibraryMuteOn.MuteObject.ChannelAddress[channelNumber - 1];
            }
            return m_LibraryMuteOff.MuteObject.ChannelAddress[channelNumber - 1];
        }
        public string[] Data
        {
            get
            {
                if (m_IsMuteOn) {return m_LibraryMuteOn.MuteObject.Data;}
                return m_LibraryMuteOff.MuteObject.Data;
            }
        }
        public string Name
        {
            get
            {
                if (m_IsMuteOn) { return m_LibraryMuteOn.Name; }
                return m_LibraryMuteOff.Name;
            }
        }

        public bool IsModified
        {
            get { return m_IsModified; }
            set {m_IsModified = value;}
        }


        /// <summary>
        /// Both fields are reset to null and then filled by Deserialize through ref, from On.pml
        /// and Off.pml in the Mute folder under the library root. The constructor calls this after
        /// setting the state, so each new instance reads both files.
        /// </summary>
        private void LoadLibraryMute()
        {
            m_LibraryMuteOn = null;
            m_LibraryMuteOff = null;

            string fileName = Library.RootPath() + @"\Mute\On.pml";
            LibraryEntriesRALLAREX.Mute.Deserialize(ref m_LibraryMuteOn, fileName);

            fileName = Library.RootPath() + @"\Mute\Off.pml";
            LibraryEntriesRALLAREX.Mute.Deserialize(ref m_LibraryMuteOff, fileName);
        }


        public List<BaseObject> GetBaseObjectList()
        {
            if (m_IsMuteOn) { return m_LibraryMuteOn.GetBaseObjectList(); }
            return m_LibraryMuteOff.GetBaseObjectList();
        }
        public List<BaseParameter> GetParameterList(int channelNumber)
        {
            if (m_IsMuteOn) { return m_LibraryMuteOn.GetParameterList(channelNumber); }
            return m_LibraryMuteOff.GetParameterList(channelNumber);
        }

        /// <summary>
        /// The RAM object is passed to the active entry by reference, so that entry can replace it
        /// for the given channel.
        /// </summary>
        public void ReplaceParameterRamValues(int channelNumber, ref BaseParameterRAM parameterRam)
        {
            if (m_IsMuteOn)
            {
                m_LibraryMuteOn.ReplaceParameterRAM(channelNumber, ref parameterRam);
                return;
            }
            m_LibraryMuteOff.ReplaceParameterRAM(channelNumber, ref parameterRam);
        }
    }
}
