/*
 * Holds a channel's mute flag together with two library Mute definitions read from the library's
 * Mute folder, one for on and one for off. Every accessor and method checks IsMuteOn on each call
 * and forwards to whichever definition matches the current flag. Changing IsMuteOn therefore
 * redirects every later call at once. Setting the flag also raises IsModified, which stays set
 * until a caller clears it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using RALBEVAN.RENNEDOR.Library_Objects;
using RALBEVAN.RENNEDOR.Library_Objects.LibraryEntries;
using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;

namespace PRO.SoundTools.Model
{
    public class ChannelMute
    {
        /// <summary>
        /// Set by the IsMuteOn setter even when the value does not change; only the constructor and
        /// the IsModified setter clear it.
        /// </summary>
        private bool m_IsModified;
        /// <summary>
        /// Both variants are loaded in the constructor, so toggling IsMuteOn switches the selection
        /// without reading any file again.
        /// </summary>
        private Mute m_LibraryMuteOn;
        private Mute m_LibraryMuteOff;

        private Boolean m_IsMuteOn;

        public static ChannelMute CreateChannelMute(Boolean muteOn)
        {
            return new ChannelMute(muteOn);
        }

        #region Properties

        public Boolean IsMuteOn
        {
            get { return m_IsMuteOn; }
                  set { m_IsMuteOn = value; m_IsModified = true; }
        }

        /// <summary>
        /// channelNumber is 1-based: channel 1 reads ChannelAddress[0], so 0 or a number above the
        /// array length indexes outside the array.
        /// </summary>
        public UInt32 GetDataAddress(int channelNumber)
        {
            if (m_IsMuteOn)
            {
                return m_LibraryMuteOn.MuteObject.ChannelAddress[channelNumber - 1]; 
            }
            else
            {
                return m_LibraryMuteOff.MuteObject.ChannelAddress[channelNumber - 1];
            }
        }

        public String[] Data
        {
            get
            {
                if (m_IsMuteOn)
                {
                    return m_LibraryMuteOn.MuteObject.Data;
                }
                else
                {
                    return m_LibraryMuteOff.MuteObject.Data;
                }
            }
        }

        public String Name
        {
            get
            {
                if (m_IsMuteOn)
                {
                    return m_LibraryMuteOn.Name;
                }
                else
                {
                    return m_LibraryMuteOff.Name;
                }
            }
        }

        public Boolean IsModified
        {
            get { return m_IsModified; }
            set { m_IsModified = value; }
        }

        #endregion
        public ChannelMute(Boolean muteOn)
        {
            m_IsModified = false;
            m_IsMuteOn = muteOn;
            LoadLibraryMute();
        }

        #region Mute Library
        /// <summary>
        /// Builds each path as the library root plus \Mute\On.pml or \Mute\Off.pml and fills the
        /// matching field through the ref argument, after first clearing both fields.
        /// </summary>
        private void LoadLibraryMute()
        {
            m_LibraryMuteOn = null;
            m_LibraryMuteOff = null;
            String muteFileOn = Library.RootPath() + "\\Mute\\On.pml";
            Mute.Deserialize(ref m_LibraryMuteOn, muteFileOn);
            String muteFileOff = Library.RootPath() + "\\Mute\\Off.pml";
            Mute.Deserialize(ref m_LibraryMuteOff, muteFileOff);
        }

        public List<BaseObject> GetBaseObjectList()
        {
            if (m_IsMuteOn)
            {
                return m_LibraryMuteOn.GetBaseObjectList();
            }
            else
            {
                return m_LibraryMuteOff.GetBaseObjectList();
            }
        }

        public List<BaseParameter> GetParameterList(int channelNumber)
        {
            if (m_IsMuteOn)
            {
                return m_LibraryMuteOn.GetParameterList(channelNumber);
            }
            else
            {
                return m_LibraryMuteOff.GetParameterList(channelNumber);
            }
        }

        /// <summary>
        /// parameterRam is passed by ref on to the selected Mute, so that call can replace the
        /// caller's reference.
        /// </summary>
        public void ReplaceParameterRamValues(int channelNumber, ref BaseParameterRAM parameterRam)
        {
            if (m_IsMuteOn)
            {
                m_LibraryMuteOn.ReplaceParameterRAM(channelNumber, ref parameterRam);
            }
            else
            {
                m_LibraryMuteOff.ReplaceParameterRAM(channelNumber, ref parameterRam);
            }
        }

        #endregion Mute Library
    }
}
