/*
 * Loads speaker, power module and mute definitions from library files, gives the wizard filtered
 * speaker lists, and writes the chosen setup to the connected RALLAREX unit.
 * WriteParameterRamToFlash(bool) drives the write: it runs IntObjects, connects, shows the
 * UpdateDsp task group in a modal progress window, then writes the bridge state, the configuration
 * XML and the 20-character-per-line display text. GetParameterRAMData builds the parameter RAM
 * image from a base file plus the per-channel speaker models held in the leftModel…topModel
 * fields. Channel numbers and flags come from RallarexSystemChannelLayout, and _protocolManager
 * carries every write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALBEVAN.RENNEDOR.Library_Objects;
using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;
using System.ComponentModel;
using System.IO;
using RALBEVAN.Dsp;
using RALBEVAN.Devices;
using System.Windows;
using RALLAREX.SoundTools.Design.UserControls;
using RALLAREX.SoundTools.Design;
using RALLAREX.SoundTools.Model;
using System.Linq.Expressions;
using RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX;

namespace RALLAREX.SoundTools.Features.SystemSetup
{
    public partial class ViewModel
    {
        /// <summary>
        /// Selects the item whose Tag matches the tag without regard to case, either exactly or
        /// with " v1.0" appended, so "abc" selects an item tagged "ABC v1.0". If nothing matches,
        /// an item built from the speaker that GetOldSpeakerModel returns is added and the lookup
        /// runs again.
        /// </summary>
        void UpdateComboBoxByTag(System.Windows.Controls.ComboBox combBox, string tag)
        {
            // A null or empty tag clears the selection and returns before ToUpper is called on it.
            if (string.IsNullOrEmpty(tag))
            {
                combBox.SelectedItem = null;
                return;
            }
            // Every entry in Items is cast to ListBoxItem, so an entry of another type makes Cast
            // throw while enumerating.
            var comboItem = combBox.Items.Cast<System.Windows.Controls.ListBoxItem>().
                Where(e => e.Tag.ToString().ToUpper() == tag.ToUpper() || e.Tag.ToString().ToUpper() == (tag + " v1.0").ToUpper()).FirstOrDefault();
            // If the item is null the RALLAREX Unit has a model that the 
            //manager does not know about
            if (comboItem == null)
            {
                // The added entry shows the speaker's DisplayName and is tagged with its trimmed
                // Key, so the unit's model stays selectable in the combo box.
                var speaker = GetOldSpeakerModel(tag);
                combBox.Items.Add(new System.Windows.Controls.ListBoxItem()
                {
                    Content = speaker.DisplayName,
                    Tag = speaker.Key.Trim()
                });
                // This second lookup compares without case folding, so it finds the new item only
                // when the trimmed key equals tag or tag + " v1.0" exactly; otherwise the
                // selection becomes null.
                comboItem = combBox.Items.Cast<System.Windows.Controls.ListBoxItem>().
                Where(e => e.Tag.ToString() == tag || e.Tag.ToString() == tag + " v1.0").FirstOrDefault();
            }
            combBox.SelectedItem = comboItem;
        }

        /// <summary>
        /// Selects the first item whose trimmed Content equals name exactly, with case significant;
        /// with no match SelectedItem is set to null, which clears the selection.
        /// </summary>
        void UpdateComboBoxByName(System.Windows.Controls.ComboBox combBox, string name)
        {
            var comboItem = combBox.Items.Cast<System.Windows.Controls.ListBoxItem>().
                Where(e => e.Content.ToString().Trim() == name).FirstOrDefault();

            combBox.SelectedItem = comboItem;
        }

        /// <summary>
        /// These read-only flags pass straight through to RallarexSystemChannelLayout; the view
        /// model keeps no copy, so they change whenever the layout changes.
        /// </summary>
        public bool HasSides
        {
            get { return RallarexSystemChannelLayout.HasSides; }
        }

        public bool HasSub1
        {
            get { return RallarexSystemChannelLayout.HasSub1; }
        }

        public bool HasSub2
        {
            get { return RallarexSystemChannelLayout.HasSub2; }
        }

        public bool HasAtmos
        {
            get { return RallarexSystemChannelLayout.HasAtmos; }
        }

        public bool HasRears
        {
            get { return RallarexSystemChannelLayout.HasRears; }
        }

        public bool HasLeft
        {
            get { return RallarexSystemChannelLayout.HasLeft; }
        }

        public bool HasRight
        {
            get { return RallarexSystemChannelLayout.HasRight; }
        }

        public bool HasCenter
        {
            get { return RallarexSystemChannelLayout.HasCenter; }
        }

        /// <summary>
        /// Unlike the other flags, IsMusic can be set, and the setter writes straight into the
        /// layout.
        /// </summary>
        public bool IsMusic
        {
            get { return RallarexSystemChannelLayout.IsMusic; }
            set { RallarexSystemChannelLayout.IsMusic = value; }
        }

        /// <summary>
        /// True only when the layout string is exactly "2.0"; any other layout, such as "5.1",
        /// gives false.
        /// </summary>
        public bool CanBeMusic
        {
            get { return RallarexSystemChannelLayout.ChannelLayout == "2.0"; }
        }

        /// <summary>
        /// Loads library data lazily. Each block runs only while its target is still null, so
        /// repeated calls reload nothing already loaded. Speakers are split by IsLatest into
        /// speakers and oldSpeakers, and both collections are created together only when speakers
        /// is null.
        /// </summary>
        void IntObjects()
        {
            #region Speaker
            if (speakers == null)
            {
                speakers = new System.Collections.ObjectModel.ObservableCollection<Speaker>();
                oldSpeakers = new System.Collections.ObjectModel.ObservableCollection<Speaker>();
                // The folder path is built by appending "\Speaker" to the library root, and
                // GetFiles reads only the top level of that folder.
                DirectoryInfo info = new DirectoryInfo(RALBEVAN.RENNEDOR.Library_Objects.Library.RootPath() + "\\Speaker");
                var fileInfo = info.GetFiles("*.pml");
                foreach (FileInfo file in fileInfo)
                {
                    // No try/catch surrounds this call, so an exception from Deserialize leaves
                    // IntObjects and skips the power module and mute loading that follows.
                    var speaker = Speaker.Deserialize(file.FullName);
                    // Speakers marked IsLatest feed the wizard lists below; the others go to
                    // oldSpeakers.
                    if (speaker.IsLatest)
                    {
                        speakers.Add(speaker);
                    }
                    else
                    {
                        oldSpeakers.Add(speaker);
                    }
                }
            }
            #endregion
            #region PowerModule
            // Power modules load from their own library folder, under the same null guard as the
            // speakers.
            if (powerModules == null)
            {
                powerModules = new System.Collections.ObjectModel.ObservableCollection<PowerModule>();
                DirectoryInfo info = new DirectoryInfo(RALBEVAN.RENNEDOR.Library_Objects.Library.RootPath() + "\\PowerModule");
                var fileInfo = info.GetFiles("*.pml");
                foreach (FileInfo file in fileInfo)
                {
                    // If the file has a very large string, the file can't be read
                    // It won't happen with the 3 files delivered here, but just to be sure
                    try
                    {
                        // A file that fails to deserialize is reported in a modal window and
                        // skipped, and the loop goes on with the next file.
                        var powerModule = PowerModule.Deserialize(file.FullName);
                        powerModules.Add(powerModule);
                    }
                    catch (Exception e)
                    {
                        // The message is the full path followed directly by the exception text,
                        // with no separator.
                        var errorWindow = new ErrorMessageWindow(file.FullName + e.Message);
                        errorWindow.ShowDialog();
                    }
                }
            }
            #endregion
            #region Mutes
            // Each of the four mute fields is filled through ref by Mute.Deserialize, and only
            // while that field is still null.
            if (_ucMuteOff == null)
            {
                string path = RALBEVAN.RENNEDOR.Library_Objects.Library.RootPath() + "\\Mute\\uCOff.pml";
                Mute.Deserialize(ref _ucMuteOff, path);
            }
            if (_ucMuteOn == null)
            {
                string path = RALBEVAN.RENNEDOR.Library_Objects.Library.RootPath() + "\\Mute\\uCOn.pml";
                Mute.Deserialize(ref _ucMuteOn, path);
            }
            if (_muteOff == null)
            {
                string path = RALBEVAN.RENNEDOR.Library_Objects.Library.RootPath() + "\\Mute\\Off.pml";
                Mute.Deserialize(ref _muteOff, path);
            }
            if (_muteOn == null)
            {
                string path = RALBEVAN.RENNEDOR.Library_Objects.Library.RootPath() + "\\Mute\\On.pml";
                Mute.Deserialize(ref _muteOn, path);
            }
            #endregion
        }

        #region Source Collection
        /// <summary>
        /// Returns wizard-enabled subwoofers sorted by ModelName as a new list. speakers must
        /// already be loaded by IntObjects, because LINQ over a null source throws
        /// ArgumentNullException.
        /// </summary>
        public List<Speaker> GetSubSpeakerList()
        {
            var values = from o in speakers
                         where o.IsForWizard == true
                         where o.IsSub == true
                         orderby o.ModelName
                         select o;

            return values.ToList();
        }

        /// <summary>
        /// Keeps wizard speakers that are not subs, not soundbars and not music speakers, for the
        /// ordinary channel pickers.
        /// </summary>
        public List<Speaker> GetNonSubNonSoundbarSpeakerList()
        {
            var values = from o in speakers
                         where o.IsForWizard == true
                         where o.IsSub == false
                         where o.IsSoundBar == false
                         where o.IsMusic == false
                         orderby o.ModelName
                         select o;

            return values.ToList();
        }

        /// <summary>
        /// Soundbar centre units, with subs excluded even when they carry the centre flag.
        /// </summary>
        public List<Speaker> GetCenterSoundbarSpeakerList()
        {
            var values = from o in speakers
                         where o.IsForWizard == true
                         where o.IsSoundBarCenter == true
                         where o.IsSub == false
                         orderby o.ModelName
                         select o;

            var tmp = values.ToList();
            return tmp;
        }

        /// <summary>
        /// Music speakers that are wizard-enabled and not subs, sorted by model name.
        /// </summary>
        public List<Speaker> GetMusicSpeakerList()
        {
            var values = from o in speakers
                         where o.IsForWizard == true
                         where o.IsMusic == true
                         where o.IsSub == false
                         orderby o.ModelName
                         select o;

            var tmp = values.ToList();
            return tmp;
        }

        /// <summary>
        /// Soundbar left/right units: soundbars without the centre flag. This query applies no
        /// IsSub filter.
        /// </summary>
        public List<Speaker> GetLeftRightSoundbarSpeakerList()
        {
            var values = from o in speakers
                         where o.IsForWizard == true
                         where o.IsSoundBar == true
                         where o.IsSoundBarCenter == false
                         orderby o.ModelName
                         select o;

            var tmp = values.ToList();
            return tmp;
        }
        #endregion

        /// <summary>
        /// Builds the image with the user's settings, not the factory reset.
        /// </summary>
        private IEnumerable<byte> GetParameterRAMData()
        {
            return GetParameterRAMData(false);
        }

        /// <summary>
        /// Starts from the base parameter file on every call. With resetToFactory the base data are
        /// returned unchanged; otherwise the general settings and then each chosen speaker model
        /// are written into the same BaseParameterRAM, which is passed by ref.
        /// </summary>
        private IEnumerable<byte> GetParameterRAMData(bool resetToFactory)
        {
            string defaultRallarexConfigPath = RALBEVAN.RENNEDOR.Library_Objects.Library.RootPath() + "\\RallarexBaseParameterRAM.Params";
            // This set the parameter RAM with all the settings 
            // that are not related to the speaker model units
            BaseParameterRAM baseParameterRAM = new BaseParameterRAM(new StreamReader(defaultRallarexConfigPath), true);

            if (!resetToFactory)
            {
                // Sub gain, bass management, compensation, delay/levels and compressor are written
                // in this order, all before any speaker model is applied.
                this.WriteSubGainToFlash(ref baseParameterRAM);
                this.WriteBassManagementToFlash(ref baseParameterRAM);
                this.WriteCompensationToFlash(ref baseParameterRAM);
                this.WriteDelayAndLevelsToFlash(ref baseParameterRAM);
                this.WriteCompressorToFlash(ref baseParameterRAM);

                // An empty model key leaves that channel with the base file data; each non-empty
                // key is looked up and written at the channel number the layout gives it.
                if (!string.IsNullOrEmpty(leftModel))
                {
                    string key = leftModel;
                    int channelPosition = RallarexSystemChannelLayout.LeftChannelNumber;
                    var speaker = GetSpeakerModel(key);
                    speaker.ReplaceParameterRAM(channelPosition, ref baseParameterRAM);
                }
                if (!string.IsNullOrEmpty(rightModel))
                {
                    string key = rightModel;
                    int channelPosition = RallarexSystemChannelLayout.RightChannelNumber;
                    var speaker = GetSpeakerModel(key);
                    speaker.ReplaceParameterRAM(channelPosition, ref baseParameterRAM);
                }
                if (!string.IsNullOrEmpty(centerModel))
                {
                    string key = centerModel;
                    int channelPosition = RallarexSystemChannelLayout.CenterChannelNumber;
                    var speaker = GetSpeakerModel(key);
                    speaker.ReplaceParameterRAM(channelPosition, ref baseParameterRAM);
                }
                // A paired role applies one model to both its left and right channel numbers, so
                // both sides of the pair get the same data.
                if (!string.IsNullOrEmpty(sideModel))
                {
                    int channelPosition1 = RallarexSystemChannelLayout.LeftSideChannelNumber;
                    int channelPosition2 = RallarexSystemChannelLayout.RightSideChannelNumber;
                    var speaker = GetSpeakerModel(sideModel);
                    speaker.ReplaceParameterRAM(channelPosition1, ref baseParameterRAM);
                    speaker.ReplaceParameterRAM(channelPosition2, ref baseParameterRAM);
                }
                if (!string.IsNullOrEmpty(rearModel))
                {
                    int channelPosition1 = RallarexSystemChannelLayout.LeftRearChannelNumber;
                    int channelPosition2 = RallarexSystemChannelLayout.RightRearChannelNumber;
                    var speaker = GetSpeakerModel(rearModel);
                    speaker.ReplaceParameterRAM(channelPosition1, ref baseParameterRAM);
                    speaker.ReplaceParameterRAM(channelPosition2, ref baseParameterRAM);
                }
                // Sub 1 is written only to a sub channel numbered 1. With LeftSub=1 and
                // RightSub=2, sub1Model goes to channel 1 and the sub2 block writes channel 2; if
                // both numbers are 1, sub1Model is written twice to channel 1.
                if (!string.IsNullOrEmpty(sub1Model))
                {
                    int channelPosition1 = RallarexSystemChannelLayout.LeftSubChannelNumber;
                    int channelPosition2 = RallarexSystemChannelLayout.RightSubChannelNumber;
                    var speaker = GetSpeakerModel(sub1Model);

                    if (channelPosition1 == 1)
                    {
                        speaker.ReplaceParameterRAM(channelPosition1, ref baseParameterRAM);
                    }
                    if (channelPosition2 == 1)
                    {
                        speaker.ReplaceParameterRAM(channelPosition2, ref baseParameterRAM);
                    }
                }
                // Same as Sub 1, but only a sub channel numbered 2 receives sub2Model.
                if (!string.IsNullOrEmpty(sub2Model))
                {
                    int channelPosition1 = RallarexSystemChannelLayout.LeftSubChannelNumber;
                    int channelPosition2 = RallarexSystemChannelLayout.RightSubChannelNumber;
                    var speaker = GetSpeakerModel(sub2Model);

                    if (channelPosition1 == 2)
                    {
                        speaker.ReplaceParameterRAM(channelPosition1, ref baseParameterRAM);
                    }
                    if (channelPosition2 == 2)
                    {
                        speaker.ReplaceParameterRAM(channelPosition2, ref baseParameterRAM);
                    }
                }
                if (!string.IsNullOrEmpty(topModel))
                {
                    int channelPosition1 = RallarexSystemChannelLayout.LeftTopChannelNumber;
                    int channelPosition2 = RallarexSystemChannelLayout.RightTopChannelNumber;
                    var speaker = GetSpeakerModel(topModel);
                    speaker.ReplaceParameterRAM(channelPosition1, ref baseParameterRAM);
                    speaker.ReplaceParameterRAM(channelPosition2, ref baseParameterRAM);
                }
            }

            // The Data hex strings are collected in ParameterList order, so the list order fixes
            // the byte order that ConvertHextoBytes produces.
            string[] dataArray = new string[baseParameterRAM.ParameterList.Count];
            for (int i = 0; i < baseParameterRAM.ParameterList.Count; i++)
            {
                dataArray[i] = baseParameterRAM.ParameterList[i].Data;
            }
            var bytes = DataManager.ConvertHextoBytes(dataArray);
            return bytes;
        }

        #region USB

        /// <summary>
        /// Acts only when the removed device has the serial number of the current connection; other
        /// removals are ignored. Any exception in these steps is caught and discarded, so the
        /// caller never sees a failure.
        /// </summary>
        public void UsbDeviceRemoved(string serialNumber)
        {
            try
            {
                if (_usbSerialNumber == serialNumber)
                {
                    // While the flash update button is active the setup has not been saved, so the
                    // user is warned before the connection is dropped.
                    if (ActivateFlashUpdateUpdateButton)
                    {
                        var messageBox = new ErrorMessageWindow("RALLAREX setup was not saved to memory.  Please reconnect and save to memory before diconnecting.");
                        messageBox.ShowDialog();
                    }
                    CloseAmpliferConnection();
                    // The stored serial is cleared before CheckForAmp runs, so a later removal
                    // event cannot match the old device.
                    _usbSerialNumber = "";
                    CheckForAmp();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A factory reset writes all three bridge pairs (3/4, 5/6, 7/8) as unbridged; otherwise
        /// each pair takes its flag from the layout.
        /// </summary>
        public void UpdateBridgeStateFlash(bool restToFactory)
        {
            if (restToFactory)
            {
                WriteBridgeStateToFlash(_protocolManager, false, false, false);
                return;
            }
            WriteBridgeStateToFlash(_protocolManager, RallarexSystemChannelLayout.IsBridged34
                , RallarexSystemChannelLayout.IsBridged56
                , RallarexSystemChannelLayout.IsBridged78
                );
        }

        /// <summary>
        /// Creates a new RallarexConfiguration on each call. An empty stored XML is first seeded
        /// with the built-in 8-channel default, and updateConfiguration then edits
        /// _currentConfigurationXML in place through ref.
        /// </summary>
        private void UpdateConfigurationXml(bool restToFactory)
        {
            rallarexConfiguration = new RallarexConfiguration();
            // Use default file from assembly
            if (string.IsNullOrEmpty(_currentConfigurationXML))
            {
                _currentConfigurationXML = RallarexConfiguration.defaultConfigurationXml8ChannelRallarex;
            }

            // Update the RALLAREX with current settings if settings are used or defaults
            rallarexConfiguration.updateConfiguration(RallarexSystemChannelLayout
                , ref _currentConfigurationXML
                );

            // Save the current settings or defaults to flash
            string msg = "";
            // On reset the built-in default is written instead, although _currentConfigurationXML
            // has still been updated above. The msg text is not used.
            if (restToFactory)
            {
                WriteConfigurationThread(_protocolManager, RallarexConfiguration.defaultConfigurationXml8ChannelRallarex, out msg);
                return;
            }
            WriteConfigurationThread(_protocolManager, _currentConfigurationXML, out msg);
        }

        #region Display
        /// <summary>
        /// Determines if a display should be sent to the RALLAREX.
        /// </summary>
        /// <param name="modified">If true, a star appears next to the channel number.</param>
        private string GetDisplay(bool modified)
        {
            return GetDisplay(modified, false);
        }

        /// <summary>
        /// Joins the lines for channels 1 to 8. Each line is exactly 20 characters, so the result
        /// is always 160 characters, and restToFactory is passed on to every line.
        /// </summary>
        private string GetDisplay(bool modified, bool restToFactory)
        {
            string display = "";
            if (restToFactory)
            {
                display = GetDisplayLine(1, modified, true);
                display += GetDisplayLine(2, modified, true);
                display += GetDisplayLine(3, modified, true);
                display += GetDisplayLine(4, modified, true);
                display += GetDisplayLine(5, modified, true);
                display += GetDisplayLine(6, modified, true);
                display += GetDisplayLine(7, modified, true);
                display += GetDisplayLine(8, modified, true);
                return display;
            }
            display = GetDisplayLine(1, modified);
            display += GetDisplayLine(2, modified);
            display += GetDisplayLine(3, modified);
            display += GetDisplayLine(4, modified);
            display += GetDisplayLine(5, modified);
            display += GetDisplayLine(6, modified);
            display += GetDisplayLine(7, modified);
            display += GetDisplayLine(8, modified);
            return display;
        }

        private string GetDisplayLine(int channelNumber, bool modified)
        {
            return GetDisplayLine(channelNumber, modified, false);
        }

        /// <summary>
        /// Builds one 20-character line: the channel number, then "*" or a space, then "IN&lt;n&gt;
        /// ", the model name padded to 5 in upper case, and the role. Channel 3 with centre model
        /// "ab" and no change gives "3 IN3 AB    CENTER" (18 characters), padded to 20.
        /// </summary>
        private string GetDisplayLine(int channelNumber, bool modified, bool restToFactory)
        {
            string display = channelNumber.ToString();
            bool isDefined = false;

            // On factory reset every role lookup is skipped, so a line becomes, for example, "3
            // DISABLED" padded to 20.
            if (!restToFactory)
            {

                if (modified)
                    display += "*";
                else
                    display += " ";

                display += "IN" + channelNumber.ToString() + " ";

                // Each role is checked on its own. If the layout puts two roles on one channel,
                // both texts are appended and the final Substring keeps only the first 20
                // characters.
                if (RallarexSystemChannelLayout.LeftChannelNumber == channelNumber)
                {
                    var selectedItem = GetSpeakerModel(leftModel);
                    display += selectedItem.ModelName.Trim().PadRight(5).ToUpper() + " LEFT";
                    display = display.PadRight(20);
                    isDefined = true;
                }


                if (RallarexSystemChannelLayout.RightChannelNumber == channelNumber)
                {
                    var selectedItem = GetSpeakerModel(rightModel);
                    display += selectedItem.ModelName.Trim().PadRight(5).ToUpper() + " RIGHT";
                    display = display.PadRight(20);
                    isDefined = true;
                }

                if (RallarexSystemChannelLayout.CenterChannelNumber == channelNumber)
                {
                    var selectedItem = GetSpeakerModel(centerModel);

                    display += selectedItem.ModelName.Trim().PadRight(5).ToUpper() + " CENTER";
                    display = display.PadRight(20);
                    isDefined = true;
                }

                // A sub channel shows sub1Model only when it is channel 1 and sub2Model only when
                // it is channel 2. A sub placed on any other channel adds no text and leaves
                // isDefined false, so the line reads DISABLED.
                if (RallarexSystemChannelLayout.LeftSubChannelNumber == channelNumber)
                {
                    if (channelNumber == 1)
                    {
                        var selectedItem = GetSpeakerModel(sub1Model);

                        display += selectedItem.ModelName.Trim().PadRight(5).ToUpper() + " SUB 1";
                        display = display.PadRight(20);
                        isDefined = true;
                    }
                    if (channelNumber == 2)
                    {
                        var selectedItem = GetSpeakerModel(sub2Model);
                        display += selectedItem.ModelName.Trim().PadRight(5).ToUpper() + " SUB 2";
                        display = display.PadRight(20);
                        isDefined = true;
                    }
                }

                if (RallarexSystemChannelLayout.RightSubChannelNumber == channelNumber)
                {
                    if (channelNumber == 1)
                    {
                        var selectedItem = GetSpeakerModel(sub1Model);

                        display += selectedItem.ModelName.Trim().PadRight(5).ToUpper() + " SUB 1";
                        display = display.PadRight(20);
                        isDefined = true;
                    }
                    if (channelNumber == 2)
                    {
                        var selectedItem = GetSpeakerModel(sub2Model);
                        display += selectedItem.ModelName.Trim().PadRight(5).ToUpper() + " SUB 2";
                        display = display.PadRight(20);
                        isDefined = true;
                    }

                }

                // Both side channels show the same sideModel; only the L/R suffix differs. The
                // rear and Atmos pairs that follow work the same way.
                if (RallarexSystemChannelLayout.LeftSideChannelNumber == channelNumber)
                {
                    var selectedItem = GetSpeakerModel(sideModel);
                    display += selectedItem.ModelName.Trim().PadRight(5).ToUpper() + " SIDE L";
                    display = display.PadRight(20);
                    isDefined = true;
                }

                if (RallarexSystemChannelLayout.RightSideChannelNumber == channelNumber)
                {
                    var selectedItem = GetSpeakerModel(sideModel);
                    display += selectedItem.ModelName.Trim().PadRight(5).ToUpper() + " SIDE R";
                    display = display.PadRight(20);
                    isDefined = true;
                }

                if (RallarexSystemChannelLayout.LeftRearChannelNumber == channelNumber)
                {
                    var selectedItem = GetSpeakerModel(rearModel);
                    display += selectedItem.ModelName.Trim().PadRight(5).ToUpper() + " REAR L";
                    display = display.PadRight(20);
                    isDefined = true;
                }


                if (RallarexSystemChannelLayout.RightRearChannelNumber == channelNumber)
                {
                    var selectedItem = GetSpeakerModel(rearModel);
                    display += selectedItem.ModelName.Trim().PadRight(5).ToUpper() + " REAR R";
                    display = display.PadRight(20);
                    isDefined = true;
                }

                if (RallarexSystemChannelLayout.LeftTopChannelNumber == channelNumber)
                {
                    var selectedItem = GetSpeakerModel(topModel);
                    display += selectedItem.ModelName.Trim().PadRight(5).ToUpper() + " ATMOS L";
                    display = display.PadRight(20);
                    isDefined = true;
                }

                if (RallarexSystemChannelLayout.RightTopChannelNumber == channelNumber)
                {
                    var selectedItem = GetSpeakerModel(topModel);
                    display += selectedItem.ModelName.Trim().PadRight(5).ToUpper() + " ATMOS R";
                    display = display.PadRight(20);
                    isDefined = true;
                }
            }

            // Reached on every factory-reset line and on channels that no role claims; " DISABLED"
            // follows the number and marker text.
            if (!isDefined)
            {
                display += " DISABLED";
                display = display.PadRight(20);
            }
            // Every path pads to at least 20 characters before this point, so Substring cannot run
            // past the end, and longer text is cut to 20.
            return display.Substring(0, 20);
        }
        #endregion

        /// <summary>
        /// Runs the full non-reset write, catches any exception and reports it in an error window
        /// owned by the wizard view.
        /// </summary>
        public void WriteParameterRamToFlash()
        {
            try
            {
                WriteParameterRamToFlash(false);
            }
            catch (Exception)
            {
                var errorMsg = new ErrorMessageWindow("An error occured while writing to RALLAREX memory.  If this presists, please call customer support.", _wizardView);
                errorMsg.ShowDialog();
            }
        }

        /// <summary>
        /// Loads the library data first (a no-op once loaded), then connects through
        /// _protocolManager, which the later writes reuse. The task group from UpdateDsp runs in a
        /// modal progress window, so the remaining steps start only after that window closes.
        /// </summary>
        public void WriteParameterRamToFlash(bool restToFactory)
        {
            IntObjects();

            ConnectAmp(ref _protocolManager);

            var taskGroup = UpdateDsp(restToFactory);
            UpdateTaskGroupProgress progress = new UpdateTaskGroupProgress(taskGroup);
            var progressWin = new ProgressWindow(progress);
            progressWin.Owner = _wizardView;
            progressWin.ShowDialog();


            string msg = "";
            // Runs inside a simple progress display: bridge state, then configuration XML, then
            // the display image and display text, both made with modified=false. The msg outputs
            // are not read.
            ShowSimpleProgress("Finishing RALLAREX update...", () =>
            {
                UpdateBridgeStateFlash(restToFactory);
                UpdateConfigurationXml(restToFactory);
                WriteDisplayImageThread(GetDisplay(false, restToFactory), _protocolManager, out msg);
                WriteDisplay(0, GetDisplay(false, restToFactory), _protocolManager, out msg);

            },_wizardView);

            // The dirty flag is cleared only after every step returns; an exception earlier in
            // this method leaves it set.
            _isFlashDirty = false;
            SignalChangeSystemChannelLayout();
        }

        #endregion
    }
}
