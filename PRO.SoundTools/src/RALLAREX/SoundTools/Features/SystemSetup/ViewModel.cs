/*
 * Backs a system-layout wizard for a USB-connected amplifier. CheckForAmp finds the unit, connects
 * through the shared static protocol manager and reads its stored configuration. It then either
 * loads that configuration into the layout and the wizard controls, or treats the unit as new and
 * marks the DSP as needing an update. Broker events drive the rest: gain events push the sub trim
 * to DSP registers for every sub slot, and operation failures record the last error message. The
 * _inStartup flag blocks those DSP writes until CheckForAmp has finished, and the dirty flags
 * track what still has to be written.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RALLAREX.SoundTools.Events;
using RALLAREX.SoundTools.Model;
using RALLAREX.SoundTools.Design.UserControls;
using System.Diagnostics;
using System.Windows.Controls;
using RALBEVAN.Events;
using RALBEVAN.RENNEDOR.Library_Objects;
using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;
using RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX;
using RALBEVAN.Devices;
using System.Collections.Concurrent;
using System.Threading;
using System.Windows.Interop;
using System.Windows;
using RALBEVAN.Dsp;

namespace RALLAREX.SoundTools.Features.SystemSetup
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Reactive.Linq;
    using System.Windows.Controls;
    using RALBEVAN.Dsp;
    using RALBEVAN.Events;
    using RALBEVAN.Framework;
    using RALBEVAN.Framework.Commands;
    
    public partial class ViewModel : WorkspaceViewModel, IEventTarget, INotifyPropertyChanged
    {
        /// <summary>
        /// Only OnOperationFailed sets these two fields, and nothing in this class clears them
        /// again.
        /// </summary>
        private string lastErrorMessage = "";
        private bool hasLastError = false;
        /// <summary>
        /// Set to true while CheckForAmp connects and reads the configuration, so failures raised
        /// during that window are not recorded as the last error. It is set back to false once a
        /// configuration has been read.
        /// </summary>
        private bool suppressErrorDialog = false;

        /// <summary>
        /// Subscriptions are forwarded to the private mStatusMessage event, which
        /// NotifyStatusMessage raises.
        /// </summary>
        public event StatusMessageEventHandler StatusMessage
        {
            add { mStatusMessage += value; }
            remove { mStatusMessage -= value; }
        }

        private event StatusMessageEventHandler mStatusMessage;

        private void NotifyStatusMessage(string message)
        {
            // The delegate is copied to a local first, so a handler removed on another thread
            // between the null check and the call cannot cause a null invocation.
            var evt = mStatusMessage;
            if (evt != null)
            {
                evt(this, new StatusMessageEventArg(message));
            }
        }
        
        /// <summary>
        /// Invoked when this view model has been deactivated and Dispose is invoked.
        /// </summary>
        public event Action Disposed = () => { };

        /// <summary>
        /// Holds only the GainEvent subscription. CleanupSubscriptions disposes it.
        /// </summary>
        private readonly IDisposable _GainEventSubscription;

        private View _wizardView;

        /// <summary>
        /// Starts as true so WriteSubGainToDSP does nothing until the first CheckForAmp run has
        /// ended. CheckForAmp sets it false at its end whether or not a unit connected, but only on
        /// paths that do not return early.
        /// </summary>
        private bool _inStartup = true;

        /// <summary>
        /// Must be assigned before CheckForAmp loads a configured unit, because
        /// UpdateWizardControls dereferences _wizardView without a null check.
        /// </summary>
        public View WizardView
        {
            get { return _wizardView; }
            set { _wizardView = value; }
        }

        /// <summary>
        /// Cached gains for sub outputs 1 and 2, both starting at 0 dB.
        /// </summary>
        private RallarexChannelGain _subGain1;
        private RallarexChannelGain _subGain2;

        private uint SecondPageEnabledAddress = 0xF899;

        private string[] SecondPageEnabled = { "0x00, 0x01, 0x00, 0x00," };

        private string[] SecondPageDisabled = { "0x00, 0x00, 0x00, 0x00," };

        /// <summary>
        /// Initializes a new instance of the ViewModel class.
        /// </summary>
        public ViewModel()
        {
            // The layout is created before the gain subscription, so OnGainChanged never sees a
            // null layout.
            RallarexSystemChannelLayout = new SystemChannelLayout();
            // There is no ObserveOnDispatcher here, so OnGainChanged runs on whatever thread the
            // broker publishes GainEvent on. The failure subscription below is the one marshalled
            // to the UI thread.
            _GainEventSubscription = EventBroker.AsObservable<GainEvent>()
                .Do(message => OnGainChanged(message))
                .Subscribe();
            _subGain1 = new RallarexChannelGain(1, 0);
            _subGain2 = new RallarexChannelGain(2, 0);

            // IntObjects also runs again before every DSP write in WriteSubGainToDSP.
            IntObjects();

            // Failures are handled on the dispatcher thread. This subscription's handle is not
            // stored.
            EventBroker.AsObservable<OperationFailedEvent>()
                .ObserveOnDispatcher()
                .Do(brokerEvent => OnOperationFailed(brokerEvent))
                .Subscribe();
        }
        private void OnOperationFailed(OperationFailedEvent brokerEvent)
        {
            // Failures are ignored while suppression is on or when no amplifier is connected.
            if (suppressErrorDialog || !_ampConnected) return;
            // Any failure whose message contains "QueryDeviceConfig" is dropped without being
            // recorded.
            if (brokerEvent.FailureMessage.Contains("QueryDeviceConfig"))
                return;
            hasLastError = true;
            lastErrorMessage = brokerEvent.FailureMessage;
        }

        // Process an event that is sent to this ViewModel
        private void OnGainChanged(GainEvent message)
        {
            // The same dB value goes to all four sub slots. WriteSubGainToDSP returns at once for
            // a slot whose channel number is below 1, so those slots produce no register writes.
            WriteSubGainToDSP(message.DB, RallarexSystemChannelLayout.LeftSubChannelNumber);
            WriteSubGainToDSP(message.DB, RallarexSystemChannelLayout.RightSubChannelNumber);
            WriteSubGainToDSP(message.DB, RallarexSystemChannelLayout.RearSubChannelNumber);
            WriteSubGainToDSP(message.DB, RallarexSystemChannelLayout.CenterSubChannelNumber);
            // Marks the trim as changed and notifies listeners of the layout change, even when
            // every write above returned early.
            _isTrimDirty = true;
            SignalChangeSystemChannelLayout();
        }

        /// <summary>
        /// Maps channel pairs 3/4, 5/6 and 7/8 to their bridge flags. Channels below 3 or above 8
        /// give false. WriteSubGainToDSP calls it only with channel 1 or 2, for which it returns
        /// false.
        /// </summary>
        private bool IsChannelBrided(int channel)
        {
            if (channel < 3) return false;
            if (channel == 3 || channel == 4)
            {
                return RallarexSystemChannelLayout.IsBridged34;

            }
            if (channel == 5 || channel == 6)
            {
                return RallarexSystemChannelLayout.IsBridged56;

            }
            if (channel == 7 || channel == 8)
            {
                return RallarexSystemChannelLayout.IsBridged78;

            }
            return false;
        }

        /// <summary>
        /// Writes the sub gains into a parameter RAM image instead of the live DSP. Each gain is
        /// SubTrim plus that sub's offset; for example, SubTrim -3 with Sub1TrimOffset 1.5 gives
        /// -1.5 dB for gain 1. Every layout slot numbered 1 receives gain 1 and every slot numbered
        /// 2 receives gain 2. Slots with any other number leave parameterRam untouched.
        /// </summary>
        private void WriteSubGainToFlash(ref BaseParameterRAM parameterRam)
        {
            RallarexChannelGain tempSubGain1 = new RallarexChannelGain(1,RallarexSystemChannelLayout.SubTrim+RallarexSystemChannelLayout.Sub1TrimOffset);
            RallarexChannelGain tempSubGain2 = new RallarexChannelGain(2, RallarexSystemChannelLayout.SubTrim + RallarexSystemChannelLayout.Sub2TrimOffset);
            if (RallarexSystemChannelLayout.LeftSubChannelNumber == 1)
                tempSubGain1.ReplaceParameterRamValues(RallarexSystemChannelLayout.LeftSubChannelNumber, ref parameterRam);
            if (RallarexSystemChannelLayout.RightSubChannelNumber == 1)
                tempSubGain1.ReplaceParameterRamValues(RallarexSystemChannelLayout.RightSubChannelNumber, ref parameterRam);
            if (RallarexSystemChannelLayout.CenterSubChannelNumber == 1)
                tempSubGain1.ReplaceParameterRamValues(RallarexSystemChannelLayout.CenterSubChannelNumber, ref parameterRam);
            if (RallarexSystemChannelLayout.RearSubChannelNumber == 1)
                tempSubGain1.ReplaceParameterRamValues(RallarexSystemChannelLayout.RearSubChannelNumber, ref parameterRam);
            if (RallarexSystemChannelLayout.LeftSubChannelNumber == 2)
                tempSubGain2.ReplaceParameterRamValues(RallarexSystemChannelLayout.LeftSubChannelNumber, ref parameterRam);
            if (RallarexSystemChannelLayout.RightSubChannelNumber == 2)
                tempSubGain2.ReplaceParameterRamValues(RallarexSystemChannelLayout.RightSubChannelNumber, ref parameterRam);
            if (RallarexSystemChannelLayout.CenterSubChannelNumber == 2)
                tempSubGain2.ReplaceParameterRamValues(RallarexSystemChannelLayout.CenterSubChannelNumber, ref parameterRam);
            if (RallarexSystemChannelLayout.RearSubChannelNumber == 2)
                tempSubGain2.ReplaceParameterRamValues(RallarexSystemChannelLayout.RearSubChannelNumber, ref parameterRam);
        }

        /// <summary>
        /// Writes one sub output's trim to the live DSP as a batch of register writes. It is
        /// skipped for channels below 1, when disconnected, and during startup.
        /// </summary>
        private void WriteSubGainToDSP(double DB,int channel)
        {
            if (channel < 1)
                return;
            if(!_ampConnected)
                return;
            if (_inStartup)
                return;

            // The objects are reinitialised and ConnectAmp runs on every write that passes the
            // guards, not just once per session.
            IntObjects();
            ConnectAmp(ref _protocolManager);

            RallarexSystemChannelLayout.SubTrim = DB; //<-We leave this as is now to show output db on screen
            // The cached SubGain1 object is updated in place, which bypasses the SubGain1 setter
            // and its dirty flag.
            _subGain1.DB = DB;
            // tempSubGainLow adds Sub1TrimOffset and tempSubGainHigh adds Sub2TrimOffset. For
            // example, DB -6 with Sub1TrimOffset 2 gives -4 dB for channel 1.
            RallarexChannelGain tempSubGainLow = new RallarexChannelGain(1, DB + RallarexSystemChannelLayout.Sub1TrimOffset);
            RallarexChannelGain tempSubGainHigh = new RallarexChannelGain(1, DB + RallarexSystemChannelLayout.Sub2TrimOffset);
            // Any channel other than 1 or 2 leaves the list empty, so WriteDspRegisters receives
            // an empty dictionary.
            var baseObjectList = new List<BaseObject>();
            if (channel == 1)
            {
                baseObjectList = IsChannelBrided(channel) ? tempSubGainLow.GetBaseObjectListBriged() : tempSubGainLow.GetBaseObjectList();
            }
            if(channel == 2)
            {
                baseObjectList = IsChannelBrided(channel) ? tempSubGainHigh.GetBaseObjectListBriged() : tempSubGainHigh.GetBaseObjectList();
            }
            // Keyed by register address. TryAdd keeps the first data for a given address and
            // silently drops any later object that maps to the same address.
            ConcurrentDictionary<ushort, List<byte>> registerWriteList = new ConcurrentDictionary<ushort, List<byte>>();
            foreach (var baseObject in baseObjectList)
            {
                // ChannelAddress is zero-based, so channel 1 reads index 0 and channel 2 reads
                // index 1.
                ushort address = (ushort)baseObject.ChannelAddress[channel-1];
                List<byte> data = DataManager.ConvertHextoBytes(baseObject.Data);
                registerWriteList.TryAdd(address, data);
            }
            WriteDspRegisters(registerWriteList);
        }

        private GainStereo.View _GainInstance;
        /// <summary>
        /// When this is set, CheckForAmp copies SubGain1.DB into its gainSlider1 after loading a
        /// unit.
        /// </summary>
        public GainStereo.View GainInstance
        {
            get { return _GainInstance; }
            set { _GainInstance = value; }
        }
        /// <summary>
        /// The setter compares references, so assigning the same instance does nothing. A new
        /// instance marks the DSP dirty and signals a layout change.
        /// </summary>
        public RallarexChannelGain SubGain1
        {
            get { return _subGain1; }
            set 
            {
                if (_subGain1 == value) return;
                _subGain1 = value;
                _isDspDirty = true;
                SignalChangeSystemChannelLayout();
            }
        }

        /// <summary>
        /// Unlike SubGain1, this setter neither marks anything dirty nor signals.
        /// </summary>
        public RallarexChannelGain SubGain2
        {
            get { return _subGain2; }
            set { _subGain2 = value; }
        }

        /// <summary>
        /// A public field rather than a property, so it can be passed by ref to
        /// ConfigureSystemLayoutFromConfiguration.
        /// </summary>
        public SystemChannelLayout RallarexSystemChannelLayout;

        /// <summary>
        /// Disposes only the GainEvent subscription. After this call, OnGainChanged no longer runs.
        /// </summary>
        public void CleanupSubscriptions()
        {
            _GainEventSubscription.Dispose();
        }
        private DataManager _DataManager;
        private bool _ampConnected = false;
        private string _ampSerialNumber;
        private string _ampModel;
        private string _currentConfigurationXML;
        private string _usbSerialNumber;
        private ObservableCollection<Speaker> speakers;
        private ObservableCollection<Speaker> oldSpeakers;
        public ObservableCollection<Speaker> LRSpeakers;
        public ObservableCollection<Speaker> CenterSpeakers;
        public ObservableCollection<Speaker> SurroundSpeakers;
        public ObservableCollection<Speaker> SubSpeakers;
        private ObservableCollection<PowerModule> powerModules;
        private RallarexConfiguration rallarexConfiguration;
        /// <summary>
        /// Static, so it is shared by every instance of this view model. ConnectAmp receives it by
        /// ref.
        /// </summary>
        private static RennedorProtocolManager _protocolManager;
        private string _windowTitle = "System Layout - Disconnected";
        private string onBassManagmentRoute1 = "0x10, \t0x00, \t0x00, \t0x00, ";
        private string onBassManagmentRoute2 = "0x00, \t0xA1, \t0x86, \t0x6C ";
        private string onBassManagmentRoute3 = "0x00, \t0x72, \t0x59, \t0xDB, ";
        private string offBassManagmentRoute = "0x00, \t0x00, \t0x00, \t0xA8,";
        private string addressParamPrefix = "MOD_BASS_MANAGEMENT_BASSMANAGER16X8_ALG0_NXNMIXALG3VOL";
        private static int chunkSize;
        private static int chunkWaitTime;
        private static int flashWaitTime;
        private Mute _ucMuteOn;
        private Mute _ucMuteOff;
        private Mute _muteOn;
        private Mute _muteOff;
        public Image AmpLedDsp;
        public Image AmpLedOn;
        public Image AmpLedStandby;
        public IntPtr mainWindowHandle;
        private RelayCommand mShowAboutCommand;

        private RelayCommand mShowHelpCommand;

        private RelayCommand _ConnectDisconnectCommand;

        private RelayCommand _CloseCommand;

        private RelayCommand mBackupCommand;

        private RelayCommand mRestoreCommand;

        /// <summary>
        /// All four flags start as true. CheckForAmp clears the DSP, trim and flash flags after
        /// loading a configured unit, and sets the DSP flag for a new unit.
        /// </summary>
        private bool _isFlashDirty = true;
        private bool _isDspDirty = true;
        private bool _isTrimDirty = true;
        private bool _isDspNeedsUpdating = true;

        public string AmpSerialNumber
        {
            get { return _ampSerialNumber; }
        }

        /// <summary>
        /// Hidden rather than Collapsed, so the text keeps its layout space while the amplifier is
        /// connected.
        /// </summary>
        public Visibility IsDisconnectTextVisible
        {
            get
            {
                if (_ampConnected)
                {
                    return Visibility.Hidden;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        private RelayCommand _resetToFactoryCommand;

        public string WindowTitle { get { return _windowTitle; } }

        /// <summary>
        /// Ignored once a USB serial has been recorded, or when the reported serial is "0000".
        /// Otherwise the serial is stored and CheckForAmp runs. CheckForAmp later overwrites
        /// _usbSerialNumber with the serial from DeviceInfo.
        /// </summary>
        public void UsbDeviceInserted(string serialNumber)
        {
            if (!string.IsNullOrEmpty((_usbSerialNumber))) return;
            if (serialNumber == "0000") return;
            if(_usbSerialNumber == serialNumber) return;
            _usbSerialNumber = serialNumber;
            CheckForAmp();
        }

        /// <summary>
        /// Modal: the call returns only after the dialog closes, with SimpleProgress given the
        /// action to run. The WindowInteropHelper sets the dialog's native owner to
        /// mainWindowHandle, so it stays above the main window.
        /// </summary>
        public void ShowSimpleProgress(string messageToDisplay, Action actionToPerform)
        {
            var progress = new SimpleProgress(actionToPerform);
            var displayOnlyWindow = new LocatingDeviceWindow(messageToDisplay, progress);
            displayOnlyWindow.ShowInTaskbar = false;
            new WindowInteropHelper(displayOnlyWindow) { Owner = mainWindowHandle };
            displayOnlyWindow.ShowDialog();

        }

        /// <summary>
        /// Same as the overload above, but also sets the WPF Owner and centres the dialog over that
        /// window.
        /// </summary>
        public void ShowSimpleProgress(string messageToDisplay, Action actionToPerform, System.Windows.Window owner)
        {
            var progress = new SimpleProgress(actionToPerform);
            var displayOnlyWindow = new LocatingDeviceWindow(messageToDisplay, progress);
            displayOnlyWindow.ShowInTaskbar = false;
            new WindowInteropHelper(displayOnlyWindow) { Owner = mainWindowHandle };

            displayOnlyWindow.Owner = owner;
            displayOnlyWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            displayOnlyWindow.ShowDialog();
        }

        /// <summary>
        /// Detects and connects the amplifier, then loads or initialises its configuration. Any
        /// exception lands in the catch, which marks the unit disconnected.
        /// </summary>
        public void CheckForAmp()
        {
            // The DataManager is created lazily on the first call.
            if (_DataManager == null)
                _DataManager = new DataManager();
           try {
                // CompareExchange sets _running to 1 only if it was 0, so a call made while
                // another is in progress returns at once. Early returns inside the try still reset
                // _running in finally, but they skip the title and signal updates after the try.
                if (Interlocked.CompareExchange(ref _running, 1, 0) == 1 || _ampConnected)
                    return;
                _DataManager.USBDevicePort.ScanForAmplifiers();
                if (_DataManager.USBDevicePort.DeviceList.Count > 0)
                {
                    // The same amplifier as the last one seen returns without reconnecting.
                    if (_ampSerialNumber == _DataManager.USBDevicePort.DeviceList[0]) return;
                    _ampSerialNumber = _DataManager.USBDevicePort.DeviceList[0];
                    _usbSerialNumber = _DataManager.USBDevicePort.DeviceInfo.SerialNumber;
                    // The model is the first eight characters of the amplifier serial. A shorter
                    // serial makes Substring throw, which the catch turns into a disconnected
                    // state.
                    _ampModel = _ampSerialNumber.Substring(0, 8);
                    suppressErrorDialog = true;
                    // Connects inside the modal progress dialog, pausing one second before and
                    // after. The code below runs only once the dialog has closed.
                    ShowSimpleProgress("Connecting to RALLAREX...", () =>
                                                                   {
                                                                       Thread.Sleep(1000);
                                                                       ConnectAmp(ref _protocolManager);
                                                                       Thread.Sleep(1000);
                                                                   });
                    // Connection status is taken from whether the device port opened.
                    _ampConnected = _protocolManager.Device.IsPortOpened;
                    if (!_ampConnected)
                        return;
                    // _inStartup is set to true again, so gain events raised while the
                    // configuration loads cannot write to the DSP.
                    _inStartup = true;
                    // Reads the configuration and retries once after three seconds. If it is still
                    // empty, the method gives up.
                    string configuration = ReadConfigurationThread(_protocolManager);
                    if (String.IsNullOrEmpty(configuration))
                    {
                        Thread.Sleep(3000);
                        configuration = ReadConfigurationThread(_protocolManager);
                        if (String.IsNullOrEmpty(configuration))
                            return;
                    }
                    suppressErrorDialog = false;
                    var newUnit = RallarexConfiguration.IsNewUnit(configuration);
                    var wizard = RallarexConfiguration.IsWizard(configuration);
                    // A false display status from the device is treated as modified, unsaved
                    // settings.
                    var modifiedDisplay = !ReadDisplayStatusThread(_protocolManager);
                    bool? result = true;
                    // The non-short-circuit & evaluates both flags. A unit that is neither new nor
                    // wizard-made is offered a factory reset, and the method returns whatever the
                    // user chooses.
                    if (!newUnit & !wizard)
                    {
                        RestToFactory resetToFactory = new RestToFactory("This RALLAREX was not programmed with the Automator.  It will need to be reset to factory settings to continue.  Do you want to reset RALLAREX to factory defaults?");
                        result = resetToFactory.ShowDialog();

                        if (result == true)
                        {
                            ResetToFactory();
                        }
                        return;
                    }

                    // New unit: a fresh configuration object is created and the DSP is marked
                    // dirty so it must be updated. This branch does not return after the
                    // modified-display error; _ampConnected is re-read from the port further down.
                    if (newUnit)
                    {
                        rallarexConfiguration = new RallarexConfiguration();
                        if (modifiedDisplay)
                        {
                            ErrorMessageWindow error = new ErrorMessageWindow("RALLAREX has been modified with out saving. Please turn power off and then back on before connecting.");
                            error.ShowDialog();
                            _ampSerialNumber = "RALLAREX not connected.  Please plug RALLAREX unit into computer USB port.";
                            _ampConnected = false;
                            this.Signal("IsDisconnectTextVisible");
                        }
                        _isDspDirty = true; 
                        this.Signal("ActivateTrimButton");
                        this.Signal("ActivateDspUpdateUpdateButton");
                        this.Signal("IsDisconnectTextVisible");
                    }
                    else
                    {
                        // A configured unit with modified settings is reported, marked
                        // disconnected and not loaded.
                        if (modifiedDisplay)
                        {
                            ErrorMessageWindow error = new ErrorMessageWindow("RALLAREX has been modified with out saving. Please turn power off and then back on before connecting.");
                            error.ShowDialog();
                            _ampSerialNumber = "RALLAREX not connected.  Please plug RALLAREX unit into computer USB port.";
                            _ampConnected = false;
                            this.Signal("IsDisconnectTextVisible");
                            return;
                        }
                        rallarexConfiguration = new RallarexConfiguration();
                        // Loads the stored configuration into the layout. If that fails, the
                        // default configuration is loaded instead.
                        if (
                            rallarexConfiguration.ConfigureSystemLayoutFromConfiguration(ref RallarexSystemChannelLayout, _ampModel,
                                                                                    configuration) == false)
                        {
                            configuration = rallarexConfiguration.GetDefaultConfiguration();
                            rallarexConfiguration.ConfigureSystemLayoutFromConfiguration(ref RallarexSystemChannelLayout, _ampModel, configuration);
                            newUnit = true;
                        }
                        // The wizard now mirrors the device, so the DSP, trim and flash flags are
                        // all cleared.
                        UpdateWizardControls();
                        _isDspDirty = false;
                        _isTrimDirty = false;
                        _isFlashDirty = false;
                        this.Signal("ActivateTrimButton");
                        this.Signal("ActivateDspUpdateUpdateButton");
                    }
                    // Syncs the gain slider, if one is attached, with the loaded sub trim.
                    if (_GainInstance != null)
                        _GainInstance.gainSlider1.Value = SubGain1.DB;
                    // The final connection state again comes from the port.
                    _ampConnected = _protocolManager.Device.IsPortOpened;
                }
                else
                {
                    // No amplifier was found in the scan, so any existing connection is closed.
                    CloseAmpliferConnection();
                }
                this.Signal("AmpSerialNumber");
                this.Signal("IsDisconnectTextVisible");
            }
            catch (Exception)
            {
                _windowTitle = "System Layout - Disconnected.  Please plug RALLAREX unit into computer USB port.";
                CloseAmpliferConnection();
            }
            finally
            {
                _running = 0;
            }
            // The title reflects the final state. Clearing _inStartup enables DSP writes from gain
            // events from here on.
            if (_ampConnected)
                _windowTitle = "System Layout - Connected - " + _ampSerialNumber;
            else
                _windowTitle = "System Layout - Disconnected.  Please plug RALLAREX unit into computer USB port.";
            _inStartup = false;
            // Refreshes every binding that depends on the connection state.
            this.Signal("ConnectMenuText");
            this.Signal("WindowTitle");
            this.Signal("IsDisconnectTextVisible");
            this.Signal("AmpConnectToolTip");
            this.Signal("IsAmpConnected");
        }

        /// <summary>
        /// Copies the layout into the wizard's controls. suspendSelects stays true for the whole
        /// update and is set back to false at the end. The side combos are set twice, and the
        /// right-side distances are applied last, so those are the values the combos end up
        /// showing.
        /// </summary>
        private void UpdateWizardControls()
        {
            _wizardView.suspendSelects = true;
            _wizardView.SystemTypeActivate(RallarexSystemChannelLayout.ChannelLayout);
            _wizardView.MusicMode.IsChecked = IsMusic;
            UpdateComboBoxByTag(_wizardView.LeftModelSelect, RallarexSystemChannelLayout.LeftModel);
            UpdateComboBoxByTag(_wizardView.RightModelSelect, RallarexSystemChannelLayout.RightModel);
            UpdateComboBoxByTag(_wizardView.CenterModelSelect, RallarexSystemChannelLayout.CenterModel);
            UpdateComboBoxByTag(_wizardView.comboModelSides, RallarexSystemChannelLayout.SideModel);
            UpdateComboBoxByTag(_wizardView.comboModelAtmos, RallarexSystemChannelLayout.TopModel);
            UpdateComboBoxByTag(_wizardView.comboModelRears, RallarexSystemChannelLayout.RearModel);
            UpdateComboBoxByTag(_wizardView.comboModelSub1, RallarexSystemChannelLayout.Sub1Model);
            UpdateComboBoxByTag(_wizardView.comboModelSub2, RallarexSystemChannelLayout.Sub2Model);
            UpdateComboBoxByTag(_wizardView.comboToChairAtmos, RallarexSystemChannelLayout.DistanceToLeftTopSpeaker.DistanceToChair);
            UpdateComboBoxByTag(_wizardView.comboToWallAtmos, RallarexSystemChannelLayout.DistanceToLeftTopSpeaker.DistanceToWall);
            UpdateComboBoxByTag(_wizardView.comboToCornerAtmos, RallarexSystemChannelLayout.DistanceToLeftTopSpeaker.DistanceToCorner);
            UpdateComboBoxByTag(_wizardView.comboToChairCenter, RallarexSystemChannelLayout.DistanceToCenterSpeaker.DistanceToChair);
            UpdateComboBoxByTag(_wizardView.comboToWallCenter, RallarexSystemChannelLayout.DistanceToCenterSpeaker.DistanceToWall);
            UpdateComboBoxByTag(_wizardView.comboToCornerCenter, RallarexSystemChannelLayout.DistanceToCenterSpeaker.DistanceToCorner);
            UpdateComboBoxByTag(_wizardView.comboToChairLeft, RallarexSystemChannelLayout.DistanceToLeftSpeaker.DistanceToChair);
            UpdateComboBoxByTag(_wizardView.comboToWallLeftr, RallarexSystemChannelLayout.DistanceToLeftSpeaker.DistanceToWall);
            UpdateComboBoxByTag(_wizardView.comboToCornerLeft, RallarexSystemChannelLayout.DistanceToLeftSpeaker.DistanceToCorner);
            UpdateComboBoxByTag(_wizardView.comboToChairRears, RallarexSystemChannelLayout.DistanceToLeftRearSpeaker.DistanceToChair);
            UpdateComboBoxByTag(_wizardView.comboToWallRears, RallarexSystemChannelLayout.DistanceToLeftRearSpeaker.DistanceToWall);
            UpdateComboBoxByTag(_wizardView.comboToCornerRears, RallarexSystemChannelLayout.DistanceToLeftRearSpeaker.DistanceToCorner);
            UpdateComboBoxByTag(_wizardView.comboToChairRight, RallarexSystemChannelLayout.DistanceToRightSpeaker.DistanceToChair);
            UpdateComboBoxByTag(_wizardView.comboToWallRight, RallarexSystemChannelLayout.DistanceToRightSpeaker.DistanceToWall);
            UpdateComboBoxByTag(_wizardView.comboToCornerRight, RallarexSystemChannelLayout.DistanceToRightSpeaker.DistanceToCorner);
            UpdateComboBoxByTag(_wizardView.comboToChairSides, RallarexSystemChannelLayout.DistanceToLeftSideSpeaker.DistanceToChair);
            UpdateComboBoxByTag(_wizardView.comboToWallSides, RallarexSystemChannelLayout.DistanceToLeftSideSpeaker.DistanceToWall);
            UpdateComboBoxByTag(_wizardView.comboToCornerSides, RallarexSystemChannelLayout.DistanceToLeftSideSpeaker.DistanceToCorner);
            UpdateComboBoxByTag(_wizardView.comboToChairSides, RallarexSystemChannelLayout.DistanceToRightSideSpeaker.DistanceToChair);
            UpdateComboBoxByTag(_wizardView.comboToWallSides, RallarexSystemChannelLayout.DistanceToRightSideSpeaker.DistanceToWall);
            UpdateComboBoxByTag(_wizardView.comboToCornerSides, RallarexSystemChannelLayout.DistanceToRightSideSpeaker.DistanceToCorner);
            UpdateComboBoxByTag(_wizardView.comboToChairSub1, RallarexSystemChannelLayout.DistanceToLeftSubSpeaker.DistanceToChair);
            UpdateComboBoxByTag(_wizardView.comboToWallSub1, RallarexSystemChannelLayout.DistanceToLeftSubSpeaker.DistanceToWall);
            UpdateComboBoxByTag(_wizardView.comboToCornerSub1, RallarexSystemChannelLayout.DistanceToLeftSubSpeaker.DistanceToCorner);
            // Sub 2 distances are applied only when HasSub2 is true. Otherwise those combos keep
            // their current selection.
            if (HasSub2)
            {
                UpdateComboBoxByTag(_wizardView.comboToChairSub2, RallarexSystemChannelLayout.DistanceToRightSubSpeaker.DistanceToChair);
                UpdateComboBoxByTag(_wizardView.comboToWallSub2, RallarexSystemChannelLayout.DistanceToRightSubSpeaker.DistanceToWall);
                UpdateComboBoxByTag(_wizardView.comboToCornerSub2, RallarexSystemChannelLayout.DistanceToRightSubSpeaker.DistanceToCorner);
            }
            // DB is set on the existing object, so the SubGain1 setter and its dirty flag are not
            // involved. The Signal call then refreshes the bindings.
            SubGain1.DB = RallarexSystemChannelLayout.SubTrim;
            _wizardView.suspendSelects = false;
            this.Signal("SubGain1");
        }
        /// <summary>
        /// Selects the first item whose Tag parses to a double exactly equal to tag; for example,
        /// 2.5 matches a Tag of "2.5". Parsing uses the current culture. If nothing matches, the
        /// selection is left unchanged. Every item must be a ListBoxItem with a non-null Tag, or
        /// the loop throws.
        /// </summary>
        private void UpdateComboBoxByTag(ComboBox combBox, double tag)
        {
            double tmp;
            foreach (ListBoxItem item in combBox.Items)
            {
                tmp = 0;
                if (double.TryParse(item.Tag.ToString(), out tmp))
                {
                    if (tmp == tag)
                    {
                        combBox.SelectedItem = item;
                        break;
                    }
                }
            }
        }
    }
}
