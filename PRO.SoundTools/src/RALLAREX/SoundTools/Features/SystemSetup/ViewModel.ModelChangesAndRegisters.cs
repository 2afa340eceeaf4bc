/*
 * Handles speaker model choices in the system setup wizard, checks whether the channel layout is
 * complete enough to use, and pushes DSP register data to the amplifier over USB. The
 * Change*ModelChange methods store a model name per speaker position; for front speakers, a
 * sound-bar model is copied to the other front selectors; each method also relabels the wizard's
 * mount-type choice. IsComplete reads those names together with RallarexSystemChannelLayout's
 * distance records. WriteSpeakerModelDSP turns a library speaker into an address-to-bytes map,
 * which WriteDspRegisters sends on a background thread, one packet per register, through the
 * shared _protocolManager. ConnectAmp has to set _protocolManager first, because writes quietly do
 * nothing while it is null, and CloseAmpliferConnection clears the connection flags.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Windows;
using System.ComponentModel;
using RALBEVAN.Framework;
using RALBEVAN.Events;
using RALBEVAN.Communication;
using RALBEVAN.Devices;
using System.Threading;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using RALBEVAN.RENNEDOR.Library_Objects;
using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;
using RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX;
using RALBEVAN.RENNEDOR.Library_Objects.LibraryEntries;
using RALLAREX.SoundTools.Model;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using LibraryEntriesRALLAREX = RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX;


namespace RALLAREX.SoundTools.Features.SystemSetup
{
    public partial class ViewModel
    {
        #region Methods
        /// <summary>
        /// Records the right speaker model and updates the wizard to match. When the looked-up
        /// model is a sound bar, the left and center selectors are set to the same trimmed display
        /// name, so all three front positions show the one unit.
        /// </summary>
        public void ChangeRightModelChange(string modelName)
        {
            // Returning when the name is unchanged leaves the stored name and the mount label
            // alone. If setting the sibling selectors leads back into these methods with the same
            // name, this check is what stops the front-channel updates from repeating.
            if (rightModel == modelName) { return; }
            rightModel = modelName;
            // A null result is handled like an ordinary on-wall model: no sound-bar linking
            // happens, and the mount label becomes "On Wall".
            var soundBarModel = GetSpeakerModel(modelName);
            if (soundBarModel != null && soundBarModel.IsSoundBar)
            {
                UpdateComboBoxByName(_wizardView.LeftModelSelect, soundBarModel.DisplayName.Trim());
                UpdateComboBoxByName(_wizardView.CenterModelSelect, soundBarModel.DisplayName.Trim());
            }
            // Only the first entry of the mount combo box carries the model-dependent wording. The
            // cast assumes that entry is a ListBoxItem and throws if it is not.
            var toWallModeItem = (ListBoxItem)_wizardView.comboToWallRight.Items.GetItemAt(0);
            if (soundBarModel != null && soundBarModel.IsInWall)
                toWallModeItem.Content = "In Wall";
            else
                toWallModeItem.Content = "On Wall";
            // In WPF, assigning the item that is already selected raises no SelectionChanged.
            // Clearing the selection and then restoring it makes listeners see the entry again,
            // now with its new label.
            if (_wizardView.comboToWallRight.SelectedItem == toWallModeItem)
            {
                _wizardView.comboToWallRight.SelectedItem = null;
                _wizardView.comboToWallRight.SelectedItem = toWallModeItem;
            }
        }
        /// <summary>
        /// Mirror of the right-side handler for the left position. A sound bar here drives the
        /// right and center selectors, and the mount label lives in comboToWallLeftr.
        /// </summary>
        public void ChangeLeftModelChange(string modelName)
        {
            if (leftModel == modelName) { return; }
            leftModel = modelName;
            var soundBarModel = GetSpeakerModel(modelName);
            if (soundBarModel != null && soundBarModel.IsSoundBar)
            {
                UpdateComboBoxByName(_wizardView.RightModelSelect, soundBarModel.DisplayName.Trim());
                UpdateComboBoxByName(_wizardView.CenterModelSelect, soundBarModel.DisplayName.Trim());
            }
            var toWallModeItem = (ListBoxItem)_wizardView.comboToWallLeftr.Items.GetItemAt(0);
            if (soundBarModel != null && soundBarModel.IsInWall)
                toWallModeItem.Content = "In Wall";
            else
                toWallModeItem.Content = "On Wall";
            if (_wizardView.comboToWallLeftr.SelectedItem == toWallModeItem)
            {
                _wizardView.comboToWallLeftr.SelectedItem = null;
                _wizardView.comboToWallLeftr.SelectedItem = toWallModeItem;
            }
        }
        /// <summary>
        /// Center version of the front-speaker handler. Unlike left and right, everything after
        /// storing the name sits inside the null check, so an unknown model leaves the current
        /// mount label unchanged instead of resetting it to "On Wall".
        /// </summary>
        public void ChangeCenterModelChange(string modelName)
        {
            if (centerModel == modelName) { return; }
            centerModel = modelName;
            var soundBarModel = GetSpeakerModel(modelName);
            if (soundBarModel != null)
            {
                if (soundBarModel.IsSoundBar)
                {
                    UpdateComboBoxByName(_wizardView.RightModelSelect, soundBarModel.DisplayName.Trim());
                    UpdateComboBoxByName(_wizardView.LeftModelSelect, soundBarModel.DisplayName.Trim());
                }
                var toWallModeItem = (ListBoxItem)_wizardView.comboToWallCenter.Items.GetItemAt(0);
                if (soundBarModel != null && soundBarModel.IsInWall)
                    toWallModeItem.Content = "In Wall";
                else
                    toWallModeItem.Content = "On Wall";
                if (_wizardView.comboToWallCenter.SelectedItem == toWallModeItem)
                {
                    _wizardView.comboToWallCenter.SelectedItem = null;
                    _wizardView.comboToWallCenter.SelectedItem = toWallModeItem;
                }
            }
        }
        /// <summary>
        /// Reflects _ampConnected. CloseAmpliferConnection clears that flag and raises the
        /// "IsAmpConnected" notification, so bindings refresh through that method rather than
        /// through this getter.
        /// </summary>
        public bool IsAmpConnected { get { return _ampConnected; } }
        /// <summary>
        /// Puts the view model into the disconnected state: it sets status text, clears the startup
        /// flag and the USB serial, asks the device to disconnect, and then notifies the bindings.
        /// </summary>
        public void CloseAmpliferConnection()
        {
            _ampSerialNumber = "RALLAREX not connected.  Please plug RALLAREX unit into computer USB port.";
            _ampConnected = false;
            _inStartup = false;
            _usbSerialNumber = "";
            _windowTitle = "System Layout - Disconnected.  Please plug RALLAREX unit into computer USB port.";
            // The null check lets this run before any connection attempt. _protocolManager itself
            // is kept, and ConnectAmp reuses it only while its device reports an open port.
            if (_protocolManager != null)
                _protocolManager.Device.DisconnectFromAmplifier();
            // The notifications are raised after every field has been updated, so any bound
            // property that is read in response already sees the disconnected values.
            Signal("ConnectMenuText");
            Signal("WindowTitle");
            Signal("IsDisconnectTextVisible");
            Signal("AmpConnectToolTip");
            Signal("IsAmpConnected");
            SignalChangeSystemChannelLayout();
        }
        /// <summary>
        /// Reports whether the layout can be used. It is false when disconnected, and false when no
        /// channel group is enabled, because the starting value is the OR of all Has* flags. Each
        /// enabled group then needs a non-empty model name, non-null distance records (a null
        /// record returns false at once), and distances greater than -1, with -1 or lower marking
        /// an unset value. For example, with HasCenter set and
        /// DistanceToCenterSpeaker.DistanceToChair at -1, the center block makes result false and
        /// returns.
        /// </summary>
        public bool IsComplete
        {
            get
            {
                if (!_ampConnected) return false;
                bool result = (HasAtmos || HasCenter || HasLeft || HasRight || HasRears || HasSides || HasSub1 || HasSub2);
                // Both height speakers need chair, wall and corner distances. A single missing
                // value on either side is enough to fail the check.
                if (HasAtmos)
                {
                    result &= !String.IsNullOrEmpty(topModel);
                    if (RallarexSystemChannelLayout.DistanceToLeftTopSpeaker == null) return false;
                    if (RallarexSystemChannelLayout.DistanceToRightTopSpeaker == null) return false;
                    result &= RallarexSystemChannelLayout.DistanceToLeftTopSpeaker.DistanceToChair > -1;
                    result &= RallarexSystemChannelLayout.DistanceToLeftTopSpeaker.DistanceToWall > -1;
                    result &= RallarexSystemChannelLayout.DistanceToLeftTopSpeaker.DistanceToCorner > -1;
                    result &= RallarexSystemChannelLayout.DistanceToRightTopSpeaker.DistanceToChair > -1;
                    result &= RallarexSystemChannelLayout.DistanceToRightTopSpeaker.DistanceToWall > -1;
                    result &= RallarexSystemChannelLayout.DistanceToRightTopSpeaker.DistanceToCorner > -1;
                    if (!result) return false;
                }
                if (HasCenter)
                {
                    result &= !String.IsNullOrEmpty(centerModel);
                    if (RallarexSystemChannelLayout.DistanceToCenterSpeaker == null) return false;
                    result &= RallarexSystemChannelLayout.DistanceToCenterSpeaker.DistanceToChair > -1;
                    result &= RallarexSystemChannelLayout.DistanceToCenterSpeaker.DistanceToWall > -1;
                    result &= RallarexSystemChannelLayout.DistanceToCenterSpeaker.DistanceToCorner > -1;
                    if (!result) return false;
                }
                if (HasLeft)
                {
                    result &= !String.IsNullOrEmpty(leftModel);
                    if (RallarexSystemChannelLayout.DistanceToLeftSpeaker == null) return false;
                    result &= RallarexSystemChannelLayout.DistanceToLeftSpeaker.DistanceToChair > -1;
                    result &= RallarexSystemChannelLayout.DistanceToLeftSpeaker.DistanceToWall > -1;
                    result &= RallarexSystemChannelLayout.DistanceToLeftSpeaker.DistanceToCorner > -1;
                    if (!result) return false;
                }
                if (HasRight)
                {
                    result &= !String.IsNullOrEmpty(rightModel);
                    if (RallarexSystemChannelLayout.DistanceToRightSpeaker == null) return false;
                    result &= RallarexSystemChannelLayout.DistanceToRightSpeaker.DistanceToChair > -1;
                    result &= RallarexSystemChannelLayout.DistanceToRightSpeaker.DistanceToWall > -1;
                    result &= RallarexSystemChannelLayout.DistanceToRightSpeaker.DistanceToCorner > -1;
                    if (!result) return false;
                }
                if (HasRears)
                {
                    result &= !String.IsNullOrEmpty(rearModel);
                    if (RallarexSystemChannelLayout.DistanceToLeftRearSpeaker == null) return false;
                    if (RallarexSystemChannelLayout.DistanceToRightRearSpeaker == null) return false;
                    result &= RallarexSystemChannelLayout.DistanceToLeftRearSpeaker.DistanceToChair > -1;
                    result &= RallarexSystemChannelLayout.DistanceToLeftRearSpeaker.DistanceToWall > -1;
                    result &= RallarexSystemChannelLayout.DistanceToLeftRearSpeaker.DistanceToCorner > -1;
                    result &= RallarexSystemChannelLayout.DistanceToRightRearSpeaker.DistanceToChair > -1;
                    result &= RallarexSystemChannelLayout.DistanceToRightRearSpeaker.DistanceToWall > -1;
                    result &= RallarexSystemChannelLayout.DistanceToRightRearSpeaker.DistanceToCorner > -1;
                    if (!result) return false;
                }
                if (HasSides)
                {
                    result &= !String.IsNullOrEmpty(sideModel);
                    if (RallarexSystemChannelLayout.DistanceToLeftSideSpeaker == null) return false;
                    if (RallarexSystemChannelLayout.DistanceToRightSideSpeaker == null) return false;
                    result &= RallarexSystemChannelLayout.DistanceToLeftSideSpeaker.DistanceToChair > -1;
                    result &= RallarexSystemChannelLayout.DistanceToLeftSideSpeaker.DistanceToWall > -1;
                    result &= RallarexSystemChannelLayout.DistanceToLeftSideSpeaker.DistanceToCorner > -1;
                    result &= RallarexSystemChannelLayout.DistanceToRightSideSpeaker.DistanceToChair > -1;
                    result &= RallarexSystemChannelLayout.DistanceToRightSideSpeaker.DistanceToWall > -1;
                    result &= RallarexSystemChannelLayout.DistanceToRightSideSpeaker.DistanceToCorner > -1;
                    if (!result) return false;
                }
                // The sub blocks do not return early. A false value is carried in result to the
                // final return.
                if (HasSub1)
                {
                    result &= !String.IsNullOrEmpty(sub1Model);
                    if (RallarexSystemChannelLayout.DistanceToCenterSubSpeaker == null) return false;
                    if (RallarexSystemChannelLayout.DistanceToRightSubSpeaker == null) return false;
                    if (RallarexSystemChannelLayout.DistanceToLeftSubSpeaker == null) return false;
                    if (RallarexSystemChannelLayout.DistanceToRearSubSpeaker == null) return false;
                    // A sub position counts toward sub 1 only when its channel number is 1.
                    // Channel numbers below 1 (position unused) or equal to 2 (owned by sub 2)
                    // pass without looking at distances. Example: CenterSubChannelNumber 1 with
                    // DistanceToWall -1 fails, while CenterSubChannelNumber 2 passes whatever the
                    // distances are. Even so, all four sub distance records must be non-null
                    // before these checks run.
                    result &= ((RallarexSystemChannelLayout.CenterSubChannelNumber == 1 && RallarexSystemChannelLayout.DistanceToCenterSubSpeaker.DistanceToChair > -1) || RallarexSystemChannelLayout.CenterSubChannelNumber < 1 || RallarexSystemChannelLayout.CenterSubChannelNumber == 2);
                    result &= ((RallarexSystemChannelLayout.CenterSubChannelNumber == 1 && RallarexSystemChannelLayout.DistanceToCenterSubSpeaker.DistanceToWall > -1) || RallarexSystemChannelLayout.CenterSubChannelNumber < 1 || RallarexSystemChannelLayout.CenterSubChannelNumber == 2);
                    result &= ((RallarexSystemChannelLayout.CenterSubChannelNumber == 1 && RallarexSystemChannelLayout.DistanceToCenterSubSpeaker.DistanceToCorner > -1) || RallarexSystemChannelLayout.CenterSubChannelNumber < 1 || RallarexSystemChannelLayout.CenterSubChannelNumber == 2);
                    result &= ((RallarexSystemChannelLayout.RightSubChannelNumber == 1 && RallarexSystemChannelLayout.DistanceToRightSubSpeaker.DistanceToChair > -1) || RallarexSystemChannelLayout.RightSubChannelNumber < 1 || RallarexSystemChannelLayout.RightSubChannelNumber == 2);
                    result &= ((RallarexSystemChannelLayout.RightSubChannelNumber == 1 && RallarexSystemChannelLayout.DistanceToRightSubSpeaker.DistanceToWall > -1) || RallarexSystemChannelLayout.RightSubChannelNumber < 1 || RallarexSystemChannelLayout.RightSubChannelNumber == 2);
                    result &= ((RallarexSystemChannelLayout.RightSubChannelNumber == 1 && RallarexSystemChannelLayout.DistanceToRightSubSpeaker.DistanceToCorner > -1) || RallarexSystemChannelLayout.RightSubChannelNumber < 1 || RallarexSystemChannelLayout.RightSubChannelNumber == 2);
                    result &= ((RallarexSystemChannelLayout.LeftSubChannelNumber == 1 && RallarexSystemChannelLayout.DistanceToLeftSubSpeaker.DistanceToChair > -1) || RallarexSystemChannelLayout.LeftSubChannelNumber < 1 || RallarexSystemChannelLayout.LeftSubChannelNumber == 2);
                    result &= ((RallarexSystemChannelLayout.LeftSubChannelNumber == 1 && RallarexSystemChannelLayout.DistanceToLeftSubSpeaker.DistanceToWall > -1) || RallarexSystemChannelLayout.LeftSubChannelNumber < 1 || RallarexSystemChannelLayout.LeftSubChannelNumber == 2);
                    result &= ((RallarexSystemChannelLayout.LeftSubChannelNumber == 1 && RallarexSystemChannelLayout.DistanceToLeftSubSpeaker.DistanceToCorner > -1) || RallarexSystemChannelLayout.LeftSubChannelNumber < 1 || RallarexSystemChannelLayout.LeftSubChannelNumber == 2);
                    result &= ((RallarexSystemChannelLayout.RearSubChannelNumber == 1 && RallarexSystemChannelLayout.DistanceToRearSubSpeaker.DistanceToChair > -1) || RallarexSystemChannelLayout.RearSubChannelNumber < 1 || RallarexSystemChannelLayout.RearSubChannelNumber == 2);
                    result &= ((RallarexSystemChannelLayout.RearSubChannelNumber == 1 && RallarexSystemChannelLayout.DistanceToRearSubSpeaker.DistanceToWall > -1) || RallarexSystemChannelLayout.RearSubChannelNumber < 1 || RallarexSystemChannelLayout.RearSubChannelNumber == 2);
                    result &= ((RallarexSystemChannelLayout.RearSubChannelNumber == 1 && RallarexSystemChannelLayout.DistanceToRearSubSpeaker.DistanceToCorner > -1) || RallarexSystemChannelLayout.RearSubChannelNumber < 1 || RallarexSystemChannelLayout.RearSubChannelNumber == 2);
                }
                if (HasSub2)
                {
                    result &= !String.IsNullOrEmpty(sub2Model);
                    if (RallarexSystemChannelLayout.DistanceToCenterSubSpeaker == null) return false;
                    if (RallarexSystemChannelLayout.DistanceToRightSubSpeaker == null) return false;
                    if (RallarexSystemChannelLayout.DistanceToLeftSubSpeaker == null) return false;
                    if (RallarexSystemChannelLayout.DistanceToRearSubSpeaker == null) return false;
                    // Same test for sub 2: a position's distances matter only when its channel
                    // number is 2, and numbers below 1 or equal to 1 pass.
                    result &= ((RallarexSystemChannelLayout.CenterSubChannelNumber == 2 && RallarexSystemChannelLayout.DistanceToCenterSubSpeaker.DistanceToChair > -1) || RallarexSystemChannelLayout.CenterSubChannelNumber < 1 || RallarexSystemChannelLayout.CenterSubChannelNumber == 1);
                    result &= ((RallarexSystemChannelLayout.CenterSubChannelNumber == 2 && RallarexSystemChannelLayout.DistanceToCenterSubSpeaker.DistanceToWall > -1) || RallarexSystemChannelLayout.CenterSubChannelNumber < 1 || RallarexSystemChannelLayout.CenterSubChannelNumber == 1);
                    result &= ((RallarexSystemChannelLayout.CenterSubChannelNumber == 2 && RallarexSystemChannelLayout.DistanceToCenterSubSpeaker.DistanceToCorner > -1) || RallarexSystemChannelLayout.CenterSubChannelNumber < 1 || RallarexSystemChannelLayout.CenterSubChannelNumber == 1);
                    result &= ((RallarexSystemChannelLayout.RightSubChannelNumber == 2 && RallarexSystemChannelLayout.DistanceToRightSubSpeaker.DistanceToChair > -1) || RallarexSystemChannelLayout.RightSubChannelNumber < 1 || RallarexSystemChannelLayout.RightSubChannelNumber == 1);
                    result &= ((RallarexSystemChannelLayout.RightSubChannelNumber == 2 && RallarexSystemChannelLayout.DistanceToRightSubSpeaker.DistanceToWall > -1) || RallarexSystemChannelLayout.RightSubChannelNumber < 1 || RallarexSystemChannelLayout.RightSubChannelNumber == 1);
                    result &= ((RallarexSystemChannelLayout.RightSubChannelNumber == 2 && RallarexSystemChannelLayout.DistanceToRightSubSpeaker.DistanceToCorner > -1) || RallarexSystemChannelLayout.RightSubChannelNumber < 1 || RallarexSystemChannelLayout.RightSubChannelNumber == 1);
                    result &= ((RallarexSystemChannelLayout.LeftSubChannelNumber == 2 && RallarexSystemChannelLayout.DistanceToLeftSubSpeaker.DistanceToChair > -1) || RallarexSystemChannelLayout.LeftSubChannelNumber < 1 || RallarexSystemChannelLayout.LeftSubChannelNumber == 1);
                    result &= ((RallarexSystemChannelLayout.LeftSubChannelNumber == 2 && RallarexSystemChannelLayout.DistanceToLeftSubSpeaker.DistanceToWall > -1) || RallarexSystemChannelLayout.LeftSubChannelNumber < 1 || RallarexSystemChannelLayout.LeftSubChannelNumber == 1);
                    result &= ((RallarexSystemChannelLayout.LeftSubChannelNumber == 2 && RallarexSystemChannelLayout.DistanceToLeftSubSpeaker.DistanceToCorner > -1) || RallarexSystemChannelLayout.LeftSubChannelNumber < 1 || RallarexSystemChannelLayout.LeftSubChannelNumber == 1);
                    result &= ((RallarexSystemChannelLayout.RearSubChannelNumber == 2 && RallarexSystemChannelLayout.DistanceToRearSubSpeaker.DistanceToChair > -1) || RallarexSystemChannelLayout.RearSubChannelNumber < 1 || RallarexSystemChannelLayout.RearSubChannelNumber == 1);
                    result &= ((RallarexSystemChannelLayout.RearSubChannelNumber == 2 && RallarexSystemChannelLayout.DistanceToRearSubSpeaker.DistanceToWall > -1) || RallarexSystemChannelLayout.RearSubChannelNumber < 1 || RallarexSystemChannelLayout.RearSubChannelNumber == 1);
                    result &= ((RallarexSystemChannelLayout.RearSubChannelNumber == 2 && RallarexSystemChannelLayout.DistanceToRearSubSpeaker.DistanceToCorner > -1) || RallarexSystemChannelLayout.RearSubChannelNumber < 1 || RallarexSystemChannelLayout.RearSubChannelNumber == 1);
                }
                return result;
            }
        }
        /// <summary>
        /// Side speakers get no sound-bar linking. Only the shared mount label is relabeled, with
        /// the same clear-and-reselect step used for the front speakers.
        /// </summary>
        public void ChangeSideModelChange(string modelName)
        {
            if (sideModel == modelName) { return; }
            sideModel = modelName;
            var sideModel_ = GetSpeakerModel(modelName);
            var toWallModeItem = (ListBoxItem)_wizardView.comboToWallSides.Items.GetItemAt(0);
            if (sideModel_ != null && sideModel_.IsInWall)
                toWallModeItem.Content = "In Wall";
            else
                toWallModeItem.Content = "On Wall";
            if (_wizardView.comboToWallSides.SelectedItem == toWallModeItem)
            {
                _wizardView.comboToWallSides.SelectedItem = null;
                _wizardView.comboToWallSides.SelectedItem = toWallModeItem;
            }
        }
        /// <summary>
        /// Rear counterpart of the side handler, working on comboToWallRears.
        /// </summary>
        public void ChangeRearModelChange(string modelName)
        {
            if (rearModel == modelName) { return; }
            rearModel = modelName;
            var rearModel_ = GetSpeakerModel(modelName);
            var toWallModeItem = (ListBoxItem)_wizardView.comboToWallRears.Items.GetItemAt(0);
            if (rearModel_ != null && rearModel_.IsInWall)
                toWallModeItem.Content = "In Wall";
            else
                toWallModeItem.Content = "On Wall";
            if (_wizardView.comboToWallRears.SelectedItem == toWallModeItem)
            {
                _wizardView.comboToWallRears.SelectedItem = null;
                _wizardView.comboToWallRears.SelectedItem = toWallModeItem;
            }
        }
        /// <summary>
        /// Sub models have no mount selector, so only the name is stored. IsComplete needs it to be
        /// non-empty whenever HasSub1 is set.
        /// </summary>
        public void ChangeSub1ModelChange(string modelName)
        {
            sub1Model = modelName;
        }
        /// <summary>
        /// Sub 2 counterpart. The name is stored even when it is unchanged.
        /// </summary>
        public void ChangeSub2ModelChange(string modelName)
        {
            sub2Model = modelName;
        }
        /// <summary>
        /// Height speakers use ceiling wording: an in-wall model shows "In Ceiling", and any other
        /// model, or no model found, shows "On Ceiling".
        /// </summary>
        public void ChangeTopModelChange(string modelName)
        {

            if (topModel == modelName) { return; }
            topModel = modelName;
            var topModel_ = GetSpeakerModel(modelName);
            var toWallModeItem = (ListBoxItem)_wizardView.comboToWallAtmos.Items.GetItemAt(0);
            if (topModel_ != null && topModel_.IsInWall)
                toWallModeItem.Content = "In Ceiling";
            else
                toWallModeItem.Content = "On Ceiling";
            if (_wizardView.comboToWallAtmos.SelectedItem == toWallModeItem)
            {
                _wizardView.comboToWallAtmos.SelectedItem = null;
                _wizardView.comboToWallAtmos.SelectedItem = toWallModeItem;
            }
        }

        /// <summary>
        /// Builds an address-to-bytes map for one channel. Each base object supplies its address
        /// from ChannelAddress at index channelNumber - 1 (channel 1 reads index 0), so
        /// channelNumber must be at least 1. Its hex Data is converted to bytes. TryAdd keeps the
        /// first object when two share an address. The method returns null when the speaker has no
        /// object list for the channel.
        /// </summary>
        private ConcurrentDictionary<UInt16, List<byte>> WriteSpeakerModelDSP(LibraryEntriesRALLAREX.Speaker sm, int channelNumber)
        {
            List<BaseObject> baseObjectList = sm.GetBaseObjectList(channelNumber);
            if (baseObjectList != null)
            {
                ConcurrentDictionary<UInt16, List<byte>> dspRegisterMap = new ConcurrentDictionary<UInt16, List<byte>>();
                foreach (var bo in baseObjectList)
                {
                    UInt16 targetAddress = (UInt16)bo.ChannelAddress[channelNumber - 1];
                    List<byte> dspData = DataManager.ConvertHextoBytes(bo.Data);
                    dspRegisterMap.TryAdd(targetAddress, dspData);
                }
                return dspRegisterMap;
            }
            return null;
        }

        /// <summary>
        /// The payload is the register address as two big-endian bytes, followed by the data. On a
        /// little-endian host, address 0x1234 becomes bytes 0x12, 0x34. Addresses above 0x7FFF wrap
        /// in the Int16 cast but keep the same bit pattern, so the bytes sent still match.
        /// </summary>
        public RennedorWorkPacket CreateWorkPacket(DeviceCommand deviceCommand, UInt16 address, List<byte> data)
        {
            RennedorWorkPacket wp = new RennedorWorkPacket(deviceCommand);
            Int16 swappedAddress = IPAddress.HostToNetworkOrder((Int16)address);
            wp.Data.AddRange(BitConverter.GetBytes(swappedAddress));
            wp.Data.AddRange(data);
            return wp;
        }
        /// <summary>
        /// Raw-payload form: the bytes are appended as given, with no address prefix.
        /// </summary>
        public RennedorWorkPacket CreateWorkPacket(DeviceCommand deviceCommand, IEnumerable<Byte> Data)
        {
            RennedorWorkPacket wp = new RennedorWorkPacket(deviceCommand);
            wp.Data.AddRange(Data);
            return wp;
        }
        /// <summary>
        /// Static form of the raw-payload builder, so it can be called without a view model
        /// instance.
        /// </summary>
        public static RennedorWorkPacket CreateWorkPacket(DeviceCommand deviceCommand, List<byte> data)
        {
            RennedorWorkPacket wp = new RennedorWorkPacket(deviceCommand);
            wp.Data.AddRange(data);
            return wp;
        }
        /// <summary>
        /// Sends the packet and waits for a Success, InvalidAddress or CommandTimedOut response.
        /// Only the response header is returned; the read data and the boolean status are dropped.
        /// _protocolManager must already be set by ConnectAmp.
        /// </summary>
        public RennedorPacketHeader ExecuteWrite(RennedorWorkPacket p)
        {
            List<DeviceResponse> ExpectedResponses = new List<DeviceResponse>() { DeviceResponse.Success, DeviceResponse.InvalidAddress, DeviceResponse.CommandTimedOut };
            RennedorPacketHeader readHeader = null;
            List<Byte> readData = null;
            _protocolManager.WriteDeviceAndReadResponse(p, ExpectedResponses, ref readHeader, ref readData);
            return readHeader;
        }
        /// <summary>
        /// Opens the FTDI device at the given position in the enumerated device list, using the
        /// supplied timing values. Null comes back when that many devices are not present (index 0
        /// with an empty list) or when ConnectToAmplifier fails, so the caller never receives a
        /// manager whose connect call reported failure.
        /// </summary>
        public static RennedorProtocolManager ConnectAmp(int chunkSize, int chunkWaitTime, int flashWaitTime, int index)
        {
            IUSBDevice ampDevice = new FTDI232(chunkSize, chunkWaitTime, flashWaitTime);
            List<string> deviceList = ampDevice.DeviceList;
            if (deviceList.Count > index)
            {
                RennedorProtocolManager pm = new RennedorProtocolManager();
                pm.Device = ampDevice;
                if (pm.Device.ConnectToAmplifier(ampDevice.DeviceList[index]))
                {
                    return pm;
                }
                return null;
            }
            return null;
        }
        /// <summary>
        /// Connects the shared static _protocolManager. The protoManager argument is not read or
        /// assigned here, so callers should read _protocolManager afterwards.
        /// </summary>
        public static void ConnectAmp(ref RennedorProtocolManager protoManager)
        {
            // Each timing value is loaded at most once: a nonzero field skips the settings file.
            // When parsing fails, TryParse leaves 0 and the default (64, 600 or 200) is used
            // instead. A setting that parses to 0 stays 0, so the file is read again on the next
            // call.
            if (chunkSize == 0 && !Int32.TryParse(ViewModel.GetSetting("UsbComChunkSize"), out chunkSize))
                chunkSize = 64;
            if (flashWaitTime == 0 && !Int32.TryParse(ViewModel.GetSetting("UsbComFlashWaitTime"), out flashWaitTime))
                flashWaitTime = 600;
            if (chunkWaitTime == 0 && !Int32.TryParse(ViewModel.GetSetting("UsbComChunkWaitTime"), out chunkWaitTime))
                chunkWaitTime = 200;
            // A new connection is attempted only when there is no manager or its port is closed.
            // If the attempt fails, the calling thread blocks for three seconds before returning,
            // so a caller looping on this method is throttled.
            if (_protocolManager == null || !_protocolManager.Device.IsPortOpened)
            {
                _protocolManager = ConnectAmp(chunkSize, chunkWaitTime, flashWaitTime, 0);
                if (_protocolManager == null || !_protocolManager.Device.IsPortOpened)
                    Thread.Sleep(3000);
            }
        }
        /// <summary>
        /// Shorthand overload that writes for channel 1 without muting.
        /// </summary>
        public void WriteDspRegisters(ConcurrentDictionary<UInt16, List<byte>> dspRegisterMap)
        {
            WriteDspRegisters(dspRegisterMap, false, 1);
        }
        /// <summary>
        /// Starts a background thread for the write and returns immediately, without waiting for
        /// it. A channel number below 1 means no speaker is assigned, so nothing is written. In the
        /// mute path, the mute addresses and byte data for the channel are worked out on the
        /// calling thread, before the thread starts.
        /// </summary>
        public void WriteDspRegisters(ConcurrentDictionary<UInt16, List<byte>> dspRegisterMap, bool muteWhileWriting, int channelNumber)
        {
            ThreadStart dspDelegate = null;
            if (channelNumber < 1) { return; }   // No need to write when there is no speaker there

            if (muteWhileWriting)
            {
                UInt16 muteOnMemoryAddress = (UInt16)_ucMuteOn.MuteObject.ChannelAddress[channelNumber - 1];
                UInt16 muteOffMemoryAddress = (UInt16)_ucMuteOff.MuteObject.ChannelAddress[channelNumber - 1];
                List<byte> muteOnData = DataManager.ConvertHextoBytes(_ucMuteOn.MuteObject.Data);
                List<byte> muteOffData = DataManager.ConvertHextoBytes(_ucMuteOff.MuteObject.Data);

                Thread newThread = new Thread(() => WriteDspRegistersThread(dspRegisterMap, muteOnMemoryAddress, muteOnData, muteOffMemoryAddress, muteOffData));
                newThread.Start();
            }
            else
            {
                // dspDelegate is a local that starts as null, so a new delegate wrapping the map
                // is created on every call.
                if (dspDelegate == null)
                {
                    dspDelegate = (() => WriteDspRegistersThread(dspRegisterMap));
                }
                Thread newThread = new Thread(dspDelegate);
                newThread.Start();
            }
        }
        /// <summary>
        /// Writes in a fixed order: mute on, every register, then mute off, so the channel stays
        /// silent while its coefficients change. Nothing is sent while disconnected or during
        /// startup. The unmuted overload below does not make that check, and the order of entries
        /// taken from a ConcurrentDictionary is not defined.
        /// </summary>
        public void WriteDspRegistersThread(ConcurrentDictionary<UInt16, List<byte>> dspRegisterMap, UInt16 ucMuteOnAddress, List<byte> muteOnData, UInt16 ucMuteOffAddress, List<byte> muteOffData)
        {
            if (!_ampConnected || _inStartup) return;
            //Mute before write
            WriteDspRegisterThread(ucMuteOnAddress, muteOnData);

            //Data in DSP
            foreach (var reg in dspRegisterMap)
            {
                WriteDspRegisterThread(reg.Key, reg.Value);
            }

            //Unmute after write
            WriteDspRegisterThread(ucMuteOffAddress, muteOffData);
        }
        /// <summary>
        /// Sends each map entry as its own write, with no mute around it and no check of the
        /// connection or startup flags.
        /// </summary>
        public void WriteDspRegistersThread(ConcurrentDictionary<UInt16, List<byte>> dspRegisterMap)
        {
            //Write out DSP Data
            foreach (var reg in dspRegisterMap)
            {
                WriteDspRegisterThread(reg.Key, reg.Value);
            }
        }
        /// <summary>
        /// Sends one register as a WriteLargeBlock packet, using the same big-endian address prefix
        /// as CreateWorkPacket. It does nothing when no manager exists. Failures are neither thrown
        /// nor retried; a null response header is only written to the debug output along with the
        /// returned status.
        /// </summary>
        public void WriteDspRegisterThread(UInt16 Address, List<byte> Data)
        {
            if (_protocolManager == null)
                return;
            RennedorWorkPacket wp = new RennedorWorkPacket(DeviceCommand.WriteLargeBlock);
            Int16 swappedAddress = IPAddress.HostToNetworkOrder((Int16)Address);
            wp.Data.AddRange(BitConverter.GetBytes(swappedAddress));
            wp.Data.AddRange(Data);
            List<DeviceResponse> ExpectedResponses = new List<DeviceResponse>() { DeviceResponse.Success, DeviceResponse.InvalidAddress, DeviceResponse.CommandTimedOut };
            RennedorPacketHeader readHeader = null;
            List<byte> readData = null;
            bool success = _protocolManager.WriteDeviceAndReadResponse(wp, ExpectedResponses, ref readHeader, ref readData);
            if (readHeader == null)
            {
                Debug.WriteLine(String.Format("WriteDspRegisterThread: Header is null, Status Response: {0}", success));
            }
        }

        /// <summary>
        /// Reads "name=value" lines from RallarexSettings.rallarex under the library root. The name match is
        /// trimmed and case-insensitive, and the first match wins. Returns an empty string when no
        /// line matches. A missing file throws from File.OpenText.
        /// </summary>
        private static string GetSetting(string name)
        {
            // The file path is built from the library root, so the settings must be placed next to
            // the library content.
            string strPath = RALBEVAN.RENNEDOR.Library_Objects.Library.RootPath() + "\\RallarexSettings.rallarex";
            using (StreamReader sr = File.OpenText(strPath))
            {
                var s = "";
                while ((s = sr.ReadLine()) != null)
                {
                    if (!String.IsNullOrEmpty(s))
                    {
                        // The line is trimmed and split on '=' with empty parts dropped:
                        // "UsbComChunkSize = 64" gives "UsbComChunkSize " and " 64". The value
                        // keeps its leading space, which Int32.TryParse accepts. With "a=b=c", the
                        // returned value is just "b".
                        var tokens = s.Trim().Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                        if (tokens[0].ToUpper().Trim() == name.ToUpper().Trim())
                            return tokens[1];
                    }
                }
            }
            return "";
        }
        #endregion
    }
}
