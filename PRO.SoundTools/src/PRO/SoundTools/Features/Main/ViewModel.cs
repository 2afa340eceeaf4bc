/*
 * Main-window view model for a USB amplifier tool. It finds amplifiers through the DataManager's
 * USB port and connects to one. It mirrors the amplifier's channel gain, delay, EQ, bridge and
 * power state into bindable properties, and hosts the commands for channel dialogs, DSP updates,
 * backup, restore, and factory or test resets. The connected amplifier lives in App.AmpInstance,
 * which nearly every getter reads, and StatusChanged re-signals the long list of derived property
 * names whenever that instance or its validity changes. Init must run once after construction:
 * InitializeVariables creates the arrays and observables and hooks the port events, then
 * ConnectDisconnectAmp scans and connects. Broker events for amplifier edits, gain and delay reads
 * and failed operations flow back into the same arrays and signals, while port data and status
 * messages are posted through a captured synchronization context into LogItems.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Reactive.Linq;
using Microsoft.Win32;
using RALBEVAN.Communication;
using RALBEVAN.Devices;
using RALBEVAN.Events;
using RALBEVAN.Framework;
using RALBEVAN.Framework.Commands;
using PRO.SoundTools.Design.UserControls;
using PRO.SoundTools.Events;
using PRO.SoundTools.Features.Advanced;
using PRO.SoundTools.Features.Delay;
using PRO.SoundTools.Features.Gain;
using PRO.SoundTools.Model;
using System.Windows.Interop;
using System.Reflection;
using System.Configuration;

namespace PRO.SoundTools.Features.Main {
    /// <summary>
    ///   The ViewModel class is the ViewModel for the main window of the application
    /// </summary>
    public class ViewModel : WorkspaceViewModel, IEventTarget {
        #region Members

        /// <summary>
        /// Owns the USB device port; every scan, connect, disconnect and port event hookup in this
        /// class goes through _DataManager.USBDevicePort.
        /// </summary>
        private readonly DataManager _DataManager;
        /// <summary>
        /// Native handle of the main window, set as the owner of each dialog through
        /// WindowInteropHelper; new IntPtr() is zero, so a dialog opened before this is assigned
        /// gets no owner.
        /// </summary>
        public IntPtr                mainWindowHandle = new IntPtr();
        /// <summary>
        /// Major.Minor.Build text built in InitializeVariables and shown by ProgramTitle; it stays
        /// null until Init has run.
        /// </summary>
        private String               _ProgramVersionNumber;

        public string   Test2 = "Test2";
        /// <summary>
        /// True once a backup file has been restored. OnAmplifierModified then marks later edits
        /// with the MODIFIED suffix, and disconnecting through ConnectDisconnectAmp clears it
        /// again.
        /// </summary>
        private bool    hasBeenRestoredFromFile;
        private bool    _IsCommandWindowEnabled;
        /// <summary>
        /// Backing field for IsAdvancedEnabled, which switches the layout properties between their
        /// standard and advanced values.
        /// </summary>
        private bool    _IsAdvancedEnabled;
        #endregion

        #region Constructors
        /// <summary>
        /// Class constructor - Inits class and starts listening for responses
        /// </summary>
        public ViewModel() {

            // Created in the constructor because the field is readonly; the port events are
            // attached later, in InitializeVariables.
            _DataManager = new DataManager();
            // Amplifier-modified events are handled on whatever thread publishes them, because
            // this chain has no ObserveOnDispatcher.
            EventBroker.AsObservable<AmplifierModifiedEvent>()
                .Do(OnAmplifierModified)
                .Subscribe();
            // Failures are moved onto the dispatcher before handling, because OnOperationFailed
            // opens a modal window and then disconnects.
            EventBroker.AsObservable<OperationFailedEvent>()
                .ObserveOnDispatcher()
                .Do(OnOperationFailed)
                .Subscribe();
        }

        /// <summary>
        /// Shows the failure text modally, and only after the user dismisses it tears down the
        /// connection and refreshes every status binding.
        /// </summary>
        private void OnOperationFailed(OperationFailedEvent brokerEvent) {
            var errorWindow = new ErrorMessageWindow(brokerEvent.FailureMessage);
            errorWindow.ShowDialog();
            // DisconnectFromAmplifier returns at once when there is no amplifier instance, so a
            // failure raised before any connection only shows the message.
            DisconnectFromAmplifier();
            StatusChanged();
        }

        /// <summary>
        /// Acts only when the event's AmplifierModified flag is set. It refreshes the update
        /// button, the EQ labels and the status bindings, then sets the file suffix: " - MODIFIED"
        /// when a file was restored, otherwise empty.
        /// </summary>
        private void OnAmplifierModified(AmplifierModifiedEvent brokerEvent) {
            if (brokerEvent.AmplifierModified) {
                Signal("IsUpdateButtonVisible");
                // Reads the channels of CurrentAmplifier, so an amplifier instance must exist
                // whenever a modification event arrives.
                SetChannelHasEqValues();
                StatusChanged();
                if (hasBeenRestoredFromFile) {
                    LoadedFileChanged.Value = " - MODIFIED";
                    Signal("LoadedFileChanged");
                } else {
                    LoadedFileChanged.Value = "";
                    Signal("LoadedFileChanged");
                }
            }
        }

        /// <summary>
        /// Initialize
        /// </summary>
        public void Init() {
            // Order matters. InitializeVariables creates the gain, delay and EQ arrays and the
            // observables that the connect path writes into. It also hooks the port events, so
            // messages from the first scan reach the status bar and log.
            InitializeVariables();
            ConnectDisconnectAmp();
        }
        #endregion

        #region Initialize function
        void InitializeVariables() {
            // The version comes from the loaded PRO.SoundTools assembly and the revision part is
            // dropped: version parts 1, 2, 3 and 4 give the text "1.2.3".
            var programVersion = Assembly.Load("PRO.SoundTools").GetName().Version;
            _ProgramVersionNumber = String.Format("{0}.{1}.{2}", programVersion.Major, programVersion.Minor, programVersion.Build);
            var zoomFactor = ConfigurationManager.AppSettings["ZoomFactor"] != null ? Convert.ToDouble(ConfigurationManager.AppSettings["ZoomFactor"]) : 1.0;
            XScaleValue = new Observable<double>(zoomFactor);
            YScaleValue = new Observable<double>(zoomFactor);
            StatusText = new Observable<string>("Ready");
            // Reset together with the two file observables, so a fresh start shows no working file
            // and no modified marker.
            hasBeenRestoredFromFile = false;
            LoadedFile = new Observable<string>("");
            LoadedFileChanged = new Observable<string>("");
            // Signalled explicitly because the observables were just replaced by new instances.
            Signal("LoadedFile");
            Signal("LoadedFileChanged");
            // Raw frames read from the port go to PortDataAvailable, which strips the 8-byte head
            // and logs the rest as text.
            _DataManager.USBDevicePort.DataAvailable  += PortDataAvailable;

            // Port status text feeds StatusText and the log; progress updates feed ProgressValue
            // and ProgressText.
            _DataManager.USBDevicePort.StatusMessage  += StatusMessageAvailable;
            _DataManager.USBDevicePort.ProgressChange += OnProgressChange;
            // Eight gain, delay and EQ slots. Indexes 0 to 7 map to channels 1 to 8.
            ChannelGain     = new double[8];
            ChannelDelay    = new double[8];
            ChannelHasEq    = new string[8];
            // Gain and delay reads published on the broker update the mirror arrays by channel
            // number. These subscriptions are made again on every run of InitializeVariables.
            EventBroker.AsObservable<GainReadEvent>().Do(OnGainChange).Subscribe();
            EventBroker.AsObservable<DelayReadEvent>().Do(OnDelayChange).Subscribe();
            // Signals the initial, disconnected state, so the bindings read it once before any
            // connect attempt.
            StatusChanged();
        }
        #endregion
        /// <summary>
        /// Initialised to an empty lambda, so it can be raised without a null check.
        /// </summary>
        public event Action Disposed = () => { };

        #region Events
        /// <summary>
        /// GainChannel is 1-based: a read for channel 3 with DB of -6 stores -6 in ChannelGain[2].
        /// It then refreshes the update button and all status bindings.
        /// </summary>
        private void OnGainChange(GainReadEvent gainEvent)
        {
            ChannelGain[gainEvent.GainChannel - 1] = gainEvent.DB;
            Signal("ChannelGain");
            Signal("IsUpdateButtonVisible");
            StatusChanged();
        }

        private void OnDelayChange(DelayReadEvent delayEvent)
        {
            // DelayChannel is 1-based, and ChannelDelay has 8 entries, so channels 1 to 8 can
            // be stored here.
            ChannelDelay[delayEvent.DelayChannel - 1] = delayEvent.MS;
            // The same refresh sequence as OnGainChange: the array, the update button, then the
            // full status set.
            Signal("ChannelDelay");
            Signal("IsUpdateButtonVisible");
            StatusChanged();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Built on every read. A non-Pro build at version 1.2.3 that is connected reads "PRO
        /// SoundTools 1.2.3 - [Connected]". _ConnectionStatus changes only in ConnectToAmplifier
        /// and DisconnectFromAmplifier, and each change is followed by StatusChanged, which signals
        /// ProgramTitle.
        /// </summary>
        public string ProgramTitle {
            get {
                var result = App.IsPro ? "PRO SoundTools Premium " : "PRO SoundTools ";

                result += _ProgramVersionNumber + " - [" + _ConnectionStatus + "]";
                return result;
            }
        }
        /// <summary>
        /// Either "Connected" or "Disconnected"; it starts out disconnected.
        /// </summary>
        private String _ConnectionStatus = "Disconnected";

        /// <summary>
        /// Eight slots, with 1-based channel n at index n-1. Only InitializeVariables replaces the
        /// array, so element writes reach the view only through the "ChannelGain" signal that
        /// follows them.
        /// </summary>
        public double[] ChannelGain {
            get;
            private set;
        }

        /// <summary>
        /// Written by SetChannelDelayValues for channels 1 to 4 on connect, and by OnDelayChange
        /// for any channel read later.
        /// </summary>
        public double[] ChannelDelay {
            get;
            private set;
        }

        /// <summary>
        /// EQ label text per channel. On a four-channel amp, slots 4 to 7 keep whatever they held
        /// before.
        /// </summary>
        public string[] ChannelHasEq {
            get;
            private set;
        }

        /// <summary>
        /// Both scales start from the same zoom factor read in InitializeVariables.
        /// </summary>
        public Observable<double> XScaleValue {
            get;
            private set;
        }

        public Observable<double> YScaleValue {
            get;
            private set;
        }
        /// <summary>
        /// Latest port status message; it starts as "Ready".
        /// </summary>
        public Observable<string> StatusText {
            get;
            private set;
        }
        /// <summary>
        /// "Working File: " plus a file name after a restore, and empty otherwise.
        /// </summary>
        public Observable<string> LoadedFile {
            get;
            private set;
        }
        /// <summary>
        /// Suffix shown after the working file name: " - MODIFIED" or empty.
        /// </summary>
        public Observable<string> LoadedFileChanged {
            get;
            private set;
        }

        #endregion

        #region Exit Methods


        public void ExecuteOnClose() {
        }
        /// <summary>
        /// Offers to write pending changes through CheckCurrentState before dropping the link, so
        /// the user's choice is applied while the amplifier is still connected.
        /// </summary>
        public void CloseAmpliferConnection() {
            CheckCurrentState();
            DisconnectFromAmplifier();
        }
        #endregion

        #region Check values before proceed

        /// <summary>
        /// Checks the current state of application before proceeding to take an action
        /// </summary>
        private void CheckCurrentState() {

            // Nothing to save when there is no valid amplifier or it holds no unsent changes.
            if (App.AmpInstance == null || !App.AmpInstance.IsValid) return;
            if (!App.AmpInstance.IsModified) return;

            bool? result = false;
            // DataChangedView asks whether to write the pending changes; a true result sends them
            // with UpdateDspTask.
            result = new DataChangedView().ShowDialog();

            // Convert.ToBoolean on a null bool? receives a boxed null and returns false, so a
            // dialog closed without a result skips the update.
            if (Convert.ToBoolean(result)) UpdateDspTask();

            return;
        }

        /// <summary>
        /// Writes the amplifier's pending DSP changes under a modal progress window, then reloads
        /// its configuration XML and re-signals the update button. resetAfter is passed through to
        /// UpdateDsp; the reset paths in ConnectToAmplifier pass true.
        /// </summary>
        void UpdateDspTask(bool resetAfter) {
            var updateProgress = new UpdateTaskGroupProgress(App.AmpInstance.UpdateDsp(resetAfter));
            var view = new ProgressWindow(updateProgress) { ShowInTaskbar = false };
            WindowInteropHelper wndHelper = new WindowInteropHelper(view);

            // The owner ties the progress window to the main window; ShowDialog blocks until the
            // window closes.
            wndHelper.Owner = mainWindowHandle;
            view.ShowDialog();

            // Runs only after the dialog has closed, so the reload follows the finished update
            // task group.
            App.AmpInstance.RefeshConfigXML();
            Signal("IsUpdateButtonVisible");
        }

        /// <summary>
        /// The same flow as the overload above, but calls UpdateDsp with no argument;
        /// CheckCurrentState and UpdateCommand use this one.
        /// </summary>
        void UpdateDspTask() {
            var updateProgress = new UpdateTaskGroupProgress(App.AmpInstance.UpdateDsp());
            var view = new ProgressWindow(updateProgress) { ShowInTaskbar = false };
            WindowInteropHelper wndHelper = new WindowInteropHelper(view);

            wndHelper.Owner = mainWindowHandle;
            view.ShowDialog();

            App.AmpInstance.RefeshConfigXML();
            Signal("IsUpdateButtonVisible");
        }
        #endregion

        #region Amplifier Methods
        /// <summary>
        /// Checks only that an instance exists, not IsValid, so DisconnectFromAmplifier also runs
        /// its steps on an amplifier that is already invalid.
        /// </summary>
        private bool _IsValidDevice {
            get {
                return (CurrentAmplifier != null);
            }
        }

        public string TitleLineLength {
            get {
                return App.IsPro ? "744" : "890";
            }
        }
        /// <summary>
        /// Pack URIs into this assembly's Resources folder, chosen by App.IsPro.
        /// </summary>
        public string TitleImage {
            get {
                return App.IsPro ? "/PRO.SoundTools;component/Resources/TitlePremium.png" : "/PRO.SoundTools;component/Resources/TitleNormal.PNG";
            }
        }
        /// <summary>
        /// The tooltip and the icon below both follow IsConnected, which needs a valid amplifier
        /// whose device port is open.
        /// </summary>
        public string AmpConnectToolTip {
            get {
                return IsConnected ? "Click to disconnect from amplifier" : "Click to connect to amplifier";
            }
        }
        public string TitleImageAmp {
            get { 
                return IsConnected ? "/PRO.SoundTools;component/Resources/AmpOn.png" : "/PRO.SoundTools;component/Resources/AmpOff.PNG"; 
            }
        }
        /// <summary>
        /// Setting the amplifier disconnects the old one and stores the new one. The follow-up
        /// ConnectToAmplifier("") returns at its empty-serial guard, so no connection is opened
        /// here.
        /// </summary>
        public Amplifier CurrentAmplifier {
            get {
                return App.AmpInstance;
            }
            set {
                ChangeAmplifier(value);
                ConnectToAmplifier( "" );
            }
        }

        /// <summary>
        /// Disconnect runs first, so the outgoing instance is cleaned up before App.AmpInstance is
        /// replaced.
        /// </summary>
        private void ChangeAmplifier(Amplifier device) {
            DisconnectFromAmplifier();
            App.AmpInstance = device;
            StatusChanged();
        }

        /// <summary>
        /// Tells ConnectToAmplifier which configuration to load after it connects: none, factory
        /// defaults or test defaults.
        /// </summary>
        public enum RestType
        {
            None,
            Factory,
            Test
        }

        /// <summary>
        /// Connects to the amplifier with the given serial, then handles a reset request, a
        /// Pro-configuration mismatch and display sync before marking the link Connected. result
        /// starts true and turns false when the port or amplifier setup fails; later dialogs
        /// overwrite it. resetting changes the progress text and skips both the first Pro prompt
        /// and the out-of-sync prompt.
        /// </summary>
        private void ConnectToAmplifier(string serialNumber, bool resetting = false, RestType restType = RestType.None) {
            bool? result = new bool?(true);
            string message = "Connecting to Amplifier...";
            if (resetting) message = "Resetting the Amplifier...";
            // An empty or null serial returns before any dialog or state change; the
            // CurrentAmplifier setter relies on this.
            if (String.IsNullOrEmpty(serialNumber)) return;
            // ShowSimpleProgress blocks in a modal window while this action runs; the action
            // reports back only through the captured result.
            ShowSimpleProgress(message, () => {

                // When the port will not open, App.AmpInstance is left untouched and result
                // becomes false.
                if (!_DataManager.USBDevicePort.ConnectToAmplifier(serialNumber)) {
                    result = new bool?(false);
                    return;
                }
                // InstantiateAmplifier can return an amplifier whose configuration failed; IsValid
                // tells the two cases apart.
                App.AmpInstance = InstantiateAmplifier();

                if (App.AmpInstance.IsValid) {
                    // The gain, delay and EQ mirrors are filled only for a valid amplifier, with
                    // the delay mirror covering channels 1 to 4.
                    SetChannelGainValues();
                    SetChannelDelayValues();
                    SetChannelHasEqValues();
                    return;
                }
                result = new bool?(false);
            });
            // Each of these holds a copy of result taken just before it is tested.
            bool? nullable2;
            bool? nullable3;
            bool? nullable4;
            // Reset requests are handled before the Pro check, so a reset never reaches the
            // Pro-configuration prompts.
            if (restType != RestType.None)
            {
                // A factory reset is not confirmed again here, because ResetToFactory has already
                // asked. On eight-channel amps, bridging is also reset and written to flash before
                // the DSP update with reset.
                if(restType == RestType.Factory)
                {
                    App.AmpInstance.LoadDefaultConfiguration();
                    if (App.AmpInstance.Is8ChannelAmp)
                    {
                        App.AmpInstance.RestBridged();
                        App.AmpInstance.UpdateBridgeStateFlash();
                    }
                    UpdateDspTask(true);
                }
                else if(restType == RestType.Test)
                {
                    // A test reset asks for its own confirmation. Declining disconnects and
                    // returns; accepting leaves result true for the checks below.
                    result = new RestToFactory("Are you sure you want to reset amplifier to test defaults?").ShowDialog();
                    nullable2 = result;
                    // GetValueOrDefault() && HasValue is true only for a true value; false and
                    // null both take the else branch.
                    if (nullable2.GetValueOrDefault() && nullable2.HasValue)
                    {
                        App.AmpInstance.LoadTestConfiguration();
                        if (App.AmpInstance.Is8ChannelAmp)
                        {
                            App.AmpInstance.RestBridged();
                            App.AmpInstance.UpdateBridgeStateFlash();
                        }
                        UpdateDspTask(true);
                    }
                    else
                    {
                        DisconnectFromAmplifier();
                        StatusChanged();
                        return;
                    }
                }
            }
            else if (App.AmpInstance != null && App.AmpInstance.HasProConfig && !App.IsPro)
            {
                result = new bool?(true);
                // When resetting, the first prompt is skipped with result already true, but the
                // confirmation below is still shown.
                if (!resetting)
                {
                    result = new RestToFactory().ShowDialog();
                }
                nullable3 = result;
                if (nullable3.GetValueOrDefault() && nullable3.HasValue)
                {
                    // The second, explicit confirmation. Only true loads the defaults and writes
                    // them with a DSP update and reset; anything else disconnects.
                    result = new RestToFactory("Are you sure you want to reset amplifier to factory defaults?").ShowDialog();
                    nullable4 = result;
                    if (nullable4.GetValueOrDefault() && nullable4.HasValue)
                    {
                        App.AmpInstance.LoadDefaultConfiguration();
                        UpdateDspTask(true);
                    }
                    else
                    {
                        DisconnectFromAmplifier();
                        StatusChanged();
                        return;
                    }
                }
                else
                {
                    DisconnectFromAmplifier();
                    StatusChanged();
                    return;
                }
            }
            // Reached with no reset, after an accepted test reset, or after an accepted Pro reset.
            // For example, a failed port open sets result to false inside the action and, with no
            // reset and no Pro mismatch, lands in the error branch here.
            nullable2 = result;
            if (!nullable2.GetValueOrDefault() && nullable2.HasValue)
            {
                // After the error, DisconnectFromAmplifier acts only if an amplifier instance
                // exists.
                new ErrorMessageWindow("Failed to connect to amplifier. If this error persists, please contact customer support.").ShowDialog();
                DisconnectFromAmplifier();
                StatusChanged();
            }
            else
            {
                // When the amplifier reports its display out of sync, the user can accept a DSP
                // thread reset or be disconnected; a resetting call accepts without asking.
                if (!App.AmpInstance.IsDisplayInSync())
                {
                    result = new bool?(true);
                    if (!resetting)
                    {
                        result = new AmpOutOfSync().ShowDialog();
                    }
                    nullable2 = result;
                    if (nullable2.GetValueOrDefault() && nullable2.HasValue)
                    {
                        // Connected is set only after ResetDSPThread returns.
                        App.AmpInstance.ResetDSPThread();
                        _ConnectionStatus = "Connected";
                        StatusChanged();
                    }
                    else
                    {
                        // DisconnectFromAmplifier sets the Disconnected status and signals it
                        // itself.
                        DisconnectFromAmplifier();
                    }
                }
                else
                {
                    _ConnectionStatus = "Connected";
                    StatusChanged();
                    // Only the in-sync path sends the connected message to the LogMessage
                    // listeners.
                    NotifyLogMessage("Connected to amplifier.");
                }
                // Runs for both sync outcomes, including after the user declines.
                Signal("IsUpdateButtonVisible");
            }
        }

        /// <summary>
        /// Copies each channel's HasEqText into the EQ mirror, reading channels 5 to 8 only on an
        /// eight-channel amp. CurrentAmplifier must not be null.
        /// </summary>
        void SetChannelHasEqValues() {
            ChannelHasEq[0] = CurrentAmplifier.Channel1.HasEqText;
            ChannelHasEq[1] = CurrentAmplifier.Channel2.HasEqText;
            ChannelHasEq[2] = CurrentAmplifier.Channel3.HasEqText;
            ChannelHasEq[3] = CurrentAmplifier.Channel4.HasEqText;
            if (CurrentAmplifier.Is8ChannelAmp) {
                ChannelHasEq[4] = CurrentAmplifier.Channel5.HasEqText;
                ChannelHasEq[5] = CurrentAmplifier.Channel6.HasEqText;
                ChannelHasEq[6] = CurrentAmplifier.Channel7.HasEqText;
                ChannelHasEq[7] = CurrentAmplifier.Channel8.HasEqText;
            }
            Signal("ChannelHasEq");
        }

        /// <summary>
        /// Reads only channels 1 to 4.
        /// </summary>
        void SetChannelDelayValues() {
            // Delay values for channels 5 to 8 reach the mirror only through DelayReadEvent
            // handled in OnDelayChange.
            ChannelDelay[0] = CurrentAmplifier.Channel1.Delay.MS;
            ChannelDelay[1] = CurrentAmplifier.Channel2.Delay.MS;
            ChannelDelay[2] = CurrentAmplifier.Channel3.Delay.MS;
            ChannelDelay[3] = CurrentAmplifier.Channel4.Delay.MS;
            Signal("ChannelDelay");
        }

        /// <summary>
        /// The same pattern as SetChannelHasEqValues: four channels always, four more only when
        /// Is8ChannelAmp, then one signal for the whole array.
        /// </summary>
        void SetChannelGainValues() {
            ChannelGain[0] = CurrentAmplifier.Channel1.Gain.DB;
            ChannelGain[1] = CurrentAmplifier.Channel2.Gain.DB;
            ChannelGain[2] = CurrentAmplifier.Channel3.Gain.DB;
            ChannelGain[3] = CurrentAmplifier.Channel4.Gain.DB;
            if (CurrentAmplifier.Is8ChannelAmp) {
                ChannelGain[4] = CurrentAmplifier.Channel5.Gain.DB;
                ChannelGain[5] = CurrentAmplifier.Channel6.Gain.DB;
                ChannelGain[6] = CurrentAmplifier.Channel7.Gain.DB;
                ChannelGain[7] = CurrentAmplifier.Channel8.Gain.DB;
            }
            Signal("ChannelGain");
        }
        /// <summary>
        /// Starts from a null amplifier subscribed to status messages and tries to configure it
        /// over the USB port. On failure a fresh null amplifier is returned instead, and that one
        /// has no status subscription.
        /// </summary>
        internal Amplifier InstantiateAmplifier() {
            var device = Amplifier.CreateNullAmplifier();
            device.Subscribe(StatusMessageAvailable);

            if (!device.ConfigureAmplifier(_DataManager.USBDevicePort)) {
                device = Amplifier.CreateNullAmplifier();
            }
            return device;
        }
        /// <summary>
        /// The channel dialogs opened by the OnShowChannel methods, kept so DisconnectFromAmplifier
        /// can close them.
        /// </summary>
        private PRO.SoundTools.Features.Advanced.View _AdvancedInstance;
        private PRO.SoundTools.Features.Delay.View _DelayInstance;
        private PRO.SoundTools.Features.Gain.View _GainInstance;

        /// <summary>
        /// Tears down the link: it drops the amplifier's subscriptions, closes any tracked channel
        /// dialog, turns pink noise off, marks the amplifier invalid, closes the port and signals
        /// the Disconnected state. App.AmpInstance keeps the now invalid instance, so IsAmpValid,
        /// IsConnected and the channel getters fall back to their disconnected values.
        /// </summary>
        private void DisconnectFromAmplifier() {
            if (!_IsValidDevice) return;

            CurrentAmplifier.CleanupSubscriptions();

            if (_AdvancedInstance != null)
            {
                _AdvancedInstance.Close();
                _AdvancedInstance = null;
            }

            if (_DelayInstance != null)
            {
                _DelayInstance.Close();
                _DelayInstance = null;
            }

            if (_GainInstance != null)
            {
                _GainInstance.Close();
                _GainInstance = null;
            }
            // Pink noise is switched off before IsValid is cleared and before the port is closed.
            CurrentAmplifier.PinkNoise = false;
            CurrentAmplifier.IsValid = false;
            _DataManager.USBDevicePort.DisconnectFromAmplifier();

            _ConnectionStatus = "Disconnected";
            StatusChanged();
            // EventBroker.Cleanup runs last, after the final status signals.
            EventBroker.Cleanup();
        }
        /// <summary>
        /// Re-signals every property derived from App.AmpInstance, its validity, channel count,
        /// bridging or channel contents; call it after any change to those. A new property of that
        /// kind needs its name added to this list.
        /// </summary>
        private void StatusChanged() {
            Signal("CurrentAmplifier");
            Signal("ProgramTitle");
            Signal("CanUpdateAmplifier");
            Signal("IsConnected");
            Signal("CanUpdateChannel1");
            Signal("CanUpdateChannel2");
            Signal("CanUpdateChannel3");
            Signal("CanUpdateChannel4");
            Signal("CanUpdateChannel5");
            Signal("CanUpdateChannel6");
            Signal("CanUpdateChannel7");
            Signal("CanUpdateChannel8");
            Signal("PowerChan1");
            Signal("PowerChan2");
            Signal("PowerChan3");
            Signal("PowerChan4");
            Signal("PowerChan5");
            Signal("PowerChan6");
            Signal("PowerChan7");
            Signal("PowerChan8");
            Signal("BridgedChannel3");
            Signal("BridgedChannel5");
            Signal("BridgedChannel7");
            Signal("IsBridgedChannel3TextVisible");
            Signal("IsBridgedChannel5TextVisible");
            Signal("IsBridgedChannel7TextVisible");
            Signal("Is8ChannelAdvancedVisibility");
            Signal("Is8ChannelVisibility");
            Signal("BridgedChannel4Visibility");
            Signal("BridgedChannel6Visibility");
            Signal("BridgedChannel8Visibility");
            Signal("Is8ChannelVisibility");
            Signal("BridgedAdvancedChannel4Visibility");
            Signal("BridgedAdvancedChannel6Visibility");
            Signal("BridgedAdvancedChannel8Visibility");
            Signal("IsAmpValid");
            Signal("IsUpdateButtonVisible");
            Signal("IsAmpVisible");
            Signal("ConnectMenuText");
            Signal("IsDisconnectTextVisible");
            Signal("ConnectDisconnectToolTipText");
            Signal("IsAdvancedColumnVisible");
            Signal("IsAdvancedTextVisible");
            Signal("HasAdvancedSettings1");
            Signal("HasAdvancedSettings2");
            Signal("HasAdvancedSettings3");
            Signal("HasAdvancedSettings4");
            Signal("HasAdvancedSettings5");
            Signal("HasAdvancedSettings6");
            Signal("HasAdvancedSettings7");
            Signal("HasAdvancedSettings8");
            Signal("HasAdvancedEqs1");
            Signal("HasAdvancedEqs2");
            Signal("HasAdvancedEqs3");
            Signal("HasAdvancedEqs4");
            Signal("HasAdvancedEqs5");
            Signal("HasAdvancedEqs6");
            Signal("HasAdvancedEqs7");
            Signal("HasAdvancedEqs8");
            Signal("HasGain1");
            Signal("HasGain2");
            Signal("HasGain3");
            Signal("HasGain4");
            Signal("HasGain5");
            Signal("HasGain6");
            Signal("HasGain7");
            Signal("HasGain8");
            Signal("HasDelay1");
            Signal("HasDelay2");
            Signal("HasDelay3");
            Signal("HasDelay4");
            Signal("HasDelay5");
            Signal("HasDelay6");
            Signal("HasDelay7");
            Signal("HasDelay8");
            Signal("BridgedAdvancedChannel4Visibility");
            Signal("BridgedAdvancedChannel6Visibility");
            Signal("BridgedAdvancedChannel8Visibility");
            Signal("IsBridgedVisible");
            Signal("BridgedColumnWidth");
            Signal("RowHeight8ChannelSpacer");
            Signal("RowHeight8Channel");
            Signal("IsAdvancedColumnVisible8Channel");
            Signal("IsAdvancedColumnVisible8Channel4");
            Signal("IsAdvancedColumnVisible8Channel6");
            Signal("IsAdvancedColumnVisible8Channel8");
            Signal("TitleImageAmp");
            Signal("AmpConnectToolTip");
        }
        #endregion

        #region Progress
        public double ProgressValue {
            get;
            set;
        }

        public string ProgressText {
            get;
            private set;
        }

        public Visibility ProgressTextVisibility {
            get;
            private set;
        }

        /// <summary>
        /// Parsed self-boot data is accepted only as a whole multiple of 8 bytes: 24 bytes pass, 25
        /// do not, and an empty list passes.
        /// </summary>
        private bool ValidateParsedData() {
            return mParsedData.Count % 8 == 0;
        }

        /// <summary>
        /// Copies the port's progress into the two properties and signals them;
        /// ProgressTextVisibility is not touched here.
        /// </summary>
        private void OnProgressChange(object sender, ProgressEventArg e) {
            ProgressValue = e.CurrentProgress;
            ProgressText = e.ProgressText;
            Signal("ProgressValue");
            Signal("ProgressText");
        }

        public void SizeChanged(object sender, SizeChangedEventArgs e) {
        }
        #endregion

        #region State Properties
        /// <summary>
        /// Gates UpdateCommand; CanCommandAmplifier is tested first, so IsModified is never read on
        /// a null instance.
        /// </summary>
        public bool CanUpdateAmplifier {
            get {
                return CanCommandAmplifier && App.AmpInstance.IsModified;
            }
        }

        /// <summary>
        /// A valid amplifier is present; this is the can-execute test of UpdateDspSelfBootCommand.
        /// </summary>
        public bool CanCommandAmplifier {
            get {
                return App.AmpInstance != null && App.AmpInstance.IsValid;
            }
        }

        /// <summary>
        /// Also requires the amplifier's device port to be open; the query, register, memory and
        /// firmware commands use this as their can-execute test.
        /// </summary>
        public bool IsConnected {
            get {
                return CanCommandAmplifier && App.AmpInstance.Device.IsPortOpened;
            }
        }

        /// <summary>
        /// Setting it also signals IsCommandWindowVisible, which is derived from it.
        /// </summary>
        public bool IsCommandWindowEnabled {
            get {
                return _IsCommandWindowEnabled;
            }
            set {
                _IsCommandWindowEnabled = value;
                Signal("IsCommandWindowEnabled");
                Signal("IsCommandWindowVisible");
            }
        }

        /// <summary>
        /// The bridge labels for channels 3, 5 and 7 are Hidden, not Collapsed, when off, so WPF
        /// keeps their layout space.
        /// </summary>
        public Visibility IsBridgedChannel3TextVisible {
            get {
                if (App.AmpInstance != null && App.AmpInstance.IsValid) {
                    return App.AmpInstance.Channel3.IsBridged ? Visibility.Visible : Visibility.Hidden;
                }
                return Visibility.Hidden;
            }
        }

        public Visibility IsBridgedChannel5TextVisible {
            get {
                if (App.AmpInstance != null && App.AmpInstance.IsValid) {
                    return App.AmpInstance.Channel5.IsBridged ? Visibility.Visible : Visibility.Hidden;
                }
                return Visibility.Hidden;
            }
        }

        public Visibility IsBridgedChannel7TextVisible {
            get {
                if (App.AmpInstance != null && App.AmpInstance.IsValid) {
                    return App.AmpInstance.Channel7.IsBridged ? Visibility.Visible : Visibility.Hidden;
                }
                return Visibility.Hidden;
            }
        }

        /// <summary>
        /// Visible exactly when no valid amplifier is present, the inverse of IsAmpVisible.
        /// </summary>
        public Visibility IsDisconnectTextVisible {
            get {
                return (App.AmpInstance == null || !App.AmpInstance.IsValid) ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public Visibility IsCommandWindowVisible {
            get {
                return IsCommandWindowEnabled ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility IsAmpVisible {
            get {
                return (App.AmpInstance != null && App.AmpInstance.IsValid) ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public int InitialShowDelay {
            get {
                return 1000;
            }
        }

        /// <summary>
        /// The same null and validity test as ConnectMenuText; a null instance reads as
        /// disconnected.
        /// </summary>
        public string ConnectDisconnectToolTipText {
            get {
                if (App.AmpInstance != null) {
                    return App.AmpInstance.IsValid ? "DISCONNECT FROM AMPLIFIER" : "FIND AND CONNECT TO AMPLIFER";
                }
                return "FIND AND CONNECT TO AMPLIFER";
            }
        }

        public string ConnectMenuText {
            get {
                if (App.AmpInstance != null) {
                    return App.AmpInstance.IsValid ? "Disconnect" : "Connect";
                }
                return "Connect";
            }
        }

        /// <summary>
        /// Grid length strings: on an eight-channel amp the spacer row is a fixed 6 and the channel
        /// row takes star height; otherwise both are zero.
        /// </summary>
        public string RowHeight8ChannelSpacer {
            get {
                return Is8ChannelVisibility != Visibility.Visible ? "0" : "6";
            }
        }

        public string RowHeight8Channel {
            get {
                return Is8ChannelVisibility != Visibility.Visible ? "0" : "1*";
            }
        }

        /// <summary>
        /// Star width while advanced mode is off, auto width while it is on.
        /// </summary>
        public string CompensationWidth {
            get {
                return IsAdvancedVisible != Visibility.Visible ? "3*" : "auto";
            }
        }

        public Visibility IsAdvancedVisible {
            get {
                return IsAdvancedEnabled ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// True only for a valid eight-channel amplifier; it guards the eight-channel
        /// advanced-column variants.
        /// </summary>
        private bool Is8Channel {
            get {
                return App.AmpInstance != null && App.AmpInstance.IsValid && App.AmpInstance.Is8ChannelAmp;
            }
        }

        /// <summary>
        /// Collapsed only when an eight-channel amp has channel 3 bridged. Unlike the variants for
        /// channels 6 and 8, a four-channel or missing amp still gets IsAdvancedColumnVisible here.
        /// </summary>
        public Visibility IsAdvancedColumnVisible8Channel4 {
            get {
                if (Is8Channel && BridgedChannel3) return Visibility.Collapsed;
                return IsAdvancedColumnVisible;
            }
        }

        /// <summary>
        /// Shown only on an eight-channel amp with channel 5 unbridged, and then only as far as
        /// IsAdvancedColumnVisible allows.
        /// </summary>
        public Visibility IsAdvancedColumnVisible8Channel6 {
            get {
                if (Is8Channel && !BridgedChannel5) return IsAdvancedColumnVisible;
                return Visibility.Collapsed;
            }
        }

        public Visibility IsAdvancedColumnVisible8Channel8 {
            get {
                if (Is8Channel && !BridgedChannel7) return IsAdvancedColumnVisible;
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Eight-channel rows take the base column visibility; any other amp collapses them.
        /// </summary>
        public Visibility IsAdvancedColumnVisible8Channel {
            get {
                return Is8Channel ? IsAdvancedColumnVisible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Visible only in standard mode when some channel has advanced settings: advanced off with
        /// channel 2 holding settings gives Visible, and switching advanced on collapses it.
        /// </summary>
        public Visibility IsAdvancedColumnVisible {
            get {
                if (IsAdvancedEnabled || !hasAdvancedSettings) return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Checks channels 1 to 8 whatever the channel count, and tests only for null, not IsValid.
        /// </summary>
        private bool hasAdvancedSettings {
            get {
                if (CurrentAmplifier == null) return false;
                return CurrentAmplifier.Channel1.HasAdvSettings
                    || CurrentAmplifier.Channel2.HasAdvSettings
                    || CurrentAmplifier.Channel3.HasAdvSettings
                    || CurrentAmplifier.Channel4.HasAdvSettings
                    || CurrentAmplifier.Channel5.HasAdvSettings
                    || CurrentAmplifier.Channel6.HasAdvSettings
                    || CurrentAmplifier.Channel7.HasAdvSettings
                    || CurrentAmplifier.Channel8.HasAdvSettings;
            }
        }

        public Visibility IsStandardVisible {
            get {
                return IsAdvancedEnabled ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// Hidden when there is no valid amp, so its space is kept; with a valid amp it is Visible
        /// or Collapsed following IsAdvancedEnabled.
        /// </summary>
        public Visibility IsAdvancedTextVisible {
            get {
                if (IsAmpValid) {
                    return IsAdvancedEnabled ? Visibility.Visible : Visibility.Collapsed;
                }
                return Visibility.Hidden;
            }
        }

        /// <summary>
        /// A fixed width of 60 for the bridge column on a valid eight-channel amp, Auto otherwise.
        /// </summary>
        public string BridgedColumnWidth {
            get {
                if (CurrentAmplifier != null && CurrentAmplifier.IsValid && CurrentAmplifier.Is8ChannelAmp) return "60";
                return "Auto";
            }
        }

        public Visibility IsBridgedVisible {
            get {
                if (CurrentAmplifier != null && CurrentAmplifier.IsValid && CurrentAmplifier.Is8ChannelAmp) return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Visible whenever the amplifier reports unsent changes; it checks only for null, not
        /// IsValid.
        /// </summary>
        public Visibility IsUpdateButtonVisible {
            get {
                if (CurrentAmplifier != null && CurrentAmplifier.IsModified) return Visibility.Visible;
                return Visibility.Hidden;
            }
        }

        /// <summary>
        /// A channel counts as having delay when its Delay.MS is not exactly 0.0, so any nonzero
        /// value, negative ones included, gives true.
        /// </summary>
        public bool HasDelay1 { get { return CurrentAmplifier != null && CurrentAmplifier.Channel1.Delay.MS != 0.0; } }
        public bool HasDelay2 { get { return CurrentAmplifier != null && CurrentAmplifier.Channel2.Delay.MS != 0.0; } }
        public bool HasDelay3 { get { return CurrentAmplifier != null && CurrentAmplifier.Channel3.Delay.MS != 0.0; } }
        public bool HasDelay4 { get { return CurrentAmplifier != null && CurrentAmplifier.Channel4.Delay.MS != 0.0; } }
        public bool HasDelay5 { get { return CurrentAmplifier != null && CurrentAmplifier.Channel5.Delay.MS != 0.0; } }
        public bool HasDelay6 { get { return CurrentAmplifier != null && CurrentAmplifier.Channel6.Delay.MS != 0.0; } }
        public bool HasDelay7 { get { return CurrentAmplifier != null && CurrentAmplifier.Channel7.Delay.MS != 0.0; } }
        public bool HasDelay8 { get { return CurrentAmplifier != null && CurrentAmplifier.Channel8.Delay.MS != 0.0; } }

        /// <summary>
        /// Likewise, a Gain.DB other than exactly 0.0 marks the channel as having gain.
        /// </summary>
        public bool HasGain1 { get { return CurrentAmplifier != null && CurrentAmplifier.Channel1.Gain.DB != 0.0; } }
        public bool HasGain2 { get { return CurrentAmplifier != null && CurrentAmplifier.Channel2.Gain.DB != 0.0; } }
        public bool HasGain3 { get { return CurrentAmplifier != null && CurrentAmplifier.Channel3.Gain.DB != 0.0; } }
        public bool HasGain4 { get { return CurrentAmplifier != null && CurrentAmplifier.Channel4.Gain.DB != 0.0; } }
        public bool HasGain5 { get { return CurrentAmplifier != null && CurrentAmplifier.Channel5.Gain.DB != 0.0; } }
        public bool HasGain6 { get { return CurrentAmplifier != null && CurrentAmplifier.Channel6.Gain.DB != 0.0; } }
        public bool HasGain7 { get { return CurrentAmplifier != null && CurrentAmplifier.Channel7.Gain.DB != 0.0; } }
        public bool HasGain8 { get { return CurrentAmplifier != null && CurrentAmplifier.Channel8.Gain.DB != 0.0; } }

        /// <summary>
        /// Per-channel flags taken straight from the channel model; each is false when no amplifier
        /// exists.
        /// </summary>
        public bool HasAdvancedEqs1 { get { return CurrentAmplifier != null && CurrentAmplifier.Channel1.HasAdvEq; } }
        public bool HasAdvancedEqs2 { get { return CurrentAmplifier != null && CurrentAmplifier.Channel2.HasAdvEq; } }
        public bool HasAdvancedEqs3 { get { return CurrentAmplifier != null && CurrentAmplifier.Channel3.HasAdvEq; } }
        public bool HasAdvancedEqs4 { get { return CurrentAmplifier != null && CurrentAmplifier.Channel4.HasAdvEq; } }
        public bool HasAdvancedEqs5 { get { return CurrentAmplifier != null && CurrentAmplifier.Channel5.HasAdvEq; } }
        public bool HasAdvancedEqs6 { get { return CurrentAmplifier != null && CurrentAmplifier.Channel6.HasAdvEq; } }
        public bool HasAdvancedEqs7 { get { return CurrentAmplifier != null && CurrentAmplifier.Channel7.HasAdvEq; } }
        public bool HasAdvancedEqs8 { get { return CurrentAmplifier != null && CurrentAmplifier.Channel8.HasAdvEq; } }

        /// <summary>
        /// Each channel's HasAdvSettings; hasAdvancedSettings ORs the same eight values.
        /// </summary>
        public bool HasAdvancedSettings1 { get { return CurrentAmplifier != null && CurrentAmplifier.Channel1.HasAdvSettings; } }
        public bool HasAdvancedSettings2 { get { return CurrentAmplifier != null && CurrentAmplifier.Channel2.HasAdvSettings; } }
        public bool HasAdvancedSettings3 { get { return CurrentAmplifier != null && CurrentAmplifier.Channel3.HasAdvSettings; } }
        public bool HasAdvancedSettings4 { get { return CurrentAmplifier != null && CurrentAmplifier.Channel4.HasAdvSettings; } }
        public bool HasAdvancedSettings5 { get { return CurrentAmplifier != null && CurrentAmplifier.Channel5.HasAdvSettings; } }
        public bool HasAdvancedSettings6 { get { return CurrentAmplifier != null && CurrentAmplifier.Channel6.HasAdvSettings; } }
        public bool HasAdvancedSettings7 { get { return CurrentAmplifier != null && CurrentAmplifier.Channel7.HasAdvSettings; } }
        public bool HasAdvancedSettings8 { get { return CurrentAmplifier != null && CurrentAmplifier.Channel8.HasAdvSettings; } }

        /// <summary>
        /// Setting it re-signals every layout property derived from the advanced flag. There is no
        /// equality check, so assigning the same value still signals.
        /// </summary>
        public bool IsAdvancedEnabled {
            get {
                return _IsAdvancedEnabled;
            }
            set {
                _IsAdvancedEnabled = value;
                Signal("IsAdvancedEnabled");
                Signal("IsAdvancedVisible");
                Signal("IsStandardVisible");
                Signal("IsAdvancedColumnVisible");
                Signal("IsAdvancedColumnVisible8Channel");
                Signal("IsAdvancedColumnVisible8Channel4");
                Signal("IsAdvancedColumnVisible8Channel6");
                Signal("IsAdvancedColumnVisible8Channel8");
                Signal("IsAdvancedTextVisible");
                Signal("CompensationWidth");
                Signal("BridgedAdvancedChannel4Visibility");
                Signal("BridgedAdvancedChannel6Visibility");
                Signal("BridgedAdvancedChannel8Visibility");
                Signal("Is8ChannelAdvancedVisibility");
                Signal("Is8ChannelVisibility");
            }
        }

        public bool IsAmpValid {
            get {
                return App.AmpInstance != null && App.AmpInstance.IsValid;
            }
        }

        /// <summary>
        /// Bridging is set on a pair: the setter writes the same flag to channels 3 and 4, calls
        /// UpdateBridgeState(3) and signals the properties that depend on that pair. The setter
        /// needs App.AmpInstance to be non-null.
        /// </summary>
        public bool BridgedChannel3 {
            get {
                return App.AmpInstance != null && App.AmpInstance.IsValid && App.AmpInstance.Channel3.IsBridged;
            }
            set {
                App.AmpInstance.Channel3.IsBridged = value;
                App.AmpInstance.Channel4.IsBridged = value;
                App.AmpInstance.UpdateBridgeState(3);
                Signal("PowerChan3");
                Signal("PowerChan4");
                Signal("BridgedChannel3");
                Signal("CanUpdateChannel4");
                Signal("IsBridgedChannel3TextVisible");
                Signal("BridgedChannel4Visibility");
                Signal("BridgedAdvancedChannel4Visibility");
            }
        }

        /// <summary>
        /// The same pairing for channels 5 and 6, updated with UpdateBridgeState(5).
        /// </summary>
        public bool BridgedChannel5 {
            get {
                return App.AmpInstance != null && App.AmpInstance.IsValid && App.AmpInstance.Channel5.IsBridged;
            }
            set {
                App.AmpInstance.Channel5.IsBridged = value;
                App.AmpInstance.Channel6.IsBridged = value;
                App.AmpInstance.UpdateBridgeState(5);
                Signal("PowerChan5");
                Signal("PowerChan6");
                Signal("BridgedChannel5");
                Signal("CanUpdateChannel6");
                Signal("IsBridgedChannel5TextVisible");
                Signal("BridgedChannel6Visibility");
                Signal("BridgedAdvancedChannel6Visibility");
            }
        }

        /// <summary>
        /// The same pairing for channels 7 and 8, updated with UpdateBridgeState(7).
        /// </summary>
        public bool BridgedChannel7 {
            get {
                return App.AmpInstance != null && App.AmpInstance.IsValid && App.AmpInstance.Channel7.IsBridged;
            }
            set {
                App.AmpInstance.Channel7.IsBridged = value;
                App.AmpInstance.Channel8.IsBridged = value;
                App.AmpInstance.UpdateBridgeState(7);
                Signal("PowerChan7");
                Signal("PowerChan8");
                Signal("BridgedChannel7");
                Signal("CanUpdateChannel8");
                Signal("IsBridgedChannel7TextVisible");
                Signal("BridgedChannel8Visibility");
                Signal("BridgedAdvancedChannel8Visibility");
            }
        }

        /// <summary>
        /// On an eight-channel amp, channels 1 and 2 always report "300"; other valid amps report
        /// the channel's Power.Level; with no valid amp the text is empty.
        /// </summary>
        public string PowerChan1 {
            get {
                if (App.AmpInstance != null && App.AmpInstance.IsValid) {
                    if (App.AmpInstance.Is8ChannelAmp) return "300";
                    return App.AmpInstance.Channel1.Power.Level.ToString();
                }
                return "";
            }
        }

        public string PowerChan2 {
            get {
                if (App.AmpInstance != null && App.AmpInstance.IsValid) {
                    if (App.AmpInstance.Is8ChannelAmp) return "300";
                    return App.AmpInstance.Channel2.Power.Level.ToString();
                }
                return "";
            }
        }

        /// <summary>
        /// On an eight-channel amp, a bridged odd channel shows "300" and its partner "-", while
        /// unbridged both show "100": channel 3 bridged gives PowerChan3 "300" and PowerChan4 "-".
        /// </summary>
        public string PowerChan3 {
            get {
                if (App.AmpInstance != null && App.AmpInstance.IsValid) {
                    if (App.AmpInstance.Is8ChannelAmp) return App.AmpInstance.Channel3.IsBridged ? "300" : "100";
                    return App.AmpInstance.Channel3.Power.Level.ToString();
                }
                return "";
            }
        }

        /// <summary>
        /// With a valid amp, this follows BridgedChannel4Visibility in advanced mode and collapses
        /// otherwise; with no valid amp it falls back to IsAdvancedVisible.
        /// </summary>
        public Visibility BridgedAdvancedChannel4Visibility {
            get {
                if (App.AmpInstance != null && App.AmpInstance.IsValid) {
                    return IsAdvancedEnabled ? BridgedChannel4Visibility : Visibility.Collapsed;
                }
                return IsAdvancedVisible;
            }
        }

        /// <summary>
        /// Channel 4 is Hidden when it is bridged into channel 3 on an eight-channel amp, and
        /// Visible in every other case, four-channel amps included.
        /// </summary>
        public Visibility BridgedChannel4Visibility {
            get {
                if (App.AmpInstance != null && App.AmpInstance.IsValid && App.AmpInstance.Is8ChannelAmp) {
                    return BridgedChannel3 ? Visibility.Hidden : Visibility.Visible;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Unlike the channel 4 variant, this reads IsAdvancedEnabled even without an amp;
        /// BridgedChannel6Visibility then collapses it.
        /// </summary>
        public Visibility BridgedAdvancedChannel6Visibility {
            get {
                return IsAdvancedEnabled ? BridgedChannel6Visibility : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Collapsed unless the amp is a valid eight-channel one; there it is Hidden while channel
        /// 5 is bridged.
        /// </summary>
        public Visibility BridgedChannel6Visibility {
            get {
                if (App.AmpInstance != null && App.AmpInstance.IsValid && App.AmpInstance.Is8ChannelAmp) {
                    return BridgedChannel5 ? Visibility.Hidden : Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility BridgedAdvancedChannel8Visibility {
            get {
                return IsAdvancedEnabled ? BridgedChannel8Visibility : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Eight-channel rows of the advanced layout appear only while advanced mode is on and
        /// Is8ChannelVisibility is Visible.
        /// </summary>
        public Visibility Is8ChannelAdvancedVisibility {
            get {
                if (App.AmpInstance != null && App.AmpInstance.IsValid) {
                    return IsAdvancedEnabled ? Is8ChannelVisibility : Visibility.Collapsed;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility Is8ChannelVisibility {
            get {
                if (App.AmpInstance != null && App.AmpInstance.IsValid && App.AmpInstance.Is8ChannelAmp) {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility BridgedChannel8Visibility {
            get {
                if (App.AmpInstance != null && App.AmpInstance.IsValid && App.AmpInstance.Is8ChannelAmp) {
                    return BridgedChannel7 ? Visibility.Hidden : Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public string PowerChan4 {
            get {
                if (App.AmpInstance != null && App.AmpInstance.IsValid) {
                    if (App.AmpInstance.Is8ChannelAmp) return App.AmpInstance.Channel3.IsBridged ? "-" : "100";
                    return App.AmpInstance.Channel4.Power.Level.ToString();
                }
                return "";
            }
        }

        public string PowerChan5 {
            get {
                if (App.AmpInstance != null && App.AmpInstance.IsValid) {
                    if (App.AmpInstance.Is8ChannelAmp) return App.AmpInstance.Channel5.IsBridged ? "300" : "100";
                    return App.AmpInstance.Channel5.Power.Level.ToString();
                }
                return "";
            }
        }

        /// <summary>
        /// Only the eight-channel rule applies here; any other amp, or no amp, gives an empty
        /// string.
        /// </summary>
        public string PowerChan6 {
            get {
                if (App.AmpInstance != null && App.AmpInstance.IsValid) {
                    if (App.AmpInstance.Is8ChannelAmp) return App.AmpInstance.Channel5.IsBridged ? "-" : "100";
                }
                return "";
            }
        }

        public string PowerChan7 {
            get {
                if (App.AmpInstance != null && App.AmpInstance.IsValid) {
                    if (App.AmpInstance.Is8ChannelAmp) return App.AmpInstance.Channel7.IsBridged ? "300" : "100";
                    return App.AmpInstance.Channel7.Power.Level.ToString();
                }
                return "";
            }
        }

        public string PowerChan8 {
            get {
                if (App.AmpInstance != null && App.AmpInstance.IsValid) {
                    if (App.AmpInstance.Is8ChannelAmp) return App.AmpInstance.Channel7.IsBridged ? "-" : "100";
                    return App.AmpInstance.Channel8.Power.Level.ToString();
                }
                return "";
            }
        }

        /// <summary>
        /// A channel can be updated when a valid amp gives it a nonzero Index. Channels 4, 6 and 8
        /// are also locked while they are bridged into 3, 5 or 7.
        /// </summary>
        public bool CanUpdateChannel1 { get { return App.AmpInstance != null && App.AmpInstance.IsValid && App.AmpInstance.Channel1.Index != 0; } }
        public bool CanUpdateChannel2 { get { return App.AmpInstance != null && App.AmpInstance.IsValid && App.AmpInstance.Channel2.Index != 0; } }
        public bool CanUpdateChannel3 { get { return App.AmpInstance != null && App.AmpInstance.IsValid && App.AmpInstance.Channel3.Index != 0; } }
        public bool CanUpdateChannel4 { get { return App.AmpInstance != null && App.AmpInstance.IsValid && App.AmpInstance.Channel4.Index != 0 && !BridgedChannel3; } }
        public bool CanUpdateChannel5 { get { return App.AmpInstance != null && App.AmpInstance.IsValid && App.AmpInstance.Channel5.Index != 0; } }
        public bool CanUpdateChannel6 { get { return App.AmpInstance != null && App.AmpInstance.IsValid && App.AmpInstance.Channel6.Index != 0 && !BridgedChannel5; } }
        public bool CanUpdateChannel7 { get { return App.AmpInstance != null && App.AmpInstance.IsValid && App.AmpInstance.Channel7.Index != 0; } }
        public bool CanUpdateChannel8 { get { return App.AmpInstance != null && App.AmpInstance.IsValid && App.AmpInstance.Channel8.Index != 0 && !BridgedChannel7; } }
        #endregion

        #region ConnectDisconnectCommand
        /// <summary>
        /// Commands are created on first read and cached in their fields, so every binding gets the
        /// same instance.
        /// </summary>
        ICommand _ConnectDisconnectCommand;
        public ICommand ConnectDisconnectCommand
        {
            get
            {
                return _ConnectDisconnectCommand ?? (_ConnectDisconnectCommand = new RelayCommand(cmd => ConnectDisconnectAmp()));
            }
        }

        /// <summary>
        /// Disconnects from a connected amplifier, or scans for amplifiers and connects to the chosen one
        /// </summary>
        public void ConnectDisconnectAmp() {
            // With a valid amplifier this click disconnects: pending changes are offered first,
            // then the working-file labels and the restore flag are cleared.
            if (App.AmpInstance != null && App.AmpInstance.IsValid) {
                CheckCurrentState();
                DisconnectFromAmplifier();
                hasBeenRestoredFromFile = false;
                LoadedFile.Value = "";
                LoadedFileChanged.Value = "";
                Signal("LoadedFile");
                Signal("LoadedFileChanged");
            } else {
                // Otherwise it scans; when no device is found it returns without signalling
                // status.
                _DataManager.USBDevicePort.ScanForAmplifiers();
                if (_DataManager.USBDevicePort.DeviceList.Count == 0) return;

                // A single device connects without asking; several open a modal chooser.
                // DeviceList entries are the serial strings passed to ConnectToAmplifier.
                if (_DataManager.USBDevicePort.DeviceList.Count == 1) {
                    ConnectToAmplifier(_DataManager.USBDevicePort.DeviceList[0]);
                } else {
                    var dataSource = new SelectDeviceViewModel(_DataManager.USBDevicePort.DeviceList);
                    var view = new ViewSelectDevice();
                    EventHandler closeHandler = null;
                    // The close handler removes itself before closing the view, so the view
                    // model's RequestClose event no longer refers to the closed view.
                    closeHandler = (sender, args) => {
                        dataSource.RequestClose -= closeHandler;
                        view.Close();
                    };
                    dataSource.RequestClose += closeHandler;
                    view.ShowInTaskbar = false;
                    WindowInteropHelper wndHelper = new WindowInteropHelper(view);
                    wndHelper.Owner = mainWindowHandle;
                    view.DataContext = dataSource;
                    view.ShowDialog();
                    // Cancelling the chooser leaves SelectedItem empty and ends here, again
                    // skipping the StatusChanged below.
                    if (String.IsNullOrEmpty(dataSource.SelectedItem)) return;
                    ConnectToAmplifier(dataSource.SelectedItem);
                }
            }
            StatusChanged();
        }

        /// <summary>
        /// Runs actionToPerform inside a SimpleProgress shown in a modal locating window owned by
        /// the main window; the call returns when that dialog closes.
        /// </summary>
        public void ShowSimpleProgress(string messageToDisplay, Action actionToPerform) {
            var progress = new SimpleProgress(actionToPerform);
            var view = new LocatingDeviceWindow(messageToDisplay, progress) { ShowInTaskbar = false };
            WindowInteropHelper wndHelper = new WindowInteropHelper(view);

            wndHelper.Owner = mainWindowHandle;
            view.ShowDialog();
        }
        #endregion

        #region Device Observer Notifications

        /// <summary>
        ///   Called when amplifier is inserted
        /// </summary>
        public void UsbDeviceInserted(string serialNumber) {
        }

        /// <summary>
        ///   Called when amplifier is removed
        /// </summary>
        public void UsbDeviceRemoved(string serialNumber) {
            // Ignored unless a valid amplifier is connected and the removed serial matches its
            // device's serial number, so unplugging any other device leaves the link alone.
            if (App.AmpInstance == null || !App.AmpInstance.IsValid) return;
            if (serialNumber != App.AmpInstance.Device.DeviceInfo.SerialNumber) return;
            DisconnectFromAmplifier();
            StatusChanged();
        }
        #endregion

        #region DisconnectCommand
        ICommand _DisconnectCommand;
        public ICommand DisconnectCommand
        {
            get
            {
                return (_DisconnectCommand = _DisconnectCommand ?? new RelayCommand(cmd => DisconnectAmplifier()));
            }
        }

        /// <summary>
        /// Offers to write pending changes before dropping the link; unlike ConnectDisconnectAmp,
        /// it keeps the working-file labels.
        /// </summary>
        void DisconnectAmplifier() {
            CheckCurrentState();
            DisconnectFromAmplifier();
            StatusChanged();
        }
        #endregion

        #region RefreshCommand
        ICommand _RefreshCommand;
        public ICommand RefreshCommand
        {
            get
            {
                return (_RefreshCommand = _RefreshCommand ?? new RelayCommand(cmd => RefreshAmplifiers()));
            }
        }

        /// <summary>
        /// Reconnects to the same device. The identifier is read from the port's
        /// DeviceInfo.Description before disconnecting, then passed back with resetting true, which
        /// skips the first Pro prompt and the out-of-sync prompt. RestoreDspTask also calls this
        /// after a restore.
        /// </summary>
        void RefreshAmplifiers() {
            var serialNumber = _DataManager.USBDevicePort.DeviceInfo.Description;
            DisconnectFromAmplifier();
            ConnectToAmplifier(serialNumber, true);
            StatusChanged();
        }
        #endregion
        #region ResetToFactoryCommand
        ICommand _resetToFactoryCommand;
        public ICommand ResetToFactoryCommand
        {
            get
            {
                return (_resetToFactoryCommand = _resetToFactoryCommand ?? new RelayCommand(cmd => ResetToFactory()));
            }
        }

        /// <summary>
        /// Reconnects only after the user confirms with true. ConnectToAmplifier then loads the
        /// factory defaults and writes them with a DSP update and reset, without asking again.
        /// </summary>
        void ResetToFactory() {
            bool? result = new bool?(true);
            result = new RestToFactory("Are you sure you want to reset amplifier to factory defaults?").ShowDialog();

            if (result.HasValue)
            {
                if (result.GetValueOrDefault() && result.HasValue)
                {
                    // Captured before the disconnect, the same way as in RefreshAmplifiers.
                    var serialNumber = _DataManager.USBDevicePort.DeviceInfo.Description;
                    DisconnectFromAmplifier();
                    ConnectToAmplifier(serialNumber, true, RestType.Factory);
                    StatusChanged();
                }
            }
        }
        #endregion
        #region ResetToTestCommand

        ICommand _resetToTestCommand;
        public ICommand ResetToTestCommand
        {
            get
            {
                return (_resetToTestCommand = _resetToTestCommand ?? new RelayCommand(cmd => ResetToTest()));
            }
        }

        /// <summary>
        /// Nothing is confirmed here: the RestType.Test path in ConnectToAmplifier asks before
        /// loading the test defaults and disconnects if the user declines.
        /// </summary>
        void ResetToTest()
        {
            var serialNumber = _DataManager.USBDevicePort.DeviceInfo.Description;
            DisconnectFromAmplifier();
            ConnectToAmplifier(serialNumber, true, RestType.Test);
            StatusChanged();
        }

        /// <summary>
        /// The test reset controls show only when App.IsAdmin is set.
        /// </summary>
        public Visibility TestModeVisibility
        {
            get
            {
                return App.IsAdmin ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        #endregion

        #region Status Message Event Handler
        /// <summary>
        /// Status text is set on the calling thread, while the log write is posted to the
        /// synchronization context captured when this view model was built, so LogItems is changed
        /// only on that context.
        /// </summary>
        void StatusMessageAvailable(object sender, StatusMessageEventArg e) {
            StatusText.Value = e.StatusMessage;
            LogMessages d = WriteToLogWindow;
            _SyncContext.Post(c =>
            {
                d(e.StatusMessage);
            }, null);
        }

        /// <summary>
        /// Use the synchronization context associated with this instance. 
        /// </summary>
        private readonly SynchronizationContext _SyncContext = AsyncOperationManager.SynchronizationContext;
        #endregion

        #region QueryConfiguration Commands

        ICommand mQueryConfigCommand;
        public ICommand QueryConfigCommand
        {
            get
            {
                return mQueryConfigCommand ?? (mQueryConfigCommand = new RelayCommand(cmd => QueryConfig(), parm => IsConnected));
            }
        }

        /// <summary>
        /// Gets the query config data
        /// </summary>
        public void QueryConfig() {
            // Sends ConfigLoadPages together with the responses that make up its reply: the
            // config-load-finished marker and a firmware version reply.
            List<DeviceResponse> responses = new List<DeviceResponse> {
                      DeviceResponse.ConfigLoadFinished,
                      DeviceResponse.FirmwareVersion,
            };

            App.AmpInstance.ExecuteCommand(DeviceCommand.ConfigLoadPages, responses);
        }

        ICommand mQueryFirmwareCommand;
        public ICommand QueryFirmwareCommand
        {
            get
            {
                return mQueryFirmwareCommand ?? (mQueryFirmwareCommand = new RelayCommand(cmd => QueryFirmware(), parm => IsConnected));
            }
        }

        /// <summary>
        /// Gets the firmware version
        /// </summary>
        public void QueryFirmware() {
            // Sends FirmwareQuery with the firmware-query-finished marker and a firmware version
            // reply as the expected responses.
            List<DeviceResponse> responses = new List<DeviceResponse> {
                      DeviceResponse.FirmwareQueryFinished,
                      DeviceResponse.FirmwareVersion,
            };

            App.AmpInstance.ExecuteCommand(DeviceCommand.FirmwareQuery, responses);
        }
        #endregion

        #region Read/Write Dsp Register Commands

        ICommand mReadDspRegisterCommand;
        public ICommand ReadDspRegisterCommand
        {
            get
            {
                return mReadDspRegisterCommand ?? (mReadDspRegisterCommand = new RelayCommand(cmd => ReadDspRegister(), parm => IsConnected));
            }
        }

        /// <summary>
        /// Reads a dsp register
        /// </summary>
        public void ReadDspRegister() {
            App.AmpInstance.ReadDspRegister(0x00, 0x04);
        }

        ICommand mWriteDspRegisterCommand;
        public ICommand WriteDspRegisterCommand
        {
            get
            {
                return mWriteDspRegisterCommand ?? (mWriteDspRegisterCommand = new RelayCommand(cmd => WriteDspRegister(), parm => IsConnected));
            }
        }

        /// <summary>
        /// Writes a dsp register
        /// </summary>
        public void WriteDspRegister() {
        }
        #endregion

        #region Dsp Memory Commands

        ICommand mReadDspFlashMemoryCommand;
        public ICommand ReadDspSelfBootImageCommand
        {
            get
            {
                return mReadDspFlashMemoryCommand ?? (mReadDspFlashMemoryCommand = new RelayCommand(cmd => ReadDspSelfBootImage(), parm => IsConnected));
            }
        }

        /// <summary>
        /// Reads dsp self boot image
        /// </summary>
        public void ReadDspSelfBootImage() {
            // Sends MemoryLoadPages but expects the same response pair as QueryFirmware.
            List<DeviceResponse> responses = new List<DeviceResponse> {
                      DeviceResponse.FirmwareQueryFinished,
                      DeviceResponse.FirmwareVersion,
            };
            App.AmpInstance.ExecuteCommand(DeviceCommand.MemoryLoadPages, responses);
        }

        ICommand mUploadDspSelfBootImageCommand;
        public ICommand UploadDspSelfBootImageCommand
        {
            get
            {
                return mUploadDspSelfBootImageCommand ?? (mUploadDspSelfBootImageCommand = new RelayCommand(cmd => UploadDspSelfBootImage(), parm => IsConnected));
            }
        }

        /// <summary>
        /// Uploads dsp self boot image
        /// </summary>
        public void UploadDspSelfBootImage() {
            // Only existing .dat files can be chosen; cancelling or closing the dialog returns
            // without touching mParsedData.
            OpenFileDialog openFileDialog = new OpenFileDialog {
                CheckFileExists = true, CheckPathExists = true, Filter = "Data Files(*.dat)|*.dat"
            };
            bool? nullable = openFileDialog.ShowDialog();
            if ((nullable == null) || (nullable == false)) return;
            // The lines are converted together by DataManager.ConvertHextoBytes. The result
            // replaces mParsedData and is written to the amplifier at once through
            // UpdateDspSelfBoot.
            string[] readArray = File.ReadAllLines(openFileDialog.FileName);
            mParsedData = DataManager.ConvertHextoBytes(readArray);
            StatusChanged();

            UpdateDspSelfBoot();
        }

        ICommand _UpdateCommand;
        public ICommand UpdateDspSelfBootCommand
        {
            get
            {
                return (_UpdateCommand = _UpdateCommand ?? new RelayCommand(cmd => UpdateDspSelfBoot(), parm => CanCommandAmplifier));
            }
        }

        /// <summary>
        /// Writes dsp self boot image
        /// </summary>
        public void UpdateDspSelfBoot() {
            // Writes whatever mParsedData holds; before any upload, that is the empty list created
            // at field initialisation.
            App.AmpInstance.WriteDspSelfBootMemory(mParsedData);
        }

        ICommand _UpCommand;
        public ICommand UpdateCommand
        {
            get
            {
                // Sends pending changes only while CanUpdateAmplifier holds.
                return (_UpCommand = _UpCommand ?? new RelayCommand(cmd => UpdateDspTask(), parm => CanUpdateAmplifier));
            }
        }

        ICommand mWriteDspFlashMemoryCommand;
        public ICommand WriteDspFlashMemoryCommand
        {
            get
            {
                return mWriteDspFlashMemoryCommand ?? (mWriteDspFlashMemoryCommand = new RelayCommand(cmd => WriteDspFlashMemory(), parm => IsConnected));
            }
        }

        /// <summary>
        /// Writes dsp flash memory
        /// </summary>
        public void WriteDspFlashMemory() {
        }
        #endregion

        #region Device Commands

        ICommand mReadFirmwareResponsesCommand;
        public ICommand ReadFirmwareResponsesCommand
        {
            get
            {
                return mReadFirmwareResponsesCommand ?? (mReadFirmwareResponsesCommand = new RelayCommand(cmd => ReadFirmwareResponses(), parm => IsConnected));
            }
        }

        /// <summary>
        /// Reads the firmware responses
        /// </summary>
        void ReadFirmwareResponses() {
            App.AmpInstance.ReadResponses();
        }

        ICommand mClearLogWindowCommand;
        ICommand mShowLogWindowCommand;
        ICommand mShowAboutCommand;
        ICommand mReadDisplayStatusCommand;
        ICommand mResetDSPCommand;
        ICommand mWriteDisplayCommand;
        ICommand mWriteDisplayImageCommand;
        ICommand mShowDelayChannel1Command;
        ICommand mShowDelayChannel2Command;
        ICommand mShowDelayChannel3Command;
        ICommand mShowDelayChannel4Command;
        ICommand mShowDelayChannel5Command;
        ICommand mShowDelayChannel6Command;
        ICommand mShowDelayChannel7Command;
        ICommand mShowDelayChannel8Command;
        ICommand mShowGainChannel1Command;
        ICommand mShowGainChannel2Command;
        ICommand mShowGainChannel3Command;
        ICommand mShowGainChannel4Command;
        ICommand mShowGainChannel5Command;
        ICommand mShowGainChannel6Command;
        ICommand mShowGainChannel7Command;
        ICommand mShowGainChannel8Command;
        ICommand mShowAdvancedChannel1Command;
        ICommand mShowAdvancedChannel2Command;
        ICommand mShowAdvancedChannel3Command;
        ICommand mShowAdvancedChannel4Command;
        ICommand mShowAdvancedChannel5Command;
        ICommand mShowAdvancedChannel6Command;
        ICommand mShowAdvancedChannel7Command;
        ICommand mShowAdvancedChannel8Command;
        ICommand mBackupCommand;
        ICommand mRestoreCommand;
        ICommand mShowTechSupportCommand;
        ICommand mShowHelpCommand;
        ICommand mShowGainCommand;
        ICommand mShowProgressCommand;

        /// <summary>
        /// Each command forwards to one handler; the channel commands pass the 1-based channel
        /// number.
        /// </summary>
        public ICommand ClearLogWindowCommand { get { return mClearLogWindowCommand ?? (mClearLogWindowCommand = new RelayCommand(cmd => ClearLogWindow())); } }
        public ICommand ShowLogWindowCommand { get { return mShowLogWindowCommand ?? (mShowLogWindowCommand = new RelayCommand(cmd => ShowLogWindow())); } }
        public ICommand ShowAboutCommand { get { return mShowAboutCommand ?? (mShowAboutCommand = new RelayCommand(cmd => ShowAbout())); } }
        public ICommand ReadDisplayStatusCommand { get { return mReadDisplayStatusCommand ?? (mReadDisplayStatusCommand = new RelayCommand(cmd => ReadDisplayStatus())); } }
        public ICommand ResetDSPCommand { get { return mResetDSPCommand ?? (mResetDSPCommand = new RelayCommand(cmd => ResetDSP())); } }
        public ICommand WriteDisplayCommand { get { return mWriteDisplayCommand ?? (mWriteDisplayCommand = new RelayCommand(cmd => WriteDisplay())); } }
        public ICommand WriteDisplayImageCommand { get { return mWriteDisplayImageCommand ?? (mWriteDisplayImageCommand = new RelayCommand(cmd => WriteDisplayImage())); } }
        public ICommand ShowDelayChannel1Command { get { return mShowDelayChannel1Command ?? (mShowDelayChannel1Command = new RelayCommand(cmd => OnShowChannelDelay(1))); } }
        public ICommand ShowDelayChannel2Command { get { return mShowDelayChannel2Command ?? (mShowDelayChannel2Command = new RelayCommand(cmd => OnShowChannelDelay(2))); } }
        public ICommand ShowDelayChannel3Command { get { return mShowDelayChannel3Command ?? (mShowDelayChannel3Command = new RelayCommand(cmd => OnShowChannelDelay(3))); } }
        public ICommand ShowDelayChannel4Command { get { return mShowDelayChannel4Command ?? (mShowDelayChannel4Command = new RelayCommand(cmd => OnShowChannelDelay(4))); } }
        public ICommand ShowDelayChannel5Command { get { return mShowDelayChannel5Command ?? (mShowDelayChannel5Command = new RelayCommand(cmd => OnShowChannelDelay(5))); } }
        public ICommand ShowDelayChannel6Command { get { return mShowDelayChannel6Command ?? (mShowDelayChannel6Command = new RelayCommand(cmd => OnShowChannelDelay(6))); } }
        public ICommand ShowDelayChannel7Command { get { return mShowDelayChannel7Command ?? (mShowDelayChannel7Command = new RelayCommand(cmd => OnShowChannelDelay(7))); } }
        public ICommand ShowDelayChannel8Command { get { return mShowDelayChannel8Command ?? (mShowDelayChannel8Command = new RelayCommand(cmd => OnShowChannelDelay(8))); } }
        public ICommand ShowGainChannel1Command { get { return mShowGainChannel1Command ?? (mShowGainChannel1Command = new RelayCommand(cmd => OnShowChannelGain(1))); } }
        public ICommand ShowGainChannel2Command { get { return mShowGainChannel2Command ?? (mShowGainChannel2Command = new RelayCommand(cmd => OnShowChannelGain(2))); } }
        public ICommand ShowGainChannel3Command { get { return mShowGainChannel3Command ?? (mShowGainChannel3Command = new RelayCommand(cmd => OnShowChannelGain(3))); } }
        public ICommand ShowGainChannel4Command { get { return mShowGainChannel4Command ?? (mShowGainChannel4Command = new RelayCommand(cmd => OnShowChannelGain(4))); } }
        public ICommand ShowGainChannel5Command { get { return mShowGainChannel5Command ?? (mShowGainChannel5Command = new RelayCommand(cmd => OnShowChannelGain(5))); } }
        public ICommand ShowGainChannel6Command { get { return mShowGainChannel6Command ?? (mShowGainChannel6Command = new RelayCommand(cmd => OnShowChannelGain(6))); } }
        public ICommand ShowGainChannel7Command { get { return mShowGainChannel7Command ?? (mShowGainChannel7Command = new RelayCommand(cmd => OnShowChannelGain(7))); } }
        public ICommand ShowGainChannel8Command { get { return mShowGainChannel8Command ?? (mShowGainChannel8Command = new RelayCommand(cmd => OnShowChannelGain(8))); } }
        public ICommand ShowAdvancedChannel1Command { get { return mShowAdvancedChannel1Command ?? (mShowAdvancedChannel1Command = new RelayCommand(cmd => OnShowChannelAdvanced(1))); } }
        public ICommand ShowAdvancedChannel2Command { get { return mShowAdvancedChannel2Command ?? (mShowAdvancedChannel2Command = new RelayCommand(cmd => OnShowChannelAdvanced(2))); } }
        public ICommand ShowAdvancedChannel3Command { get { return mShowAdvancedChannel3Command ?? (mShowAdvancedChannel3Command = new RelayCommand(cmd => OnShowChannelAdvanced(3))); } }
        public ICommand ShowAdvancedChannel4Command { get { return mShowAdvancedChannel4Command ?? (mShowAdvancedChannel4Command = new RelayCommand(cmd => OnShowChannelAdvanced(4))); } }
        public ICommand ShowAdvancedChannel5Command { get { return mShowAdvancedChannel5Command ?? (mShowAdvancedChannel5Command = new RelayCommand(cmd => OnShowChannelAdvanced(5))); } }
        public ICommand ShowAdvancedChannel6Command { get { return mShowAdvancedChannel6Command ?? (mShowAdvancedChannel6Command = new RelayCommand(cmd => OnShowChannelAdvanced(6))); } }
        public ICommand ShowAdvancedChannel7Command { get { return mShowAdvancedChannel7Command ?? (mShowAdvancedChannel7Command = new RelayCommand(cmd => OnShowChannelAdvanced(7))); } }
        public ICommand ShowAdvancedChannel8Command { get { return mShowAdvancedChannel8Command ?? (mShowAdvancedChannel8Command = new RelayCommand(cmd => OnShowChannelAdvanced(8))); } }
        public ICommand RestoreCommand { get { return mRestoreCommand ?? (mRestoreCommand = new RelayCommand(cmd => OnRestoreCommand())); } }
        public ICommand BackupCommand { get { return mBackupCommand ?? (mBackupCommand = new RelayCommand(cmd => OnBackupCommand())); } }
        public ICommand ShowTechSupportCommand { get { return mShowTechSupportCommand ?? (mShowTechSupportCommand = new RelayCommand(cmd => OnShowTechSupport())); } }
        public ICommand ShowHelpCommand { get { return mShowHelpCommand ?? (mShowHelpCommand = new RelayCommand(cmd => OnShowHelp())); } }
        public ICommand ShowGainCommand { get { return mShowGainCommand ?? (mShowGainCommand = new RelayCommand(cmd => OnShowGain())); } }
        public ICommand ShowProgressCommand { get { return mShowProgressCommand ?? (mShowProgressCommand = new RelayCommand(cmd => OnShowProgress())); } }

        /// <summary>
        /// Restore code
        /// </summary>
        public void OnRestoreCommand() {
            // Only existing .pmadat files can be picked; cancelling ends here without any further
            // prompt.
            OpenFileDialog openFileDialog = new OpenFileDialog {
                CheckFileExists = true, 
                CheckPathExists = true, 
                Filter = "Data Files(*.pmadat)|*.pmadat"
            };
            bool? isChecked = openFileDialog.ShowDialog();
            if ((isChecked == null) || (isChecked == false)) return;

            // RestoreFromFile must return true before the file is written to the amplifier.
            bool? result = new RestoreFromFile().ShowDialog();
            if (result.GetValueOrDefault() && result.HasValue != false) {
                RestoreDspTask(openFileDialog.FileName);
            }
        }

        /// <summary>
        /// Restores the amplifier from the file under a modal progress window, reconnects through
        /// RefreshAmplifiers, then records the working file. The labels are set after reconnecting:
        /// restoring hall.pmadat shows "Working File: hall.pmadat" with an empty suffix until the
        /// next modification event.
        /// </summary>
        void RestoreDspTask(string fileName) {
            var updateProgress = new UpdateTaskGroupProgress(App.AmpInstance.Restore(fileName));
            var view = new ProgressWindow(updateProgress) { ShowInTaskbar = false };
            WindowInteropHelper wndHelper = new WindowInteropHelper(view);

            wndHelper.Owner = mainWindowHandle;
            view.ShowDialog();
            RefreshAmplifiers();
            hasBeenRestoredFromFile = true;
            LoadedFile.Value = "Working File: " + Path.GetFileName(fileName);
            LoadedFileChanged.Value = "";
            Signal("LoadedFile");
            Signal("LoadedFileChanged");
        }

        /// <summary>
        /// Backup code
        /// </summary>
        public void OnBackupCommand() {
            // With unsent changes the user is asked first, and only a true result goes on to the
            // save dialog; an unmodified amp goes straight there. App.AmpInstance must not be
            // null.
            if (App.AmpInstance.IsModified) {
                var result = new BackupToFile().ShowDialog();
                if(result.GetValueOrDefault() && result.HasValue) BackupDspTask();
            } else {
                BackupDspTask();
            }
        }

        void BackupDspTask() {
            // OverwritePrompt asks before an existing file is replaced; Backup runs only when the
            // dialog returns true.
            SaveFileDialog dlg = new SaveFileDialog {  
                OverwritePrompt = true, 
                Filter = "Data Files(*.pmadat)|*.pmadat"
            };

            var result = dlg.ShowDialog();
            if (result.GetValueOrDefault() && result.HasValue) 
                App.AmpInstance.Backup(dlg.FileName);
        }

        /// <summary>
        /// Opens the tech support document
        /// </summary>
        public void OnShowTechSupport() {
            // Looks for the PDF next to the executing assembly and opens it with Process.Start;
            // when the file is missing nothing happens.
            string helpFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\TechSupport.pdf";
            if (File.Exists(helpFilePath)) {
                System.Diagnostics.Process.Start(helpFilePath);
            }
        }

        /// <summary>
        /// Opens the help document
        /// </summary>
        public void OnShowHelp() {
            string helpFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\HelpFile.pdf";
            if (File.Exists(helpFilePath)) {
                System.Diagnostics.Process.Start(helpFilePath);
            }
        }

        /// <summary>
        /// Opens the advanced dialog for a 1-based channel; any other number gives the view model a
        /// null channel. The window stays in _AdvancedInstance so DisconnectFromAmplifier can close
        /// it.
        /// </summary>
        public void OnShowChannelAdvanced(int chan)
        {
            _AdvancedInstance = null;
            _AdvancedInstance = new PRO.SoundTools.Features.Advanced.View();
            switch (chan)
            {
                case 1:
                    _AdvancedInstance.DataContext = new PRO.SoundTools.Features.Advanced.ViewModel(App.AmpInstance.Channel1);
                    break;
                case 2:
                    _AdvancedInstance.DataContext = new PRO.SoundTools.Features.Advanced.ViewModel(App.AmpInstance.Channel2);
                    break;
                case 3:
                    _AdvancedInstance.DataContext = new PRO.SoundTools.Features.Advanced.ViewModel(App.AmpInstance.Channel3);
                    break;
                case 4:
                    _AdvancedInstance.DataContext = new PRO.SoundTools.Features.Advanced.ViewModel(App.AmpInstance.Channel4);
                    break;
                case 5:
                    _AdvancedInstance.DataContext = new PRO.SoundTools.Features.Advanced.ViewModel(App.AmpInstance.Channel5);
                    break;
                case 6:
                    _AdvancedInstance.DataContext = new PRO.SoundTools.Features.Advanced.ViewModel(App.AmpInstance.Channel6);
                    break;
                case 7:
                    _AdvancedInstance.DataContext = new PRO.SoundTools.Features.Advanced.ViewModel(App.AmpInstance.Channel7);
                    break;
                case 8:
                    _AdvancedInstance.DataContext = new PRO.SoundTools.Features.Advanced.ViewModel(App.AmpInstance.Channel8);
                    break;
                default:
                    _AdvancedInstance.DataContext = new PRO.SoundTools.Features.Advanced.ViewModel(null);
                    break;
            }

            _AdvancedInstance.ShowInTaskbar = false;
            WindowInteropHelper wndHelper = new WindowInteropHelper(_AdvancedInstance);
            wndHelper.Owner = mainWindowHandle;
            _AdvancedInstance.ShowDialog();
        }

        public void OnShowChannelDelay(int chan)
        {
            // Stored while the modal dialog is open, so a disconnect can close it, and cleared
            // once ShowDialog returns.
            _DelayInstance = null;
            _DelayInstance = new PRO.SoundTools.Features.Delay.View();
            switch (chan)
            {
                case 1:
                    _DelayInstance.DataContext = new PRO.SoundTools.Features.Delay.ViewModel(App.AmpInstance.Channel1.Delay);
                    break;
                case 2:
                    _DelayInstance.DataContext = new PRO.SoundTools.Features.Delay.ViewModel(App.AmpInstance.Channel2.Delay);
                    break;
                case 3:
                    _DelayInstance.DataContext = new PRO.SoundTools.Features.Delay.ViewModel(App.AmpInstance.Channel3.Delay);
                    break;
                case 4:
                    _DelayInstance.DataContext = new PRO.SoundTools.Features.Delay.ViewModel(App.AmpInstance.Channel4.Delay);
                    break;
                case 5:
                    _DelayInstance.DataContext = new PRO.SoundTools.Features.Delay.ViewModel(App.AmpInstance.Channel5.Delay);
                    break;
                case 6:
                    _DelayInstance.DataContext = new PRO.SoundTools.Features.Delay.ViewModel(App.AmpInstance.Channel6.Delay);
                    break;
                case 7:
                    _DelayInstance.DataContext = new PRO.SoundTools.Features.Delay.ViewModel(App.AmpInstance.Channel7.Delay);
                    break;
                case 8:
                    _DelayInstance.DataContext = new PRO.SoundTools.Features.Delay.ViewModel(App.AmpInstance.Channel8.Delay);
                    break;
                default:
                    _DelayInstance.DataContext = new PRO.SoundTools.Features.Delay.ViewModel(null);
                    break;
            }
            _DelayInstance.ShowInTaskbar = false;
            WindowInteropHelper wndHelper = new WindowInteropHelper(_DelayInstance);
            wndHelper.Owner = mainWindowHandle;
            _DelayInstance.ShowDialog();
            _DelayInstance = null;
        }

        /// <summary>
        /// The same flow as OnShowChannelDelay, but it edits the channel's Gain and tracks the
        /// window in _GainInstance.
        /// </summary>
        public void OnShowChannelGain(int chan)
        {
            _GainInstance = null;
            _GainInstance = new PRO.SoundTools.Features.Gain.View();
            switch (chan)
            {
                case 1:
                    _GainInstance.DataContext = new PRO.SoundTools.Features.Gain.ViewModel(App.AmpInstance.Channel1.Gain);
                    break;
                case 2:
                    _GainInstance.DataContext = new PRO.SoundTools.Features.Gain.ViewModel(App.AmpInstance.Channel2.Gain);
                    break;
                case 3:
                    _GainInstance.DataContext = new PRO.SoundTools.Features.Gain.ViewModel(App.AmpInstance.Channel3.Gain);
                    break;
                case 4:
                    _GainInstance.DataContext = new PRO.SoundTools.Features.Gain.ViewModel(App.AmpInstance.Channel4.Gain);
                    break;
                case 5:
                    _GainInstance.DataContext = new PRO.SoundTools.Features.Gain.ViewModel(App.AmpInstance.Channel5.Gain);
                    break;
                case 6:
                    _GainInstance.DataContext = new PRO.SoundTools.Features.Gain.ViewModel(App.AmpInstance.Channel6.Gain);
                    break;
                case 7:
                    _GainInstance.DataContext = new PRO.SoundTools.Features.Gain.ViewModel(App.AmpInstance.Channel7.Gain);
                    break;
                case 8:
                    _GainInstance.DataContext = new PRO.SoundTools.Features.Gain.ViewModel(App.AmpInstance.Channel8.Gain);
                    break;
                default:
                    _GainInstance.DataContext = new PRO.SoundTools.Features.Gain.ViewModel(null);
                    break;
            }
            _GainInstance.ShowInTaskbar = false;
            WindowInteropHelper wndHelper = new WindowInteropHelper(_GainInstance);
            wndHelper.Owner = mainWindowHandle;
            _GainInstance.ShowDialog();
            _GainInstance = null;
        }

        /// <summary>
        /// Shows the gain view for the first channel
        /// </summary>
        public void OnShowGain() { 

            // Always channel 1, and not tracked in _GainInstance, so DisconnectFromAmplifier does
            // not close this window.
            var gainView = new PRO.SoundTools.Features.Gain.View();

            gainView.DataContext = new PRO.SoundTools.Features.Gain.ViewModel(App.AmpInstance.Channel1.Gain);
            gainView.ShowInTaskbar = false;
            WindowInteropHelper wndHelper = new WindowInteropHelper(gainView);
            wndHelper.Owner = mainWindowHandle;
            gainView.ShowDialog();
        }

        /// <summary>
        /// Shows the progress window
        /// </summary>
        public void OnShowProgress() {
            // A progress dialog that wraps an empty action.
            var progressView = new UploadDataProgress(()=>{});
            var parentWindow = new ProgressWindow(progressView) { ShowInTaskbar = false };
            WindowInteropHelper wndHelper = new WindowInteropHelper(parentWindow);

            wndHelper.Owner = mainWindowHandle;
            parentWindow.ShowDialog();
        }

        void ClearLogWindow() {
            // Empties the collection; WriteToLogWindow fills it again as messages arrive.
            LogItems.Clear();
        }


        void ShowLogWindow() {
        }

        private void PortDataAvailable(object sender, USBDataAvailableEventArg e) {
            ParseAndDisplayReadData(e.ReadData);
        }

        /// <summary>
        /// The first 8 bytes are split off as statusBytes and removed from the list, and each
        /// remaining byte becomes text through DataManager.GetCharString: a 12-byte frame puts 4
        /// converted bytes into the log. readData must hold at least 8 bytes, because RemoveRange
        /// throws on fewer.
        /// </summary>
        void ParseAndDisplayReadData(byte[] readData) {
            var statusBytes = readData.Take(8).ToArray();

            var bytesList = readData.ToList();
            bytesList.RemoveRange(0, 8);
            StringBuilder message = new StringBuilder();
            foreach (var bytes in bytesList) {
                message.Append(DataManager.GetCharString(bytes));
            }
            LogMessages d = WriteToLogWindow;
            // Posted rather than called, so the LogItems change and the LogMessage handlers run on
            // the captured context.
            _SyncContext.Post(e => d(message.ToString()), null);
        }

        private delegate void LogMessages (string message);
        /// <summary>
        /// Adds the message to LogItems and raises LogMessage with the same text.
        /// </summary>
        private void WriteToLogWindow (string message) {
            LogItems.Add(message);
            NotifyLogMessage(message);
        }

        private event EventHandler<StatusMessageEventArg> _LogMessage;
        /// <summary>
        /// The explicit add and remove forward to the private backing event.
        /// </summary>
        public event EventHandler<StatusMessageEventArg> LogMessage {
            add { _LogMessage += value; }
            remove { _LogMessage -= value; }
        }

        /// <summary>
        /// The delegate is copied first, so a handler removed between the null check and the call
        /// cannot cause a null reference.
        /// </summary>
        private void NotifyLogMessage(string message) {
            var handler = _LogMessage;

            if (handler != null)
                handler(this, new StatusMessageEventArg(message));
        }

        /// <summary>
        /// Gets the log items
        /// </summary>
        public ObservableCollection<string> LogItems {
            get { return mLogItems; }
        }

        public void ShowAbout() {
            var about = new About() { ShowInTaskbar = false };
            WindowInteropHelper wndHelper = new WindowInteropHelper(about);

            wndHelper.Owner = mainWindowHandle;
            about.ShowDialog();
        }

        /// <summary>
        /// Reads the display strings on the amp
        /// </summary>
        public void ReadDisplayStatus() {
            App.AmpInstance.ReadDisplayStatus();
        }

        /// <summary>
        /// Resets the DSP
        /// </summary>
        public void ResetDSP() {
            App.AmpInstance.ResetDSP();
        }

        /// <summary>
        /// Writes the display using a string
        /// </summary>
        public void WriteDisplay() {
            App.AmpInstance.WriteDisplayThread(0, App.AmpInstance.DisplayText);
        }

        /// <summary>
        /// Writes the display using a bitmap
        /// </summary>
        public void WriteDisplayImage() {
        }

        #endregion

        #region Data
        /// <summary>
        /// The last self-boot image parsed from a .dat file; UpdateDspSelfBoot writes it.
        /// </summary>
        private List<byte> mParsedData = new List<byte>();
        /// <summary>
        /// Backing store for LogItems. It is never replaced, so bindings keep the same collection.
        /// </summary>
        ObservableCollection<string> mLogItems = new ObservableCollection<string>();
        #endregion
    }
}
