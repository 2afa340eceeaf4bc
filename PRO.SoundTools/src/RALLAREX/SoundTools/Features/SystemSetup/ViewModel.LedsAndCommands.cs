/*
 * Handles the system-setup window's status display and commands: it resolves speaker models by
 * key, picks amplifier LED and amp images, exposes enable flags for the update and trim buttons,
 * and runs the about, help, connect, close, backup, restore and factory-reset commands. The fields
 * _ampConnected, _isDspDirty, _isFlashDirty and _isTrimDirty drive the computed properties here.
 * After any of them changes, SignalChangeSystemChannelLayout must run so bindings re-read those
 * properties and CheckLeds redraws the LEDs. Backup writes the layout's configuration XML to an
 * .alcdat file. Restore reads one back, falls back to defaults if it won't apply, and marks DSP
 * and flash dirty.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using RALLAREX.SoundTools.Design.UserControls;
using RALLAREX.SoundTools.Model;
using Microsoft.Win32;
using RALBEVAN.Events;
using RALBEVAN.Framework;
using RALBEVAN.Framework.Commands;
using RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX;
using Application = System.Windows.Application;
using RelayCommand = RALBEVAN.Framework.Commands.RelayCommand;

namespace RALLAREX.SoundTools.Features.SystemSetup
{
    public partial class ViewModel
    {
        #region Data Members
        private static int _running = 0;
        #endregion

        /// <summary>
        /// Compares keys after trimming and upper-casing both sides, in four full passes: the exact
        /// name, then the name plus "LR", plus "C", plus " v1.0". Speaker.GetOldSpeakerModel is the
        /// last resort. An earlier pass always wins, so for "XR10" with keys "XR10C" and "xr10lr "
        /// present, the LR entry is returned. speakerModel must be non-null, since Trim is called
        /// on it.
        /// </summary>
        public Speaker GetSpeakerModel(string speakerModel)
        {
            foreach (Speaker speaker in speakers)
            {
                if (speaker.Key.Trim().ToUpper() == speakerModel.Trim().ToUpper())
                    return speaker;
            }

            // Only the speaker key is trimmed, so the suffix must match exactly apart from case; "
            // v1.0" keeps its leading space.
            foreach (Speaker speaker in speakers)
            {
                if (speaker.Key.Trim().ToUpper() == (speakerModel.Trim() + "LR").ToUpper())
                    return speaker;
            }

            foreach (Speaker speaker in speakers)
            {
                if (speaker.Key.Trim().ToUpper() == (speakerModel.Trim() + "C").ToUpper())
                    return speaker;
            }
            foreach (Speaker speaker in speakers)
            {
                if (speaker.Key.Trim().ToUpper() == (speakerModel.Trim() + " v1.0").ToUpper())
                    return speaker;
            }


            // Reached only when no key matched in any of the four passes.
            return GetOldSpeakerModel(speakerModel);
        }

        #region LED Dealing

        /// <summary>
        /// When the amp is disconnected, all three LEDs are cleared and nothing else runs. When it
        /// is connected, the DSP state takes priority over flash. For example, with both dirty,
        /// only the DSP LED shows and standby stays blank.
        /// </summary>
        private void CheckLeds()
        {
            if (!_ampConnected)
            {
                SetLayerImage(this.AmpLedDsp, "");
                SetLayerImage(this.AmpLedStandby, "");
                SetLayerImage(this.AmpLedOn, "");

                return;
            }

            if (_isDspDirty)
            {
                SetLayerImage(this.AmpLedDsp, "AmpLedDsp.png");
                SetLayerImage(this.AmpLedStandby, "");
                SetLayerImage(this.AmpLedOn, "");
            }
            else if (_isFlashDirty)
            {
                SetLayerImage(this.AmpLedStandby, "AmpLedStandby.png");
                SetLayerImage(this.AmpLedDsp, "");
                SetLayerImage(this.AmpLedOn, "");
            }

            // The On LED shows only when nothing is pending; otherwise it is blanked whichever of
            // the two branches above ran.
            if (!_isDspDirty && !_isFlashDirty)
            {
                SetLayerImage(this.AmpLedOn, "AmpLedOn.png");
                SetLayerImage(this.AmpLedStandby, "");
                SetLayerImage(this.AmpLedDsp, "");
            }
            else
            {
                SetLayerImage(this.AmpLedOn, "");
            }
        }

        /// <summary>
        /// A non-empty name loads the image from the Theory resource folder of the PRO.SoundTools
        /// assembly. An empty or null name leaves image null, so the control ends up with no
        /// source. A null control is ignored.
        /// </summary>
        private void SetLayerImage(Image imageControl, string imageName)
        {
            BitmapImage image = null;

            if (!String.IsNullOrEmpty(imageName))
            {
                image =
                    new BitmapImage(
                        new Uri("pack://application:,,,/PRO.SoundTools;component/Resources/Theory/" + imageName));
            }
            else if (imageControl != null)
            {
                imageControl.Source = null;
            }

            if (imageControl != null)
                imageControl.Source = image;
        }

        #endregion

        #region Public Properties

        // Tells if there has been a change to the flash since the last flash sync
        public bool IsFlashDirty
        {
            get { return _isFlashDirty; }
            // Notifies even when the value is unchanged, so every assignment refreshes the bound
            // buttons and LEDs.
            set
            {
                _isFlashDirty = value;
                SignalChangeSystemChannelLayout();
            }
        }

        // Tells if there has been a change to the dsp that has not been updated
        public bool IsDspDirty => _isDspDirty;

        // Tells if there is a change to trim that has not been updated
        public bool IsTrimDirty => _isTrimDirty;

        public bool IsDspNeesUpdating => _isDspNeedsUpdating;



        // The update button is to be activated
        public bool ActivateDspUpdateUpdateButton =>
            (_isDspDirty | _isTrimDirty) & IsComplete & _ampConnected;

        // The update button is to be activated
        public bool ActivateFlashUpdateUpdateButton =>
            (!_isDspDirty) & (!_isTrimDirty) & IsComplete & _isFlashDirty & _ampConnected;

        // The trim button is to be activated
        public bool ActivateTrimButton => (!_isDspDirty) & IsComplete & _ampConnected & HasSub1;


        // Determin wich Amplifier image to show in the lower left hand corner
        public BitmapImage AmpImage
        {
            // Builds a new BitmapImage on each read, from the Resources folder itself rather than
            // Theory. The "off" image shows while the DSP has unsent changes or no amp is
            // connected.
            get
            {
                if (_isDspDirty || !_ampConnected)
                {
                    return new BitmapImage(new Uri("pack://application:,,,/PRO.SoundTools;component/Resources/TheoryAmpOff.PNG"));
                }
                else
                {
                    return new BitmapImage(new Uri("pack://application:,,,/PRO.SoundTools;component/Resources/TheoryAmpOn.PNG"));
                }

            }
        }

        // Menu text of the connect button
        public string ConnectMenuText => _ampConnected ? "Disconnect" : "Connect";

        #endregion

        #region Commands

        /// <summary>
        /// Marks the DSP as having unsent changes and refreshes every dependent binding and the
        /// LEDs.
        /// </summary>
        public void SignalChange()
        {
            _isDspDirty = true;
            SignalChangeSystemChannelLayout();
        }

        /// <summary>
        /// Computed properties such as ActivateTrimButton have no setter of their own, so bound
        /// controls only re-read them when their names are raised here. Each string must match a
        /// property name exactly. CheckLeds runs last so the LED images follow the same flag state.
        /// </summary>
        public void SignalChangeSystemChannelLayout()
        {
            Signal("HasSides");
            Signal("HasSub1");
            Signal("HasSub2");
            Signal("HasAtmos");
            Signal("HasRears");
            Signal("HasLeft");
            Signal("HasRight");
            Signal("HasCenter");
            Signal("IsComplete");
            Signal("IsDspDirty");
            Signal("IsFlashDirty");
            Signal("ActivateDspUpdateUpdateButton");
            Signal("ActivateFlashUpdateUpdateButton");
            Signal("ActivateTrimButton");
            Signal("AmpImage");
            Signal("CanBeMusic");
            Signal("ConnectMenuText");
            Signal("IsAmpConnected");
            Signal("IsTrimDirty");
            CheckLeds();
        }

        /// <summary>
        /// Calls the <see cref="ShowAbout"/> method
        /// </summary> 
        public ICommand ShowAboutCommand => mShowAboutCommand ??
                                            (mShowAboutCommand =
                                                new RelayCommand(cmd => { ShowAbout(); }));

        /// <summary>
        /// Show the about widow for the application
        /// </summary>
        public void ShowAbout()
        {
            // The dialog is modal and centred on the wizard view; ShowDialog blocks until the user
            // closes it.
            About view = new About {ShowInTaskbar = false};
            // Sets the native owner handle from mainWindowHandle before the WPF owner is assigned
            // on the next line.
            WindowInteropHelper helper =new WindowInteropHelper(view) {Owner = mainWindowHandle};
            view.Owner = _wizardView;
            view.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            view.ShowDialog();

        }

        /// <summary> 
        /// Calls the <see cref="ShowHelp"/> method
        /// </summary> 
        public ICommand ShowHelpCommand => mShowHelpCommand ??
                                           (mShowHelpCommand =
                                               new RelayCommand(cmd => { OnShowHelp(); }));


        /// <summary>
        /// Show the application and open to the help menu
        /// </summary>
        public void OnShowHelp()
        {
            // file path for the help pdf to display
            string filePath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\RallarexHelpFile.pdf";

            //If the file exists the process starts
            if (System.IO.File.Exists(filePath))
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(filePath) { UseShellExecute = true });
        }

        /// <summary>
        /// Calls the <see cref="ConnectDisconnectAmp"/> method
        /// </summary> 
        public ICommand ConnectDisconnectCommand => _ConnectDisconnectCommand ??
                                                    (_ConnectDisconnectCommand =
                                                        new RelayCommand(cmd => { ConnectDisconnectAmp(); }));

        /// <summary>
        /// Calls the <see cref="CloseApp"/> method
        /// </summary> 
        public ICommand CloseCommand => _CloseCommand ??
                                        (_CloseCommand =
                                            new RelayCommand(cmd => { CloseApp(); }));

        private void CloseApp()
        {
            // Closing the wizard view is the whole effect of the close command.
            _wizardView.Close();
        }


  
        /// <summary> 
        /// Calls the <see cref="OnBackupCommand"/> method
        /// </summary> 
        public ICommand BackupCommand => mBackupCommand ??
                                         (mBackupCommand =
                                             new RelayCommand(cmd => { OnBackupCommand(); }));


        /// <summary>
        /// Show the backup command
        /// </summary>
        public void OnBackupCommand()
        {
            // The BackupToFile prompt appears only when the flash update button is enabled or the
            // DSP is dirty, and cancelling it aborts the backup. A trim-only change goes straight
            // to the save dialog: with _isTrimDirty true and _isDspDirty false,
            // ActivateFlashUpdateUpdateButton is false because it requires trim to be clean.
            if (ActivateFlashUpdateUpdateButton || this._isDspDirty)
            {
                BackupToFile backupDialog = new BackupToFile();
                bool? result = backupDialog.ShowDialog();

                if(result == true)
                    BackupDspTask();
            }
            else
            {
                BackupDspTask();
            }
        }


        /// <summary>
        /// Backup Dsp values to a file
        /// </summary>
        private void BackupDspTask()
        {
            // The user is asked before an existing file is replaced; the filter offers only
            // .alcdat files.
            SaveFileDialog dialog = new SaveFileDialog {OverwritePrompt = true, Filter = "Data Files(*.alcdat)|*.alcdat"};
            bool? result = dialog.ShowDialog();
            // ShowDialog returns null or false on cancel, and only true proceeds.
            if(result == true)
                this.Backup(dialog.FileName);
        }

        private void Backup(string fileName)
        {
            // Refreshes _currentConfigurationXML by reference from the current channel layout, so
            // the file reflects on-screen settings rather than the last loaded configuration.
            rallarexConfiguration.updateConfiguration(RallarexSystemChannelLayout, ref _currentConfigurationXML);
            // Replaces any existing file; write errors are not caught here and propagate to the
            // command.
            System.IO.File.WriteAllText(fileName, _currentConfigurationXML);
            NotifyStatusMessage("RALLAREX backed up successfully.");
        }

        public string AmpConnectToolTip { get { if (_ampConnected) { return "Click to disconnect from RALLAREX"; } else { return "Click to connect to RALLAREX"; } } }


        /// <summary> 
        /// Calls the <see cref="OnRestoreCommand"/> method
        /// </summary> 
        public ICommand RestoreCommand => mRestoreCommand ??
                                          (mRestoreCommand =
                                              new RelayCommand(cmd => { OnRestoreCommand(); }));


        /// <summary>
        /// Restore settings from a file
        /// </summary>
        public void OnRestoreCommand()
        {
            // Two confirmations are required in order: a file must be chosen, then RestoreFromFile
            // must return true.
            OpenFileDialog dialog = new OpenFileDialog {CheckFileExists = true, CheckPathExists = true, Filter = "Data Files(*.alcdat)|*.alcdat"};
            bool? result = dialog.ShowDialog();
            if (result != true) return;
            RestoreFromFile restoreDialog = new RestoreFromFile();
            result = restoreDialog.ShowDialog();
            if (result == true)
                this.RestoreDspTask(dialog.FileName);
        }


        /// <summary>
        /// Restore values from a file
        /// </summary>
        private void RestoreDspTask(string fileName)
        {
            // Read errors are not caught here.
            string configuration = System.IO.File.ReadAllText(fileName);
            // A fresh configuration object replaces the previous one before the file is applied to
            // the layout.
            this.rallarexConfiguration = new RallarexConfiguration();
            // If the file's contents cannot be applied, the default configuration is loaded into
            // the layout instead. The result of that second attempt is not checked.
            if (!rallarexConfiguration.ConfigureSystemLayoutFromConfiguration(ref this.RallarexSystemChannelLayout, this._ampModel, configuration))
            {
                configuration = rallarexConfiguration.GetDefaultConfiguration();
                rallarexConfiguration.ConfigureSystemLayoutFromConfiguration(ref this.RallarexSystemChannelLayout, this._ampModel, configuration);
            }

            // The wizard controls are redrawn from the restored layout before the dirty flags and
            // notifications below.
            UpdateWizardControls();

            // A restore changes settings that are not yet on the amp, so both the DSP and flash
            // are marked as needing an update.
            _isDspDirty = true;
            _isFlashDirty = true;
            SignalChangeSystemChannelLayout();

            Signal("ActivateTrimButton");

            Signal("ActivateDspUpdateUpdateButton");
        }

        /// <summary> 
        /// Calls the <see cref="ResetToFactory"/> method
        /// </summary> 
        public ICommand ResetToFactoryCommand => _resetToFactoryCommand ??
                                                 (_resetToFactoryCommand =
                                                     new RelayCommand(cmd => { ResetToFactory(); }));

        /// <summary> 
        /// Reset amp to factory defaults
        /// </summary> 
        private void ResetToFactory()
        {
            bool? resetToFactory = new bool?(true);
            resetToFactory = new RestToFactory("Are you sure you want to reset RALLAREX to factory defaults?").ShowDialog();
            // A closed dialog yields null and does nothing; proceeding needs a true result.
            if (resetToFactory != null)
            {
                bool? nullable = resetToFactory;
                // The null check above keeps the cast from throwing; only an explicit true
                // continues.
                if ((bool) nullable & nullable.HasValue)
                {
                    string description = this._DataManager.USBDevicePort.DeviceInfo.Description;
                    try
                    {
                        // Any exception from the flash write or from the AmpOutOfSync dialog lands
                        // in the catch, which shows an error window over the wizard view.
                        WriteParameterRamToFlash(true);
                        AmpOutOfSync restartAmpOutOfSync =
                            new AmpOutOfSync(_wizardView)
                            {
                                WindowStartupLocation = WindowStartupLocation.CenterOwner
                            };
                        resetToFactory = restartAmpOutOfSync.ShowDialog();
                    }
                    catch (Exception)
                    {
                        new ErrorMessageWindow(
                                "An error occured while writing to RALLAREX memory.  If this presists, please call customer support.",
                                _wizardView)
                            .ShowDialog();
                    }
                }
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Connects to or disconnects from RALLAREX
        /// </summary>
        public void ConnectDisconnectAmp()
        {
            // A missing protocol manager or a closed port both count as disconnected and start a
            // connection attempt; otherwise the open connection is closed.
            if (_protocolManager == null || !_protocolManager.Device.IsPortOpened)
                CheckForAmp();
            else
                CloseAmpliferConnection();

            // WindowTitle, IsDisconnectTextVisible and AmpConnectToolTip are not raised by
            // SignalChangeSystemChannelLayout, so they are signalled separately after a connect or
            // disconnect.
            SignalChangeSystemChannelLayout();
            Signal("ConnectMenuText");
            Signal("WindowTitle");
            Signal("IsDisconnectTextVisible");
            Signal("AmpConnectToolTip");
            Signal("IsAmpConnected");
        }
        #endregion
    }
}
