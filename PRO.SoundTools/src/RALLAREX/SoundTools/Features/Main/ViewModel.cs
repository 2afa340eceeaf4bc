/*
 * Drives the main window of an amplifier configurator. It finds a USB-attached amplifier, builds
 * the shared App.AmpInstance from it, and exposes bindable flags, texts and relay commands for
 * per-channel gain, delay, bridging, power and advanced settings. A connection runs through
 * ConnectDisconnectAmp, ConnectToAmplifier and InstantiateAmplifier, and the reset, restore and
 * failure flows end in DisconnectFromAmplifier. Most bound properties read App.AmpInstance
 * directly instead of keeping state, so every change to the amplifier, its validity or the
 * connection must be followed by StatusChanged, which re-signals them. Init must run before any
 * connect, because it creates the channel arrays and hooks the port events that later steps use.
 */
namespace RALLAREX.SoundTools.Features.Main {
   using RALLAREX.SoundTools.Design.UserControls;
   using RALLAREX.SoundTools.Events;
   using RALLAREX.SoundTools.Features.QuickDucking;
   using RALLAREX.SoundTools.Features.Ducking;
   using RALLAREX.SoundTools.Features.BassManagement;
   using RALLAREX.SoundTools.Features.Gain;
   using RALLAREX.SoundTools.Features.Delay;
   using RALLAREX.SoundTools.Features.Advanced;
   using RALLAREX.SoundTools.Model;
   using Microsoft.Win32;
   using RALBEVAN.Communication;
   using RALBEVAN.Devices;
   using RALBEVAN.Events;
   using RALBEVAN.Framework;
   using RALBEVAN.Framework.Commands;
   using System;
   using System.Reactive.Linq;
   using System.Threading;
   using System.Windows;
   using System.Windows.Input;
   using System.Windows.Media.Imaging;
   using System.ComponentModel;
   using System.Collections.Generic;
   using System.Reflection;
   using RALLAREX;
   using System.Configuration;
   using System.Diagnostics;
   using System.Collections.ObjectModel;
   using System.Linq;
   using System.Text;
   using System.IO;


   /// <summary>
   /// Holds one amplifier session at a time through App.AmpInstance, which the rest of the
   /// application shares. The fields below keep the open child windows, the lazily created
   /// commands, the last uploaded boot image and the captured UI synchronization context.
   /// </summary>
   public class ViewModel : WorkspaceViewModel, IEventTarget {
      public string Test2 = "Test2";
      /// <summary>
      /// Owns the USB port used for scanning, connecting, reading data and reporting progress. It
      /// is created in the constructor and kept for the whole lifetime of this view model.
      /// </summary>
      private readonly DataManager _DataManager;
      /// <summary>
      /// Owner for every modal dialog opened here, and copied onto each amplifier built by
      /// InstantiateAmplifier. It is assigned from outside, so a dialog opened before that gets a
      /// null Owner.
      /// </summary>
      public View _mainView;
      /// <summary>
      /// Parent passed to the AmpOutOfSync power-cycle prompts in the reset and restore flows;
      /// assigned through the ViewWindow property.
      /// </summary>
      private Window _viewWindow;
      private string _ProgramVersionNumber;
      /// <summary>
      /// Chooses whether a later amplifier modification marks the loaded-file caption with " -
      /// MODIFIED". It is set to false by InitializeVariables and again when ConnectDisconnectAmp
      /// disconnects.
      /// </summary>
      private bool hasBeenRestoredFromFile;

      /// <summary>
      /// Loaded once for the type from the application's pack resources and shared by every
      /// instance; served unchanged through ButtonOnImage and LedOnImage.
      /// </summary>
      private static BitmapImage ledOnButton = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/BlueButtonLedOn.png"));
      private static BitmapImage ledOn = new BitmapImage(new Uri(@"pack://application:,,,/PRO.SoundTools;component/Resources/BlueLedOn.png"));

      private RelayCommand _UpdateCommand;
      private RelayCommand mUpdateDspSelfBootCommand;
      private RelayCommand _RefreshCommand;
      private bool _IsCommandWindowEnabled;
      private bool _IsAdvancedEnabled;
      private string _ConnectionStatus = "Disconnected";
      private RelayCommand _ConnectDisconnectCommand;
      private RelayCommand _resetToFactoryCommand;
      private RelayCommand _resetToTestCommand;
      /// <summary>
      /// Bytes of the last boot image converted by UploadDspSelfBootImage. It starts as an empty
      /// list, so UpdateDspSelfBoot and WriteDspFlashMemory send an empty list until a file has
      /// been loaded.
      /// </summary>
      private List<byte> mParsedData = new List<byte>();
      /// <summary>
      /// Backing list for LogItems. It is appended only through WriteToLogWindow, which always
      /// reaches it by a post to _SyncContext, and it is cleared by ClearLogWindow.
      /// </summary>
      private ObservableCollection<string> mLogItems = new ObservableCollection<string>();
      private RelayCommand mQueryConfigCommand;
      private RelayCommand mQueryFirmwareCommand;
      private RelayCommand mUploadDspSelfBootImageCommand;
      private RelayCommand mClearLogWindowCommand;
      private RelayCommand mReadDspRegisterCommand;
      private RelayCommand mWriteDspRegisterCommand;
      private RelayCommand mReadDspFlashMemoryCommand;
      private RelayCommand mWriteDspFlashMemoryCommand;
      private RelayCommand mShowLogWindowCommand;
      private RelayCommand mReadFirmwareResponsesCommand;
      private RelayCommand mDisconnectCommand;
      private RelayCommand mShowAboutCommand;
      private RelayCommand mReadDisplayStatusCommand;
      private RelayCommand mResetDSPCommand;
      private RelayCommand mWriteDisplayCommand;
      private RelayCommand mWriteDisplayImageCommand;

      /// <summary>
      /// Captured during construction, so it is the context of the thread that creates the view
      /// model. StatusMessageAvailable and ParseAndDisplayReadData post their log writes through
      /// it, because port events can arrive on other threads.
      /// </summary>
      private readonly SynchronizationContext _SyncContext = AsyncOperationManager.SynchronizationContext;
      private RelayCommand mShowDelayChannel1Command;
      private RelayCommand mShowDelayChannel2Command;
      private RelayCommand mShowDelayChannel3Command;
      private RelayCommand mShowDelayChannel4Command;
      private RelayCommand mShowDelayChannel5Command;
      private RelayCommand mShowDelayChannel6Command;
      private RelayCommand mShowDelayChannel7Command;
      private RelayCommand mShowDelayChannel8Command;

      private RelayCommand mShowGainChannel1Command;
      private RelayCommand mShowGainChannel2Command;
      private RelayCommand mShowGainChannel3Command;
      private RelayCommand mShowGainChannel4Command;
      private RelayCommand mShowGainChannel5Command;
      private RelayCommand mShowGainChannel6Command;
      private RelayCommand mShowGainChannel7Command;
      private RelayCommand mShowGainChannel8Command;


      private RelayCommand mShowAdvancedChannel1Command;
      private RelayCommand mShowAdvancedChannel2Command;
      private RelayCommand mShowAdvancedChannel3Command;
      private RelayCommand mShowAdvancedChannel4Command;
      private RelayCommand mShowAdvancedChannel5Command;
      private RelayCommand mShowAdvancedChannel6Command;
      private RelayCommand mShowAdvancedChannel7Command;
      private RelayCommand mShowAdvancedChannel8Command;

      private RelayCommand mShowBassManChannel1Command;
      private RelayCommand mShowBassManChannel2Command;

      private RelayCommand mShowDuckingChannel1Command;
      private RelayCommand mShowDuckingChannel2Command;
      private RelayCommand mShowDuckingChannel3Command;
      private RelayCommand mShowDuckingChannel4Command;
      private RelayCommand mShowDuckingChannel5Command;
      private RelayCommand mShowDuckingChannel6Command;
      private RelayCommand mShowDuckingChannel7Command;
      private RelayCommand mShowDuckingChannel8Command;

      private RelayCommand mShowQuickDuckingCommand;
      private QuickDucking.View _QuickDucking;
      private RelayCommand mRestoreCommand;
      private RelayCommand mBackupCommand;
      private RelayCommand mShowTechSupportCommand;
      private RelayCommand mShowHelpCommand;
      private Ducking.View _Ducking;
      private BassManagement.View _BassManagement;
      private RelayCommand mShowGainCommand;
      private RelayCommand mShowProgressCommand;
      /// <summary>
      /// Open child windows are kept in fields so that DisconnectFromAmplifier can close the
      /// Advanced, Delay and Gain windows when the connection ends while one of them is showing.
      /// </summary>
      private Advanced.View _AdvancedInstance;
      private Delay.View _DelayInstance;
      private Gain.View _GainInstance;

      /// <summary>
      /// Subscribes to the two broker events before Init runs, so modification and failure events
      /// are handled from construction on, even before a connection exists.
      /// </summary>
      public ViewModel() {
         _DataManager = new DataManager();

         // Has no ObserveOnDispatcher, so OnAmplifierModified runs on whichever thread publishes
         // the event. It only re-signals properties and sets observable values.
         EventBroker.AsObservable<AmplifierModifiedEvent>().Do(OnAmplifierModified).Subscribe();

         // Failures are moved onto the dispatcher first because OnOperationFailed creates and
         // shows a modal window, and a WPF window must be created on the UI thread.
         EventBroker.AsObservable<OperationFailedEvent>().ObserveOnDispatcher().Do(OnOperationFailed).Subscribe();

      }

      private void OnOperationFailed(OperationFailedEvent brokerEvent) {

         // ShowDialog blocks until the user dismisses the error. Only then is the amplifier
         // disconnected and all bound state re-signalled, so the user reads the message while the
         // old state is still on screen.
         ErrorMessageWindow errorWindow = new ErrorMessageWindow(brokerEvent.FailureMessage);
         errorWindow.ShowDialog();

         DisconnectFromAmplifier();
         StatusChanged();
         return;


      }

      private void OnAmplifierModified(AmplifierModifiedEvent brokerEvent) {
         // Events that carry false are ignored completely. Nothing is re-signalled and the
         // loaded-file caption is left as it is.
         if (brokerEvent.AmplifierModified) {
            Signal("IsUpdateButtonVisible");

            // EQ text is re-read here because a modification can change which channels have EQ.
            // Gain and delay are not re-read here; the arrays are kept current by the
            // GainReadEvent and DelayReadEvent handlers instead.
            SetChannelHasEqValues();

            StatusChanged();

            // After a restore from file, the first modification sets the caption suffix to " -
            // MODIFIED". Otherwise the suffix is cleared to an empty string, and in both cases it
            // is signalled.
            if (hasBeenRestoredFromFile) {
               LoadedFileChanged.Value = " - MODIFIED";
               Signal("LoadedFileChanged");
            }
            else {
               LoadedFileChanged.Value = "";
               Signal("LoadedFileChanged");
            }
         }
      }

      /// <summary>
      /// Order matters. InitializeVariables creates the arrays and hooks the port events that
      /// ConnectDisconnectAmp relies on. Startup then tries to connect immediately: one amplifier
      /// found connects without asking, several open the picker, and none leaves the window
      /// disconnected.
      /// </summary>
      public void Init() {
         InitializeVariables();
         ConnectDisconnectAmp();
      }

      public Window ViewWindow {
         get { return _viewWindow; }
         set { _viewWindow = value; }
      }

      private void InitializeVariables() {
         Version v = Assembly.Load("PRO.SoundTools").GetName().Version;
         _ProgramVersionNumber = string.Format("{0}.{1}.{2}", v.Major, v.Minor, v.Build);

         XScaleValue = new Observable<double>(ConfigurationManager.AppSettings["ZoomFactor"] != null ? System.Convert.ToDouble(ConfigurationManager.AppSettings["ZoomFactor"]) : 1);
         YScaleValue = new Observable<double>(ConfigurationManager.AppSettings["ZoomFactor"] != null ? System.Convert.ToDouble(ConfigurationManager.AppSettings["ZoomFactor"]) : 1);
         StatusText = new Observable<string>("Ready");
         hasBeenRestoredFromFile = false;
         LoadedFile = new Observable<string>("");
         LoadedFileChanged = new Observable<string>("");


         // The Observable objects themselves were just replaced, so their property names are
         // signalled for the bindings to pick up the new instances.
         Signal("LoadedFile");
         Signal("LoadedFileChanged");
         Signal("StatusText");
         Signal("XScaleValue");
         Signal("YScaleValue");

         // Port data, status text and progress all arrive through these three handlers. Each call
         // to InitializeVariables adds another set of them, because += does not replace an
         // existing handler.
         _DataManager.USBDevicePort.DataAvailable += PortDataAvailable;
         _DataManager.USBDevicePort.StatusMessage += StatusMessageAvailable;
         _DataManager.USBDevicePort.ProgressChange += OnProgressChange;

         // Eight slots each, indexed by channel number minus one. A 4-channel amplifier fills only
         // slots 0 to 3, and slots 4 to 7 keep their earlier values, which are zeros or nulls
         // right after this allocation.
         ChannelGain = new double[8];
         ChannelDelay = new double[8];
         ChannelHasEq = new string[8];

         // Gain and delay reads reported by the device update the arrays through these handlers.
         // Like the modification handler, they are not marshalled to the dispatcher.
         EventBroker.AsObservable<GainReadEvent>().Do(OnGainChange).Subscribe();
         EventBroker.AsObservable<DelayReadEvent>().Do(OnDelayChange).Subscribe();
         StatusChanged();
      }

      /// <summary>
      /// Starts with an empty handler, so raising the event never finds it null.
      /// </summary>
      public event Action Disposed = () => { };

      private void OnGainChange(GainReadEvent gainEvent) {
         // Channel numbers are 1-based, so GainChannel 3 writes ChannelGain[2]. A channel number
         // of 0 or above 8 throws IndexOutOfRangeException.
         ChannelGain[gainEvent.GainChannel - 1] = gainEvent.DB;
         Signal("ChannelGain");
         Signal("IsUpdateButtonVisible");
         StatusChanged();

      }

      private void OnDelayChange(DelayReadEvent delayEvent) {
         // Uses the same 1-based mapping as the gain handler: DelayChannel 8 writes
         // ChannelDelay[7]. The value is in milliseconds, taken from the event's MS field.
         ChannelDelay[delayEvent.DelayChannel - 1] = delayEvent.MS;
         Signal("ChannelDelay");
         Signal("IsUpdateButtonVisible");
         StatusChanged();
      }

      /// <summary>
      /// Builds the window title from the trimmed version and the connection status. For example,
      /// version "2.3.145" while connected gives "PRO Configurator 2.3.145 - [Connected]". The
      /// bracketed part is _ConnectionStatus, which only ConnectToAmplifier and
      /// DisconnectFromAmplifier change.
      /// </summary>
      public string ProgramTitle {
         get {

            if (App.IsPro) {
               return "PRO Configurator " + _ProgramVersionNumber + " - [" + _ConnectionStatus + "]";
            }

            return "PRO Configurator " + _ProgramVersionNumber + " - [" + _ConnectionStatus + "]";
         }
      }

      /// <summary>
      /// Replaced only by InitializeVariables. Callers get the live array, so bindings see an
      /// element change only after Signal("ChannelGain") is raised.
      /// </summary>
      public double[] ChannelGain { get; private set; }

      public double[] ChannelDelay { get; private set; }

      public string[] ChannelHasEq { get; private set; }

      public Observable<double> XScaleValue { get; private set; }

      public Observable<double> YScaleValue { get; private set; }

      /// <summary>
      /// Set by StatusMessageAvailable directly on the thread that raised the status message. The
      /// log window, by contrast, is updated through _SyncContext.
      /// </summary>
      public Observable<string> StatusText { get; private set; }

      public Observable<string> LoadedFile { get; private set; }

      public Observable<string> LoadedFileChanged { get; private set; }

      public void ExecuteOnClose() { 
      }

      public void CloseAmpliferConnection() {
         // Gives the user a chance to push unsent changes to the amplifier before the port is
         // closed.
         CheckCurrentState();
         DisconnectFromAmplifier();
      }
      private void CheckCurrentState() {

         // There is nothing to save without a valid amplifier, and there is no prompt when nothing
         // has changed since the last push.
         if (App.AmpInstance == null || !App.AmpInstance.IsValid) { return; }
         if (!App.AmpInstance.IsModified) { return; }
         DataChangedView view = new DataChangedView();
         // Only an explicit true pushes the changes. False, or a dialog closed without an answer
         // (null), leaves them unsent and lets the caller go on to disconnect.
         bool? res = view.ShowDialog();
         if (res.HasValue && res.Value)
            UpdateDspTask();

      }

      /// <summary>
      /// Pushes the pending configuration through UpdateDsp(resetAfter) inside a modal progress
      /// window. With resetAfter true it returns as soon as the window closes, skipping the config
      /// XML refresh and the update-button signal. The factory, test and wizard reset paths of
      /// ConnectToAmplifier call it that way.
      /// </summary>
      private void UpdateDspTask(bool resetAfter) {

         UpdateTaskGroupProgress c = new UpdateTaskGroupProgress(App.AmpInstance.UpdateDsp(resetAfter));

         ProgressWindow view = new ProgressWindow(c) { ShowInTaskbar = false };
         view.Owner = _mainView;
         // ShowDialog blocks until the progress window is closed. Only after that is the
         // configuration XML refreshed and the update button re-evaluated.
         view.ShowDialog();

         if (resetAfter)
            return;

         App.AmpInstance.RefeshConfigXML();

         Signal("IsUpdateButtonVisible");
      }

      /// <summary>
      /// Same flow without the reset flag, used by UpdateCommand and by CheckCurrentState. After
      /// the progress window closes it always refreshes the configuration XML and re-signals
      /// IsUpdateButtonVisible, which reads IsModified.
      /// </summary>
      private void UpdateDspTask() {

         UpdateTaskGroupProgress c = new UpdateTaskGroupProgress(App.AmpInstance.UpdateDsp());

         ProgressWindow view = new ProgressWindow(c) { ShowInTaskbar = false };
         view.Owner = _mainView;
         view.ShowDialog();

         App.AmpInstance.RefeshConfigXML();

         Signal("IsUpdateButtonVisible");
      }

      /// <summary>
      /// True whenever an amplifier object exists, valid or not, so DisconnectFromAmplifier also
      /// runs its cleanup on an amplifier that is already marked invalid.
      /// </summary>
      private bool _IsValidDevice {
         get {
            return CurrentAmplifier != null;
         }
      }

      /// <summary>
      /// Returned as a string for a XAML binding: "945" in the PRO build and "890" otherwise.
      /// </summary>
      public string TitleLineLength {
         get {
            if (App.IsPro) {
               return "945";
            }
            return "890"; // Standard Software
         }
      }

      public BitmapImage ButtonOnImage {
         get {
            return ledOnButton;
         }
      }

      public BitmapImage LedOnImage {
         get {
            return ledOn;
         }
      }

      public string TitleImage {
         get {
            if (App.IsPro) {
               return "/PRO.SoundTools;component/Resources/PRO_Configurator_logo.png"; //PRO
            }
            return "/PRO.SoundTools;component/Resources/PRO_Configurator_logo.png"; // Standard Software
         }
      }

      /// <summary>
      /// Follows IsConnected, which also requires the device port to be open. A valid amplifier
      /// with a closed port therefore still shows the connect hint.
      /// </summary>
      public string AmpConnectToolTip {
         get {
            if (IsConnected) {
               return "Click to disconnect from RALLAREX";
            }
            return "Click to connect to RALLAREX";
         }
      }

      public string TitleImageAmp {
         get {
            if (IsConnected) {
               return "/PRO.SoundTools;component/Resources/ProAmpOn.png";
            }
            return "/PRO.SoundTools;component/Resources/ProAmpOff.PNG";
         }
      }

      /// <summary>
      /// The setter disconnects the current amplifier and stores the new one. It then calls
      /// ConnectToAmplifier with an empty description, which returns at once, so assigning only
      /// swaps App.AmpInstance and never opens a port.
      /// </summary>
      public Amplifier CurrentAmplifier {
         get { return App.AmpInstance; }
         set { ChangeAmplifier(value); ConnectToAmplifier("");  }
      }

      private void ChangeAmplifier(Amplifier device) {
         DisconnectFromAmplifier();
         App.AmpInstance = device;
         StatusChanged();
      }

      /// <summary>
      /// Selects the reset that ConnectToAmplifier performs after opening the port: None for a
      /// plain connect, Factory when called from ResetToFactory, and Test when called from
      /// ResetToTest.
      /// </summary>
      public enum RestType { None, Factory, Test };

      /// <summary>
      /// Opens the named device and builds App.AmpInstance, then checks four cases in order. A
      /// wizard-configured amplifier must be factory-reset and always ends disconnected. An
      /// explicit reset type performs that reset. A PRO-configured amplifier on a non-PRO build
      /// must be factory-reset or it is disconnected. Otherwise the display sync check decides. The
      /// resetting flag changes the progress text and turns an out-of-sync refusal into a DSP
      /// reset.
      /// </summary>
      private void ConnectToAmplifier(string description, bool resetting = false, RestType restType = RestType.None) {

         // Starts true and becomes false only when the port fails to open or a dialog is declined.
         // It is bool? to match ShowDialog, where null means the dialog closed without an answer.
         bool? result = true;
         string progressMessage = "Connecting to RALLAREX...";

         if (resetting) {
            progressMessage = "Resetting the RALLAREX...";
         }

         // An empty description ends the call before any dialog or port access. CurrentAmplifier's
         // setter relies on this to swap amplifiers without connecting.
         if (string.IsNullOrEmpty(description)) {
            return;
         }

         Amplifier.ConfigureErrors error = Amplifier.ConfigureErrors.NoError;

         // Opening the port and configuring the amplifier run behind the modal progress window.
         // The lambda writes the captured result and error, which are read after
         // ShowSimpleProgress returns.
         ShowSimpleProgress(progressMessage, () => {

            if (!_DataManager.USBDevicePort.ConnectToAmplifier(description)) {
               result = false;
               return;
            }
            // On a failed configure, InstantiateAmplifier hands back a fresh null amplifier, so
            // App.AmpInstance is replaced whenever the port opened. The arrays are filled only
            // when the new amplifier reports IsValid.
            App.AmpInstance = InstantiateAmplifier(out error);
            if (App.AmpInstance.IsValid) {
               SetChannelGainValues();
               SetChannelDelayValues();
               SetChannelHasEqValues();
            }
         });

         // A wizard-configured amplifier cannot be kept as it is. Whether the user accepts the
         // reset or not, this branch ends disconnected and returns.
         if (error == Amplifier.ConfigureErrors.ConfigureByWizard) {

            result = new RestToFactory("This RALLAREX was configured with the Automator.  To continue, this RALLAREX must be reset to factory defaults.  Do you want to reset RALLAREX to factory defaults??").ShowDialog();
            if (result == true) {

               // On an 8-channel amplifier, bridging is reset and the bridge state is written to
               // flash before the configuration is pushed with resetAfter true. The user is then
               // asked to power-cycle the amplifier.
               App.AmpInstance.LoadFactoryConfiguration(_DataManager.USBDevicePort);

               if (App.AmpInstance.Is8ChannelAmp) {
                  App.AmpInstance.RestBridged();
                  App.AmpInstance.UpdateBridgeStateFlash();
               }

               UpdateDspTask(true);

               AmpOutOfSync restartAmp = new AmpOutOfSync(_viewWindow);
               restartAmp.WindowStartupLocation = WindowStartupLocation.CenterOwner;
               result = restartAmp.ShowDialog();
            }

            DisconnectFromAmplifier();
            StatusChanged();
            return;
         }
         else if (restType != RestType.None) {
            // Has no confirmation of its own, because ResetToFactory has already asked before
            // calling in. This branch always ends disconnected after the restart prompt.
            if (restType == RestType.Factory) {
               App.AmpInstance.LoadFactoryConfiguration(_DataManager.USBDevicePort);

               if (App.AmpInstance.Is8ChannelAmp) {
                  App.AmpInstance.RestBridged();
                  App.AmpInstance.UpdateBridgeStateFlash();
               }

               UpdateDspTask(true);
               AmpOutOfSync restartAmp = new AmpOutOfSync(_viewWindow);
               restartAmp.WindowStartupLocation = WindowStartupLocation.CenterOwner;
               result = restartAmp.ShowDialog();

               DisconnectFromAmplifier();
               StatusChanged();
               return;
            }
            else if (restType == RestType.Test) {
               // The test reset asks here, because ResetToTest calls in without asking. Declining
               // leaves the amplifier disconnected. Accepting pushes the test configuration and
               // continues to the display sync check with resetting true.
               result = new RestToFactory("Are you sure you want to reset RALLAREX to test defaults?").ShowDialog();
               if (result == true) {
                  App.AmpInstance.LoadTestConfiguration();

                  if (App.AmpInstance.Is8ChannelAmp) {
                     App.AmpInstance.RestBridged();
                     App.AmpInstance.UpdateBridgeStateFlash();
                  }

                  UpdateDspTask(true);
               }
               else {
                  DisconnectFromAmplifier();
                  StatusChanged();
                  return;
               }
            }
         }
         else if (App.AmpInstance != null && App.AmpInstance.HasProConfig && !App.IsPro) {
            // Reached only when neither the wizard error nor a reset type applies, and the
            // amplifier holds a PRO configuration on a non-PRO build. On a fresh connect the user
            // first sees the default RestToFactory dialog and then a confirmation; a refresh skips
            // straight to the confirmation. Declining either dialog disconnects.
            result = true;
            if (!resetting) {
               result = new RestToFactory().ShowDialog();
            }
            if (result == true) {
               result = new RestToFactory("Are you sure you want to reset RALLAREX to factory defaults?").ShowDialog();

               if (result == true) {
                  App.AmpInstance.LoadFactoryConfiguration(_DataManager.USBDevicePort);

                  if (App.AmpInstance.Is8ChannelAmp) {
                     App.AmpInstance.RestBridged();
                     App.AmpInstance.UpdateBridgeStateFlash();
                  }

                  App.AmpInstance.LoadFactoryConfiguration(_DataManager.USBDevicePort);
                  UpdateDspTask(true);
               }
               else {
                  DisconnectFromAmplifier();
                  StatusChanged();
                  return;
               }
            }
            else {
               DisconnectFromAmplifier();
               StatusChanged();
               return;
            }
         }

         // Result is false here only when the port failed to open, because each branch above that
         // saw a declined dialog has already returned.
         if (result == false) {
            ErrorMessageWindow errorWindow = new ErrorMessageWindow("Failed to connect to RALLAREX. If this error persists, please contact customer support.");
            errorWindow.ShowDialog();
            DisconnectFromAmplifier();
            StatusChanged();
            return;
         }

         // When IsDisplayInSync is false, a fresh connect is refused. The user is told to
         // power-cycle, and DisconnectAmplifier runs, which can first offer to push unsent
         // changes. During a refresh or reset the DSP is reset instead and the connection is kept
         // as Connected.
         if (!App.AmpInstance.IsDisplayInSync()) {
            result = true;
            if (!resetting) {
               ErrorMessageWindow errorWindow = new ErrorMessageWindow("RALLAREX has been modified with out saving. Please turn power off and then back on before connecting.");
               errorWindow.ShowDialog();
               DisconnectAmplifier();
               Signal("IsUpdateButtonVisible");
               return;
            }
            else if ((bool)result) {
               App.AmpInstance.ResetDSPThread();
               _ConnectionStatus = "Connected";
               StatusChanged();
            }
            else {
               DisconnectFromAmplifier();
            }
         }
         else {

            // Normal success path: marks the session Connected, re-signals every bound state and
            // announces the connection to LogMessage subscribers.
            _ConnectionStatus = "Connected";
            StatusChanged();

            NotifyLogMessage("Connected to RALLAREX.");
         }

         Signal("IsUpdateButtonVisible");
      }

      /// <summary>
      /// Copies each channel's HasEqText into the array, channels 5 to 8 only on an 8-channel
      /// amplifier. On a 4-channel amplifier, slots 4 to 7 keep whatever they held before. A null
      /// amplifier or a call made before InitializeVariables throws NullReferenceException.
      /// </summary>
      private void SetChannelHasEqValues() {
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
      /// Same pattern as the EQ copy, using each channel's Delay.MS. Slots 4 to 7 are written only
      /// for an 8-channel amplifier.
      /// </summary>
      private void SetChannelDelayValues() {
         ChannelDelay[0] = CurrentAmplifier.Channel1.Delay.MS;
         ChannelDelay[1] = CurrentAmplifier.Channel2.Delay.MS;
         ChannelDelay[2] = CurrentAmplifier.Channel3.Delay.MS;
         ChannelDelay[3] = CurrentAmplifier.Channel4.Delay.MS;
         if (CurrentAmplifier.Is8ChannelAmp) {
            ChannelDelay[4] = CurrentAmplifier.Channel5.Delay.MS;
            ChannelDelay[5] = CurrentAmplifier.Channel6.Delay.MS;
            ChannelDelay[6] = CurrentAmplifier.Channel7.Delay.MS;
            ChannelDelay[7] = CurrentAmplifier.Channel8.Delay.MS;
         }
         Signal("ChannelDelay");
      }

      /// <summary>
      /// Same pattern again, using each channel's Gain.DB. Like the other two copies, it raises a
      /// single signal for the whole array after all slots are written.
      /// </summary>
      private void SetChannelGainValues() {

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
      /// Builds a fresh amplifier, subscribes StatusMessageAvailable to it and configures it over
      /// the open port. On any error it is replaced by another new null amplifier that has no such
      /// subscription. Callers therefore always get a non-null object and must check the out error,
      /// which is ConfigureByWizard for wizard-configured units, as well as IsValid.
      /// </summary>
      internal Amplifier InstantiateAmplifier(out Amplifier.ConfigureErrors error) {

         Amplifier newDevice = Amplifier.CreateNullAmplifier();
         newDevice.Subscribe(StatusMessageAvailable);
         error = newDevice.ConfigureAmplifier(_DataManager.USBDevicePort);

         if (error != Amplifier.ConfigureErrors.NoError) {
            newDevice = Amplifier.CreateNullAmplifier();
         }

         // The main view is copied onto whichever amplifier is returned, including the replacement
         // built after an error.
         newDevice._mainView = _mainView;
         return newDevice;
      }

      /// <summary>
      /// Tears the session down in a fixed order. It drops the amplifier's subscriptions and closes
      /// any open Advanced, Delay or Gain window. It then switches pink noise off and marks the
      /// amplifier invalid while the port is still open. Last, it closes the port, re-signals and
      /// cleans up the event broker. App.AmpInstance itself is kept, not nulled.
      /// </summary>
      private void DisconnectFromAmplifier() {
         if (!_IsValidDevice) { return; }


         CurrentAmplifier.CleanupSubscriptions();

         if (_AdvancedInstance != null) {
            _AdvancedInstance.Close();
            _AdvancedInstance = null;
         }

         if (_DelayInstance != null) {
            _DelayInstance.Close();
            _DelayInstance = null;
         }

         if (_GainInstance != null) {
            _GainInstance.Close();
            _GainInstance = null;
         }


         CurrentAmplifier.PinkNoise = false;
         // Setting IsValid to false turns off CanCommandAmplifier, IsAmpValid, the
         // CanUpdateChannel flags and the power texts, because all of them test IsValid.
         CurrentAmplifier.IsValid = false;

         _DataManager.USBDevicePort.DisconnectFromAmplifier();
         _ConnectionStatus = "Disconnected";
         StatusChanged();
         EventBroker.Cleanup();
      }

      /// <summary>
      /// Re-signals every property derived from App.AmpInstance, since none of them stores its own
      /// value. Call it after any change to the amplifier, its validity, bridging or the connection
      /// status. A property missing from this list keeps showing its old value until it is
      /// signalled somewhere else.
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

      public double ProgressValue { get; set; }

      public string ProgressText { get; private set; }

      public Visibility ProgressTextVisibility { get; private set; }

      /// <summary>
      /// True only when the byte count is a multiple of 8. For example, 16 bytes pass, 12 fail, and
      /// an empty list passes.
      /// </summary>
      private bool ValidateParsedData() {
         if ((mParsedData.Count % 8) != 0)
            return false;
         else
            return true;
      }
      /// <summary>
      /// Copies the port's progress into ProgressValue and ProgressText and signals both. It runs
      /// on the thread that raises ProgressChange, without going through _SyncContext.
      /// </summary>
      private void OnProgressChange(object sender, ProgressEventArg e) {
         ProgressValue = e.CurrentProgress;
         ProgressText = e.ProgressText;
         Signal("ProgressValue");
         Signal("ProgressText");
      }

      public void SizeChanged(object sender, SizeChangedEventArgs e) {
      }

      /// <summary>
      /// Used as the CanExecute of UpdateCommand. It needs a valid amplifier that has unsent
      /// changes.
      /// </summary>
      public bool CanUpdateAmplifier {
         get {
            return CanCommandAmplifier && App.AmpInstance.IsModified;
         }
      }

      public bool CanCommandAmplifier {
         get {

            return App.AmpInstance != null && App.AmpInstance.IsValid;
         }
      }

      /// <summary>
      /// Stricter than CanCommandAmplifier, because the amplifier's device port must also be open.
      /// Most of the diagnostic commands use it as their CanExecute.
      /// </summary>
      public bool IsConnected {
         get {
            return CanCommandAmplifier && App.AmpInstance.Device.IsPortOpened;
         }
      }

      /// <summary>
      /// The setter also signals IsCommandWindowVisible, which is derived from this flag.
      /// </summary>
      public bool IsCommandWindowEnabled {
         get { return _IsCommandWindowEnabled; }
         set {
            _IsCommandWindowEnabled = value;
            Signal("IsCommandWindowEnabled");
            Signal("IsCommandWindowVisible");
         }
      }


      /// <summary>
      /// Visible only for a valid amplifier whose channel 3 is bridged. Otherwise it returns
      /// Hidden, not Collapsed, so the text keeps its layout space; channels 5 and 7 below follow
      /// the same rule.
      /// </summary>
      public Visibility IsBridgedChannel3TextVisible {
         get {
            if (App.AmpInstance != null && App.AmpInstance.IsValid) {
               if (App.AmpInstance.Channel3.IsBridged) {
                  return Visibility.Visible;
               }
               else {
                  return Visibility.Hidden;
               }
            }
            return Visibility.Hidden;
         }
      }

      public Visibility IsBridgedChannel5TextVisible {
         get {
            if (App.AmpInstance != null && App.AmpInstance.IsValid) {
               if (App.AmpInstance.Channel5.IsBridged) {
                  return Visibility.Visible;
               }
               else {
                  return Visibility.Hidden;
               }
            }
            return Visibility.Hidden;
         }
      }

      public Visibility IsBridgedChannel7TextVisible {
         get {
            if (App.AmpInstance != null && App.AmpInstance.IsValid) {
               if (App.AmpInstance.Channel7.IsBridged) {
                  return Visibility.Visible;
               }
               else {
                  return Visibility.Hidden;
               }
            }
            return Visibility.Hidden;
         }
      }

      /// <summary>
      /// The inverse of IsAmpValid: Visible when there is no amplifier or it is invalid, and Hidden
      /// once a valid one is connected.
      /// </summary>
      public Visibility IsDisconnectTextVisible {
         get {
            if (App.AmpInstance == null || !App.AmpInstance.IsValid)
               return Visibility.Visible;
            else
               return Visibility.Hidden;
         }
      }

      /// <summary>
      /// Returns Collapsed rather than Hidden, so a disabled command window takes no layout space.
      /// </summary>
      public Visibility IsCommandWindowVisible {
         get {
            if (IsCommandWindowEnabled) {
               return Visibility.Visible;
            }
            else {
               return Visibility.Collapsed;
            }
         }
      }

      public Visibility IsAmpVisible {
         get {
            if (App.AmpInstance != null && App.AmpInstance.IsValid) {
               return Visibility.Visible;
            }
            else {
               return Visibility.Hidden;
            }
         }
      }

      public int InitialShowDelay {
         get {
            return 1000;
         }
      }

      /// <summary>
      /// No amplifier, or an invalid one, gives a find-and-connect text; a valid amplifier gives
      /// the disconnect text. It is refreshed through StatusChanged.
      /// </summary>
      public string ConnectDisconnectToolTipText {
         get {
            if (App.AmpInstance != null) {
               if (!App.AmpInstance.IsValid) {
                  return "FIND AND CONNECT TO AMPLIFER";
               }
               else {
                  return "DISCONNECT FROM RALLAREX";
               }
            }
            return "FIND AND CONNECT TO RALLAREX";
         }
      }

      public string ConnectMenuText {
         get {
            if (App.AmpInstance != null) {
               if (!App.AmpInstance.IsValid) {
                  return "Connect";
               }
               else {
                  return "Disconnect";
               }
            }
            return "Connect";
         }
      }

      /// <summary>
      /// Grid lengths as strings for the XAML row definitions. The 8-channel rows get "1*" and a
      /// spacer of "6" only when Is8ChannelVisibility is Visible; otherwise both shrink to "0".
      /// </summary>
      public string RowHeight8ChannelSpacer {
         get {
            if (Is8ChannelVisibility != Visibility.Visible) {
               return "0";
            }
            return "6";
         }
      }

      public string RowHeight8Channel {
         get {
            if (Is8ChannelVisibility != Visibility.Visible) {
               return "0";
            }
            return "1*";
         }
      }

      /// <summary>
      /// Standard mode gives the column "3*" and advanced mode gives "auto". It follows
      /// IsAdvancedEnabled through IsAdvancedVisible, and IsAdvancedEnabled's setter signals it.
      /// </summary>
      public string CompensationWidth {
         get {
            if (IsAdvancedVisible != Visibility.Visible) {
               return "3*";
            }
            return "auto";
         }
      }

      public Visibility IsAdvancedVisible {
         get {
            if (!IsAdvancedEnabled) { return Visibility.Collapsed; }
            return Visibility.Visible;
         }
      }

      /// <summary>
      /// Fixed to Collapsed whatever the amplifier state; the bass-management flag below does the
      /// same.
      /// </summary>
      public Visibility IsDuckingVisible {
         get {
            return Visibility.Collapsed;
         }
      }
      public Visibility IsBassManVisible {
         get {
            return Visibility.Collapsed;
         }
      }

      /// <summary>
      /// True only for a valid 8-channel amplifier. It is used by the advanced-column visibilities
      /// for channels 4, 6 and 8.
      /// </summary>
      bool Is8Channel {
         get { return App.AmpInstance != null && App.AmpInstance.IsValid && App.AmpInstance.Is8ChannelAmp; }
      }

      /// <summary>
      /// Channel 4 exists on both amplifier sizes, so only a bridged channel 3 on an 8-channel
      /// amplifier collapses it. Any other case follows IsAdvancedColumnVisible. Channels 6 and 8
      /// below collapse on anything other than an 8-channel amplifier, and also while they are
      /// bridged.
      /// </summary>
      public Visibility IsAdvancedColumnVisible8Channel4 {
         get {
            if (Is8Channel && BridgedChannel3) {
               return Visibility.Collapsed;
            }
            return IsAdvancedColumnVisible;
         }
      }
      public Visibility IsAdvancedColumnVisible8Channel6 {
         get {
            if (Is8Channel && !BridgedChannel5)
               return IsAdvancedColumnVisible;
            return Visibility.Collapsed;
         }
      }
      public Visibility IsAdvancedColumnVisible8Channel8 {
         get {
            if (Is8Channel && !BridgedChannel7)
               return IsAdvancedColumnVisible;
            return Visibility.Collapsed;
         }
      }
      public Visibility IsAdvancedColumnVisible8Channel {
         get {
            if (Is8Channel)
               return IsAdvancedColumnVisible;
            return Visibility.Collapsed;
         }
      }
      /// <summary>
      /// The summary column shows only in standard mode and only when at least one channel has
      /// advanced settings; turning advanced mode on collapses it. For example, advanced mode off
      /// with channel 2 holding settings gives Visible.
      /// </summary>
      public Visibility IsAdvancedColumnVisible {
         get {
            if (IsAdvancedEnabled || !hasAdvancedSettings)
               return Visibility.Collapsed;
            return Visibility.Visible;
         }
      }

      /// <summary>
      /// ORs HasAdvSettings across all eight channels; no amplifier gives false. Unlike most
      /// properties here, it does not check IsValid.
      /// </summary>
      bool hasAdvancedSettings {
         get {
            if (CurrentAmplifier == null) {
               return false;
            }

            return CurrentAmplifier.Channel1.HasAdvSettings ||
                   CurrentAmplifier.Channel2.HasAdvSettings ||
                   CurrentAmplifier.Channel3.HasAdvSettings ||
                   CurrentAmplifier.Channel4.HasAdvSettings ||
                   CurrentAmplifier.Channel5.HasAdvSettings ||
                   CurrentAmplifier.Channel6.HasAdvSettings ||
                   CurrentAmplifier.Channel7.HasAdvSettings ||
                   CurrentAmplifier.Channel8.HasAdvSettings;
         }
      }

      public Visibility IsStandardVisible {
         get {
            if (IsAdvancedEnabled) { return Visibility.Collapsed; }
            return Visibility.Visible;
         }
      }

      /// <summary>
      /// Hidden without a valid amplifier. Otherwise it follows advanced mode: Visible when enabled
      /// and Collapsed when not.
      /// </summary>
      public Visibility IsAdvancedTextVisible {
         get {
            if (IsAmpValid) {
               if (!IsAdvancedEnabled) { return Visibility.Collapsed; }
               return Visibility.Visible;
            }
            return Visibility.Hidden;
         }
      }

      /// <summary>
      /// The bridging column is "60" wide for a valid 8-channel amplifier and "0" in every other
      /// case, matching IsBridgedVisible below.
      /// </summary>
      public string BridgedColumnWidth {
         get {
            if (CurrentAmplifier != null && CurrentAmplifier.IsValid && CurrentAmplifier.Is8ChannelAmp) {
               return "60";
            }
            return "0";
         }
      }

      public Visibility IsBridgedVisible {
         get {
            if (CurrentAmplifier != null && CurrentAmplifier.IsValid && CurrentAmplifier.Is8ChannelAmp) {
               return Visibility.Visible;
            }
            return Visibility.Collapsed;
         }
      }

      /// <summary>
      /// Shown while the amplifier has unsent changes. It checks IsModified only, not IsValid, and
      /// is re-signalled after updates and after gain, delay and modification events.
      /// </summary>
      public Visibility IsUpdateButtonVisible {
         get {
            if (CurrentAmplifier != null && CurrentAmplifier.IsModified) {
               return Visibility.Visible;
            }
            return Visibility.Hidden;
         }
      }
      /// <summary>
      /// Each HasDelayN and HasGainN below is true when that channel's value differs from exactly
      /// 0.0. So 0.5 ms counts, while -0.0 compares equal to 0.0 and does not. They read the
      /// channel whenever an amplifier object exists, valid or not.
      /// </summary>
      public bool HasDelay1 {
         get {
            return CurrentAmplifier != null && CurrentAmplifier.Channel1.Delay.MS != 0.0;
         }
      }
      public bool HasDelay2 {
         get {
            return CurrentAmplifier != null && CurrentAmplifier.Channel2.Delay.MS != 0.0;
         }
      }
      public bool HasDelay3 {
         get {
            return CurrentAmplifier != null && CurrentAmplifier.Channel3.Delay.MS != 0.0;
         }
      }
      public bool HasDelay4 {
         get {
            return CurrentAmplifier != null && CurrentAmplifier.Channel4.Delay.MS != 0.0;
         }
      }
      public bool HasDelay5 {
         get {
            return CurrentAmplifier != null && CurrentAmplifier.Channel5.Delay.MS != 0.0;
         }
      }
      public bool HasDelay6 {
         get {
            return CurrentAmplifier != null && CurrentAmplifier.Channel6.Delay.MS != 0.0;
         }
      }
      public bool HasDelay7 {
         get {
            return CurrentAmplifier != null && CurrentAmplifier.Channel7.Delay.MS != 0.0;
         }
      }
      public bool HasDelay8 {
         get {
            return CurrentAmplifier != null && CurrentAmplifier.Channel8.Delay.MS != 0.0;
         }
      }
      /// <summary>
      /// Same test as the delay flags, against the channel's Gain.DB, so any nonzero decibel value,
      /// positive or negative, gives true.
      /// </summary>
      public bool HasGain1 {
         get {
            return CurrentAmplifier != null && CurrentAmplifier.Channel1.Gain.DB != 0.0;
         }
      }
      public bool HasGain2 {
         get {
            return CurrentAmplifier != null && CurrentAmplifier.Channel2.Gain.DB != 0.0;
         }
      }
      public bool HasGain3 {
         get {
            return CurrentAmplifier != null && CurrentAmplifier.Channel3.Gain.DB != 0.0;
         }
      }
      public bool HasGain4 {
         get {
            return CurrentAmplifier != null && CurrentAmplifier.Channel4.Gain.DB != 0.0;
         }
      }
      public bool HasGain5 {
         get {
            return CurrentAmplifier != null && CurrentAmplifier.Channel5.Gain.DB != 0.0;
         }
      }
      public bool HasGain6 {
         get {
            return CurrentAmplifier != null && CurrentAmplifier.Channel6.Gain.DB != 0.0;
         }
      }
      public bool HasGain7 {
         get {
            return CurrentAmplifier != null && CurrentAmplifier.Channel7.Gain.DB != 0.0;
         }
      }
      public bool HasGain8 {
         get {
            return CurrentAmplifier != null && CurrentAmplifier.Channel8.Gain.DB != 0.0;
         }
      }

      /// <summary>
      /// Mirrors each channel's HasAdvEq flag and gives false when no amplifier object exists.
      /// These properties are re-signalled only from StatusChanged.
      /// </summary>
      public bool HasAdvancedEqs1 {
         get {
            return CurrentAmplifier != null && CurrentAmplifier.Channel1.HasAdvEq;
         }
      }
      public bool HasAdvancedEqs2 {
         get {
            return CurrentAmplifier != null && CurrentAmplifier.Channel2.HasAdvEq;
         }
      }
      public bool HasAdvancedEqs3 {
         get {
            return CurrentAmplifier != null && CurrentAmplifier.Channel3.HasAdvEq;
         }
      }
      public bool HasAdvancedEqs4 {
         get {
            return CurrentAmplifier != null && CurrentAmplifier.Channel4.HasAdvEq;
         }
      }
      public bool HasAdvancedEqs5 {
         get {
            return CurrentAmplifier != null && CurrentAmplifier.Channel5.HasAdvEq;
         }
      }
      public bool HasAdvancedEqs6 {
         get {
            return CurrentAmplifier != null && CurrentAmplifier.Channel6.HasAdvEq;
         }
      }
      public bool HasAdvancedEqs7 {
         get {
            return CurrentAmplifier != null && CurrentAmplifier.Channel7.HasAdvEq;
         }
      }
      public bool HasAdvancedEqs8 {
         get {
            return CurrentAmplifier != null && CurrentAmplifier.Channel8.HasAdvEq;
         }
      }

      /// <summary>
      /// Mirrors each channel's HasAdvSettings flag. This is the same flag hasAdvancedSettings ORs
      /// together to decide whether the summary column appears.
      /// </summary>
      public bool HasAdvancedSettings1 {
         get {
            return CurrentAmplifier != null && CurrentAmplifier.Channel1.HasAdvSettings;
         }
      }
      public bool HasAdvancedSettings2 {
         get {
            return CurrentAmplifier != null && CurrentAmplifier.Channel2.HasAdvSettings;
         }
      }
      public bool HasAdvancedSettings3 {
         get {
            return CurrentAmplifier != null && CurrentAmplifier.Channel3.HasAdvSettings;
         }
      }
      public bool HasAdvancedSettings4 {
         get {
            return CurrentAmplifier != null && CurrentAmplifier.Channel4.HasAdvSettings;
         }
      }
      public bool HasAdvancedSettings5 {
         get {
            return CurrentAmplifier != null && CurrentAmplifier.Channel5.HasAdvSettings;
         }
      }
      public bool HasAdvancedSettings6 {
         get {
            return CurrentAmplifier != null && CurrentAmplifier.Channel6.HasAdvSettings;
         }
      }
      public bool HasAdvancedSettings7 {
         get {
            return CurrentAmplifier != null && CurrentAmplifier.Channel7.HasAdvSettings;
         }
      }
      public bool HasAdvancedSettings8 {
         get {
            return CurrentAmplifier != null && CurrentAmplifier.Channel8.HasAdvSettings;
         }
      }

      /// <summary>
      /// Switching mode re-signals every property that reads IsAdvancedEnabled, directly or through
      /// IsAdvancedVisible. Properties derived only from the amplifier are left to StatusChanged.
      /// </summary>
      public bool IsAdvancedEnabled {
         get { return _IsAdvancedEnabled; }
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

      /// <summary>
      /// Same test as CanCommandAmplifier. Bindings and IsAdvancedTextVisible use this name.
      /// </summary>
      public bool IsAmpValid {
         get {
            return App.AmpInstance != null && App.AmpInstance.IsValid;
         }
      }

      /// <summary>
      /// The getter is false without a valid amplifier. The setter bridges or unbridges channels 3
      /// and 4 together inside a modal progress window. It sets both flags and recomputes each
      /// channel's power level from its channel number, its speaker's 100 W compressor threshold
      /// and its sub flag. It then calls UpdateBridgeState with 3, the lower channel of the pair,
      /// and the properties that depend on the pair are signalled at the end of that action.
      /// </summary>
      public bool BridgedChannel3 {
         get {
            return App.AmpInstance != null && App.AmpInstance.IsValid && App.AmpInstance.Channel3.IsBridged;
         }
         set {

            ShowSimpleProgress("Bridging Channel 3 to 4", () => {
               App.AmpInstance.Channel3.IsBridged = value;
               App.AmpInstance.Channel4.IsBridged = value;
               App.AmpInstance.Channel3.Power.Level = App.AmpInstance.GetSpeakerPowerModule(3, App.AmpInstance.Channel3.Speaker.CompressorThreshold100w, App.AmpInstance.Channel3.Speaker.IsSub);
               App.AmpInstance.Channel4.Power.Level = App.AmpInstance.GetSpeakerPowerModule(4, App.AmpInstance.Channel4.Speaker.CompressorThreshold100w, App.AmpInstance.Channel4.Speaker.IsSub);
               App.AmpInstance.UpdateBridgeState(3);

               Signal("PowerChan3");
               Signal("PowerChan4");
               Signal("BridgedChannel3");
               Signal("CanUpdateChannel4");
               Signal("IsBridgedChannel3TextVisible");
               Signal("BridgedChannel4Visibility");
               Signal("BridgedAdvancedChannel4Visibility");

            });
         }
      }

      /// <summary>
      /// Same flow as BridgedChannel3 for the 5-6 pair, ending with UpdateBridgeState(5) and
      /// signals for channels 5 and 6.
      /// </summary>
      public bool BridgedChannel5 {
         get {
            return App.AmpInstance != null && App.AmpInstance.IsValid && App.AmpInstance.Channel5.IsBridged;
         }
         set {

            ShowSimpleProgress("Bridging Channel 5 to 6", () => {
               App.AmpInstance.Channel5.IsBridged = value;
               App.AmpInstance.Channel6.IsBridged = value;
               App.AmpInstance.Channel5.Power.Level = App.AmpInstance.GetSpeakerPowerModule(5, App.AmpInstance.Channel5.Speaker.CompressorThreshold100w, App.AmpInstance.Channel5.Speaker.IsSub);
               App.AmpInstance.Channel6.Power.Level = App.AmpInstance.GetSpeakerPowerModule(6, App.AmpInstance.Channel6.Speaker.CompressorThreshold100w, App.AmpInstance.Channel6.Speaker.IsSub);
               App.AmpInstance.UpdateBridgeState(5);

               Signal("PowerChan5");
               Signal("PowerChan6");
               Signal("BridgedChannel5");
               Signal("CanUpdateChannel6");
               Signal("IsBridgedChannel5TextVisible");
               Signal("BridgedChannel6Visibility");
               Signal("BridgedAdvancedChannel6Visibility");
            });
         }
      }

      /// <summary>
      /// Same flow for the 7-8 pair, ending with UpdateBridgeState(7) and signals for channels 7
      /// and 8.
      /// </summary>
      public bool BridgedChannel7 {
         get {
            return App.AmpInstance != null && App.AmpInstance.IsValid && App.AmpInstance.Channel7.IsBridged;
         }
         set {
            ShowSimpleProgress("Bridging Channel 7 to 8", () => {
               App.AmpInstance.Channel7.IsBridged = value;
               App.AmpInstance.Channel8.IsBridged = value;
               App.AmpInstance.Channel7.Power.Level = App.AmpInstance.GetSpeakerPowerModule(7, App.AmpInstance.Channel7.Speaker.CompressorThreshold100w, App.AmpInstance.Channel7.Speaker.IsSub);
               App.AmpInstance.Channel8.Power.Level = App.AmpInstance.GetSpeakerPowerModule(8, App.AmpInstance.Channel8.Speaker.CompressorThreshold100w, App.AmpInstance.Channel8.Speaker.IsSub);
               App.AmpInstance.UpdateBridgeState(7);

               Signal("PowerChan7");
               Signal("PowerChan8");
               Signal("BridgedChannel7");
               Signal("CanUpdateChannel8");
               Signal("IsBridgedChannel7TextVisible");
               Signal("BridgedChannel8Visibility");
               Signal("BridgedAdvancedChannel8Visibility");
            });
         }
      }

      /// <summary>
      /// On an 8-channel amplifier, channels 1 and 2 always show "300". On other amplifiers the
      /// channel's own Power.Level is shown as text, and without a valid amplifier the result is
      /// "".
      /// </summary>
      public string PowerChan1 {
         get {
            if (App.AmpInstance != null && App.AmpInstance.IsValid) {
               if (App.AmpInstance.Is8ChannelAmp) {
                  return "300";
               }
               return App.AmpInstance.Channel1.Power.Level + "";
            }
            return "";

         }
      }

      public string PowerChan2 {
         get {
            if (App.AmpInstance != null && App.AmpInstance.IsValid) {
               if (App.AmpInstance.Is8ChannelAmp) {
                  return "300";
               }
               return App.AmpInstance.Channel2.Power.Level + "";
            }
            return "";
         }
      }

      /// <summary>
      /// Display rule for each 8-channel pair (3-4, 5-6 and 7-8): the lower channel shows "300"
      /// when bridged and "100" otherwise, and the upper channel shows "-" while its partner is
      /// bridged. For example, with channel 3 bridged, PowerChan3 is "300" and PowerChan4 is "-".
      /// </summary>
      public string PowerChan3 {
         get {
            if (App.AmpInstance != null && App.AmpInstance.IsValid) {
               if (App.AmpInstance.Is8ChannelAmp) {
                  if (App.AmpInstance.Channel3.IsBridged) {
                     return "300";
                  }
                  return "100";
               }
               return App.AmpInstance.Channel3.Power.Level + "";
            }
            return "";
         }
      }

      /// <summary>
      /// With a valid amplifier it follows BridgedChannel4Visibility in advanced mode and collapses
      /// in standard mode. With none it falls back to IsAdvancedVisible, unlike channels 6 and 8,
      /// which look only at IsAdvancedEnabled.
      /// </summary>
      public Visibility BridgedAdvancedChannel4Visibility {
         get {
            if (App.AmpInstance != null && App.AmpInstance.IsValid) {
               if (IsAdvancedEnabled) {
                  return BridgedChannel4Visibility;
               }
               else {
                  return Visibility.Collapsed;
               }
            }
            return IsAdvancedVisible;
         }
      }

      /// <summary>
      /// Channel 4 is hidden only when channel 3 is bridged on an 8-channel amplifier. Every other
      /// case, including no amplifier, gives Visible, because channel 4 also belongs to the
      /// 4-channel layout. Hidden keeps the cell's space, so the row does not shift.
      /// </summary>
      public Visibility BridgedChannel4Visibility {
         get {
            if (App.AmpInstance != null && App.AmpInstance.IsValid) {
               if (App.AmpInstance.Is8ChannelAmp) {
                  if (BridgedChannel3) {
                     return Visibility.Hidden;
                  }
                  else {
                     return Visibility.Visible;
                  }
               }
               return Visibility.Visible;
            }
            return Visibility.Visible;
         }
      }

      public Visibility BridgedAdvancedChannel6Visibility {
         get {
            if (IsAdvancedEnabled) { return BridgedChannel6Visibility; }
            return Visibility.Collapsed;
         }
      }

      /// <summary>
      /// Channels 6 and 8 exist only on 8-channel amplifiers, so anything else gives Collapsed. On
      /// an 8-channel amplifier they are Hidden while bridged into the channel below.
      /// </summary>
      public Visibility BridgedChannel6Visibility {
         get {
            if (App.AmpInstance != null && App.AmpInstance.IsValid) {
               if (App.AmpInstance.Is8ChannelAmp) {
                  if (BridgedChannel5) {
                     return Visibility.Hidden;
                  }
                  else {
                     return Visibility.Visible;
                  }
               }
               return Visibility.Collapsed;
            }
            return Visibility.Collapsed;
         }
      }

      public Visibility BridgedAdvancedChannel8Visibility {
         get {
            if (IsAdvancedEnabled) { return BridgedChannel8Visibility; }
            return Visibility.Collapsed;
         }
      }

      /// <summary>
      /// Collapsed unless a valid amplifier is connected and advanced mode is on; in that case it
      /// follows Is8ChannelVisibility.
      /// </summary>
      public Visibility Is8ChannelAdvancedVisibility {
         get {
            if (App.AmpInstance != null && App.AmpInstance.IsValid) {
               if (IsAdvancedEnabled) { return Is8ChannelVisibility; }
               return Visibility.Collapsed;
            }
            return Visibility.Collapsed;
         }
      }
      /// <summary>
      /// Visible only for a valid 8-channel amplifier. It drives the extra rows through
      /// RowHeight8Channel and RowHeight8ChannelSpacer.
      /// </summary>
      public Visibility Is8ChannelVisibility {
         get {
            if (App.AmpInstance != null && App.AmpInstance.IsValid) {
               if (App.AmpInstance.Is8ChannelAmp) {
                  return Visibility.Visible;
               }
               return Visibility.Collapsed;
            }
            return Visibility.Collapsed;
         }
      }

      public Visibility BridgedChannel8Visibility {
         get {
            if (App.AmpInstance != null && App.AmpInstance.IsValid) {
               if (App.AmpInstance.Is8ChannelAmp) {
                  if (BridgedChannel7) {
                     return Visibility.Hidden;
                  }
                  else {
                     return Visibility.Visible;
                  }
               }
               return Visibility.Collapsed;
            }
            return Visibility.Collapsed;
         }
      }

      /// <summary>
      /// Reads channel 3's bridge flag, not channel 4's, because each pair is shown through its
      /// lower channel.
      /// </summary>
      public string PowerChan4 {
         get {
            if (App.AmpInstance != null && App.AmpInstance.IsValid) {
               if (App.AmpInstance.Is8ChannelAmp) {
                  if (App.AmpInstance.Channel3.IsBridged) {
                     return "-";
                  }
                  return "100";
               }
               return App.AmpInstance.Channel4.Power.Level + "";
            }
            return "";
         }
      }

      public string PowerChan5 {
         get {
            if (App.AmpInstance != null && App.AmpInstance.IsValid) {
               if (App.AmpInstance.Is8ChannelAmp) {
                  if (App.AmpInstance.Channel5.IsBridged) {
                     return "300";
                  }
                  return "100";
               }
               return App.AmpInstance.Channel5.Power.Level + "";
            }
            return "";
         }
      }

      /// <summary>
      /// Reads channel 5's bridge flag for the 5-6 pair, like PowerChan4 does for the 3-4 pair.
      /// </summary>
      public string PowerChan6 {
         get {
            if (App.AmpInstance != null && App.AmpInstance.IsValid) {
               if (App.AmpInstance != null && App.AmpInstance.IsValid) {
                  if (App.AmpInstance.Is8ChannelAmp) {
                     if (App.AmpInstance.Channel5.IsBridged) {
                        return "-";
                     }
                     return "100";
                  }
               }
               else {
                  return App.AmpInstance.Channel6.Power.Level + "";
               }
            }
            return "";
         }
      }

      public string PowerChan7 {
         get {
            if (App.AmpInstance != null && App.AmpInstance.IsValid) {
               if (App.AmpInstance.Is8ChannelAmp) {
                  if (App.AmpInstance.Channel7.IsBridged) {
                     return "300";
                  }
                  else {
                     return "100";
                  }
               }
               return App.AmpInstance.Channel7.Power.Level + "";
            }
            return "";
         }
      }

      public string PowerChan8 {
         get {
            if (App.AmpInstance != null && App.AmpInstance.IsValid) {
               if (App.AmpInstance.Is8ChannelAmp) {
                  if (App.AmpInstance.Channel7.IsBridged) {
                     return "-";
                  }
                  else {
                     return "100";
                  }
               }
               return App.AmpInstance.Channel8.Power.Level + "";
            }
            return "";
         }
      }

      /// <summary>
      /// A channel can be edited only on a valid amplifier, and only when its Index is not 0.
      /// </summary>
      public bool CanUpdateChannel1 {
         get {

            return App.AmpInstance != null && App.AmpInstance.IsValid && App.AmpInstance.Channel1.Index != 0;
         }
      }

      public bool CanUpdateChannel2 {
         get {
            return App.AmpInstance != null && App.AmpInstance.IsValid && App.AmpInstance.Channel2.Index != 0;
         }
      }

      public bool CanUpdateChannel3 {
         get {
            return App.AmpInstance != null && App.AmpInstance.IsValid && App.AmpInstance.Channel3.Index != 0;
         }
      }

      /// <summary>
      /// Also false while channel 3 is bridged. BridgedChannel3's setter signals this property so
      /// the edit control follows the bridge state.
      /// </summary>
      public bool CanUpdateChannel4 {
         get {
            if (App.AmpInstance != null && App.AmpInstance.IsValid) {
               if (App.AmpInstance.Channel4.Index == 0) {
                  return false;
               }
               return !BridgedChannel3;
            }
            return false;
         }
      }

      public bool CanUpdateChannel5 {
         get {
            return App.AmpInstance != null && App.AmpInstance.IsValid && App.AmpInstance.Channel5.Index != 0;
         }
      }

      public bool CanUpdateChannel6 {
         get {
            if (App.AmpInstance != null && App.AmpInstance.IsValid) {
               if (App.AmpInstance.Channel6.Index == 0) {
                  return false;
               }
               return !BridgedChannel5;
            }
            return false;
         }
      }

      public bool CanUpdateChannel7 {
         get {
            return App.AmpInstance != null && App.AmpInstance.IsValid && App.AmpInstance.Channel7.Index != 0;
         }
      }

      public bool CanUpdateChannel8 {
         get {
            if (App.AmpInstance != null && App.AmpInstance.IsValid) {
               if (App.AmpInstance.Channel8.Index == 0) {
                  return false;
               }
               return !BridgedChannel7;
            }
            return false;
         }
      }

      /// <summary>
      /// Created on first read and reused afterwards. It has no CanExecute predicate and toggles
      /// between connecting and disconnecting.
      /// </summary>
      public ICommand ConnectDisconnectCommand {
         get {
            return _ConnectDisconnectCommand ?? (_ConnectDisconnectCommand = new RelayCommand(cmd => {
               ConnectDisconnectAmp();
            }));
         }
      }


      /// <summary>
      /// Toggles the session. With a valid amplifier it offers to push unsent changes, disconnects
      /// and clears the loaded-file captions. Otherwise it scans the USB port: one device is
      /// connected directly, several open a picker, and the chosen description is connected.
      /// </summary>
      public void ConnectDisconnectAmp() {
         if (App.AmpInstance != null && App.AmpInstance.IsValid) {
            CheckCurrentState();
            DisconnectFromAmplifier();
            hasBeenRestoredFromFile = false;
            LoadedFile.Value = "";
            LoadedFileChanged.Value = "";
            Signal("LoadedFile");
            Signal("LoadedFileChanged");

         }
         else {

            _DataManager.USBDevicePort.ScanForAmplifiers();


            // With no device found the method returns before StatusChanged, so the bound state is
            // left as it was.
            if (_DataManager.USBDevicePort.DeviceList.Count == 0) {
               return;
            }
            else if (_DataManager.USBDevicePort.DeviceList.Count == 1) {
               ConnectToAmplifier(_DataManager.USBDevicePort.DeviceList[0]);
            }
            else {
               SelectDeviceViewModel dataSource = new SelectDeviceViewModel(_DataManager.USBDevicePort.DeviceList);

               ViewSelectDevice view = new ViewSelectDevice();

               // Declared as null first so the lambda can refer to itself. It unsubscribes when
               // the picker asks to close, leaving no handler on the picker's view model
               // afterwards.
               EventHandler closeHandler = null;
               closeHandler = (unused1, unused2) => {
                  dataSource.RequestClose -= closeHandler;
                  view.Close();
               };
               dataSource.RequestClose += closeHandler;

               view.ShowInTaskbar = false;
               view.Owner = _mainView;
               view.DataContext = dataSource;
               view.ShowDialog();

               // A picker closed without a choice leaves SelectedItem empty, and nothing is
               // connected.
               if (string.IsNullOrEmpty(dataSource.SelectedItem)) {
                  return;
               }

               ConnectToAmplifier(dataSource.SelectedItem);
            }
         }

         StatusChanged();
      }

      /// <summary>
      /// Runs actionToPerform behind a modal window that shows messageToDisplay. ShowDialog blocks
      /// until that window closes, and callers such as ConnectToAmplifier and the bridging setters
      /// rely on that before reading what the action set.
      /// </summary>
      public void ShowSimpleProgress(string messageToDisplay, Action actionToPerform) {

         SimpleProgress instance = new SimpleProgress(actionToPerform);


         LocatingDeviceWindow view = new LocatingDeviceWindow(messageToDisplay, instance) { ShowInTaskbar = false };
         view.Owner = _mainView;
         view.ShowDialog();
      }

      public void UsbDeviceInserted(string serialNumber) {

      }

      /// <summary>
      /// Disconnects only when the removed serial number matches the connected amplifier's; any
      /// other device is ignored.
      /// </summary>
      public void UsbDeviceRemoved(string serialNumber) {
         if (App.AmpInstance != null && App.AmpInstance.IsValid && serialNumber == App.AmpInstance.Device.DeviceInfo.SerialNumber) {
            DisconnectFromAmplifier();
            StatusChanged();
         }
      }

      public ICommand DisconnectCommand {
         get {
            return mDisconnectCommand ?? (mDisconnectCommand = new RelayCommand(cmd => {
               DisconnectAmplifier();
            }));
         }
      }

      /// <summary>
      /// Offers to save, disconnects and re-signals. It is used by DisconnectCommand and by the
      /// refused-connect path in ConnectToAmplifier.
      /// </summary>
      private void DisconnectAmplifier() {

         CheckCurrentState();
         DisconnectFromAmplifier();
         StatusChanged();
      }

      public ICommand RefreshCommand {
         get {
            return _RefreshCommand ?? (_RefreshCommand = new RelayCommand(cmd => {
               RefreshAmplifiers();
            }));
         }
      }

      /// <summary>
      /// Reads the open port's description first, then reconnects to the same device with resetting
      /// true. That skips the first PRO-config dialog and resets the DSP instead of refusing when
      /// the display is out of sync.
      /// </summary>
      private void RefreshAmplifiers() {
         string description = _DataManager.USBDevicePort.DeviceInfo.Description;
         DisconnectFromAmplifier();
         ConnectToAmplifier(description, true);
         StatusChanged();
      }

      public ICommand ResetToFactoryCommand {
         get {
            return _resetToFactoryCommand ?? (_resetToFactoryCommand = new RelayCommand(cmd => {
               ResetToFactory();
            }));
         }
      }

      /// <summary>
      /// Asks once here, and only an explicit yes disconnects and reconnects with RestType.Factory.
      /// That branch asks nothing more and ends disconnected after the restart prompt. No, or a
      /// closed dialog (null), does nothing.
      /// </summary>
      private void ResetToFactory() {
         bool? result = true;
         result = new RestToFactory("Are you sure you want to reset RALLAREX to factory defaults?").ShowDialog();
         if (result != null)
            if ((result != null) && ((bool)result)) {
               var description = _DataManager.USBDevicePort.DeviceInfo.Description;
               DisconnectFromAmplifier();
               ConnectToAmplifier(description, true, RestType.Factory);
               StatusChanged();
            }
      }

      public ICommand ResetToTestCommand {
         get {
            return _resetToTestCommand ?? (_resetToTestCommand = new RelayCommand(cmd => {
               ResetToTest();
            }));
         }
      }

      /// <summary>
      /// Disconnects before any question is asked. The confirmation comes inside
      /// ConnectToAmplifier, and declining it leaves the amplifier disconnected.
      /// </summary>
      private void ResetToTest() {
         var description = _DataManager.USBDevicePort.DeviceInfo.Description;
         DisconnectFromAmplifier();
         ConnectToAmplifier(description, true, RestType.Test);
         StatusChanged();
      }

      public Visibility TestModeVisibility {
         get {
            if (App.IsAdmin) {
               return Visibility.Visible;
            }
            else {
               return Visibility.Collapsed;
            }
         }
      }

      /// <summary>
      /// Gives WriteToLogWindow a delegate type so that it can be captured in a callback posted to
      /// _SyncContext.
      /// </summary>
      private delegate void LogMessages(string message);
      /// <summary>
      /// Called by the port and by each amplifier built in InstantiateAmplifier. The status text is
      /// set at once, while the log entry is posted to _SyncContext so LogItems, an
      /// ObservableCollection, is changed on the UI thread.
      /// </summary>
      private void StatusMessageAvailable(object sender, StatusMessageEventArg e) {
         StatusText.Value = e.StatusMessage;

         var uiThreadMessage = new LogMessages(WriteToLogWindow);

         _SyncContext.Post(sme => uiThreadMessage(e.StatusMessage), null);
      }


      /// <summary>
      /// The diagnostic commands here share IsConnected as their CanExecute, so they stay disabled
      /// until the port is open.
      /// </summary>
      public ICommand QueryConfigCommand {
         get {
            return mQueryConfigCommand ?? (mQueryConfigCommand = new RelayCommand(cmd => {
               QueryConfig();
            }, parm => IsConnected
               ));
         }
      }

      /// <summary>
      /// Passes ExecuteCommand the start and end responses that bracket the expected configuration
      /// reply. The firmware and boot-memory queries below follow the same pattern with their own
      /// pairs.
      /// </summary>
      public void QueryConfig() {
         List<DeviceResponse> responseToSearchFor = new List<DeviceResponse> { DeviceResponse.ConfigXmlStart, DeviceResponse.ConfigXmlEnd };
         App.AmpInstance.ExecuteCommand(DeviceCommand.QueryConfig, responseToSearchFor);
      }
      public ICommand QueryFirmwareCommand {
         get {
            return mQueryFirmwareCommand ?? (mQueryFirmwareCommand = new RelayCommand(cmd => {
               QueryFirmware();
            }, parm => IsConnected
               ));
         }
      }

      public void QueryFirmware() {
         List<DeviceResponse> responseToSearchFor = new List<DeviceResponse> { DeviceResponse.FirmwareStart, DeviceResponse.FirmwareEnd };
         App.AmpInstance.ExecuteCommand(DeviceCommand.QueryFirmware, responseToSearchFor);
      }

      public ICommand ReadDspRegisterCommand {
         get {
            return mReadDspRegisterCommand ?? (mReadDspRegisterCommand = new RelayCommand(cmd => {
               ReadDspRegister();
            }, parm => IsConnected
               ));
         }
      }

      public void ReadDspRegister() {
         App.AmpInstance.ReadDspRegister(0, 4);
      }

      public ICommand WriteDspRegisterCommand {
         get {
            return mWriteDspRegisterCommand ?? (mWriteDspRegisterCommand = new RelayCommand(cmd => {
               WriteDspRegister();
            }, parm => IsConnected
               ));
         }
      }

      public void WriteDspRegister() {
      }

      public ICommand ReadDspSelfBootImageCommand {
         get {
            return mReadDspFlashMemoryCommand ?? (mReadDspFlashMemoryCommand = new RelayCommand(cmd => {
               ReadDspSelfBootImage();
            }, parm => IsConnected
               ));
         }
      }

      public void ReadDspSelfBootImage() {
         List<DeviceResponse> responseToSearchFor = new List<DeviceResponse> { DeviceResponse.BootMemoryStart, DeviceResponse.BootMemoryEnd };
         App.AmpInstance.ExecuteCommand(DeviceCommand.QueryBootMemory, responseToSearchFor);
      }

      public ICommand UploadDspSelfBootImageCommand {
         get {
            return mUploadDspSelfBootImageCommand ?? (mUploadDspSelfBootImageCommand = new RelayCommand(cmd => {
               UploadDspSelfBootImage();
            }, parm => IsConnected
               ));
         }
      }

      /// <summary>
      /// Lets the user pick a .dat file and converts its lines from hex text to bytes with
      /// DataManager.ConvertHextoBytes. It stores the bytes in mParsedData and writes them to the
      /// DSP boot memory at once. A cancelled dialog, false or null, returns with mParsedData
      /// unchanged.
      /// </summary>
      public void UploadDspSelfBootImage() {
         OpenFileDialog openFileDialog = new OpenFileDialog();
         openFileDialog.CheckFileExists = true;
         openFileDialog.CheckPathExists = true;
         openFileDialog.Filter = "Data Files(*.dat)|*.dat";
         bool? result = openFileDialog.ShowDialog();

         if (result == false || !result.HasValue) {
            return;
         }

         // ReadAllLines loads the whole file at once. A file that cannot be read throws here,
         // before mParsedData is touched.
         string[] readData = System.IO.File.ReadAllLines(openFileDialog.FileName);

         mParsedData = DataManager.ConvertHextoBytes(readData);

         StatusChanged();

         UpdateDspSelfBoot();
      }

      /// <summary>
      /// Enabled by CanCommandAmplifier, which, unlike the upload command's IsConnected, does not
      /// require the port to be open.
      /// </summary>
      public ICommand UpdateDspSelfBootCommand {
         get {
            return mUpdateDspSelfBootCommand ?? (mUpdateDspSelfBootCommand = new RelayCommand(cmd => {
               UpdateDspSelfBoot();
            }, parm => CanCommandAmplifier
               ));
         }
      }

      /// <summary>
      /// Writes whatever mParsedData holds, which is the empty initial list if no image has been
      /// uploaded yet.
      /// </summary>
      public void UpdateDspSelfBoot() {
         App.AmpInstance.WriteDspSelfBootMemory(mParsedData);
      }

      /// <summary>
      /// Enabled only while CanUpdateAmplifier holds, that is, while a valid amplifier has unsent
      /// changes.
      /// </summary>
      public ICommand UpdateCommand {
         get {
            return _UpdateCommand ?? (_UpdateCommand = new RelayCommand(cmd => {
               UpdateDspTask();
            }, parm => CanUpdateAmplifier
               ));
         }
      }

      public ICommand WriteDspFlashMemoryCommand {
         get {
            return mWriteDspFlashMemoryCommand ?? (mWriteDspFlashMemoryCommand = new RelayCommand(cmd => {
               WriteDspFlashMemory();
            }, parm => IsConnected
               ));
         }
      }

      /// <summary>
      /// The DSP flash memory is the self-boot memory (the read command's field is
      /// mReadDspFlashMemoryCommand), so this writes the uploaded image as UpdateDspSelfBoot does.
      /// </summary>
      public void WriteDspFlashMemory() {
         App.AmpInstance.WriteDspSelfBootMemory(mParsedData);
      }

      public ICommand ReadFirmwareResponsesCommand {
         get {
            return mReadFirmwareResponsesCommand ?? (mReadFirmwareResponsesCommand = new RelayCommand(cmd => {
               ReadFirmwareResponses();
            }, parm => IsConnected
               ));
         }
      }

      private void ReadFirmwareResponses() {

         App.AmpInstance.ReadResponses();
      }

      public ICommand ClearLogWindowCommand {
         get { return mClearLogWindowCommand ?? (mClearLogWindowCommand = new RelayCommand(cmd => { ClearLogWindow(); })); }
      }

      /// <summary>
      /// Empties the list on the calling thread. The command is invoked from the UI, which is the
      /// thread the posted log writes also run on.
      /// </summary>
      private void ClearLogWindow() {
         LogItems.Clear();
      }

      public ICommand ShowLogWindowCommand {
         get { return mShowLogWindowCommand ?? (mShowLogWindowCommand = new RelayCommand(cmd => { ShowLogWindow(); })); }
      }

      private void ShowLogWindow() {
      }

      public ObservableCollection<string> LogItems {
         get { return mLogItems; }
      }

      /// <summary>
      /// Raised by the USB port for each received packet. Parsing happens on the raising thread,
      /// and only the log write is posted to the UI context.
      /// </summary>
      private void PortDataAvailable(object sender, USBDataAvailableEventArg e) {

         ParseAndDisplayReadData(e.ReadData);

      }

      /// <summary>
      /// Drops the first 8 bytes of each packet and turns the rest into text with
      /// DataManager.GetCharString, one call per byte. For example, a 12-byte packet yields the
      /// text of 4 bytes, and a packet shorter than 8 bytes makes RemoveRange throw
      /// ArgumentException.
      /// </summary>
      private void ParseAndDisplayReadData(byte[] readData) {

         var list = readData.ToList();
         list.RemoveRange(0, 8);
         StringBuilder message = new StringBuilder();
         foreach (byte b in list) {
            message.Append(DataManager.GetCharString(b));
         }

         LogMessages uiThreadMessage = WriteToLogWindow;
         _SyncContext.Post(e => uiThreadMessage(message.ToString()), null);

      }
      /// <summary>
      /// Runs on the UI thread through _SyncContext. It appends to LogItems, then forwards the same
      /// text to LogMessage subscribers.
      /// </summary>
      private void WriteToLogWindow(string message) {
         LogItems.Add(message);
         NotifyLogMessage(message);
      }

      public ICommand ShowAboutCommand {
         get {
            return mShowAboutCommand ?? (mShowAboutCommand = new RelayCommand(cmd => {
               ShowAbout();
            }));
         }
      }

      /// <summary>
      /// Opens the About window modally, owned by the main view and kept out of the taskbar.
      /// </summary>
      public void ShowAbout() {

         SoundToolsAbout view = new SoundToolsAbout() { ShowInTaskbar = false };
         view.Owner = _mainView;
         view.ShowDialog();
      }

      public ICommand ReadDisplayStatusCommand {
         get {
            return mReadDisplayStatusCommand ?? (mReadDisplayStatusCommand = new RelayCommand(cmd => {
               ReadDisplayStatus();
            }));
         }
      }
      /// <summary>
      /// These display and DSP commands have no CanExecute guard, so they call App.AmpInstance
      /// whether or not a port is open. If no amplifier has ever been created, they throw
      /// NullReferenceException.
      /// </summary>
      public void ReadDisplayStatus() {

         App.AmpInstance.ReadDisplayStatus();

      }

      public ICommand ResetDSPCommand {
         get {
            return mResetDSPCommand ?? (mResetDSPCommand = new RelayCommand(cmd => {
               ResetDSP();
            }));
         }
      }

      public void ResetDSP() {
         App.AmpInstance.ResetDSP();
      }

      public ICommand WriteDisplayCommand {
         get {
            return mWriteDisplayCommand ?? (mWriteDisplayCommand = new RelayCommand(cmd => {
               WriteDisplay();
            }));
         }
      }

      public void WriteDisplay() {
         App.AmpInstance.WriteDisplayThread(0, App.AmpInstance.DisplayText);
      }

      public ICommand WriteDisplayImageCommand {
         get {
            return mWriteDisplayImageCommand ?? (mWriteDisplayImageCommand = new RelayCommand(cmd => {
               WriteDisplayImage();
            }));
         }
      }

      /// <summary>
      /// Writes the current display text as the display image, as the update's display task does.
      /// </summary>
      public void WriteDisplayImage() {
         // The display text is encoded as UTF-8 for the packet payload, so any non-ASCII character
         // takes more than one byte.
         App.AmpInstance.ExecuteWrite(App.AmpInstance.CreateWorkPacket(DeviceCommand.WriteLEDDisplayImage, Encoding.UTF8.GetBytes(App.AmpInstance.DisplayText)));
      }

      /// <summary>
      /// Each of the eight delay commands is created once and opens the delay editor for its fixed
      /// 1-based channel.
      /// </summary>
      public ICommand ShowDelayChannel1Command {
         get {
            return mShowDelayChannel1Command ?? (mShowDelayChannel1Command = new RelayCommand(cmd => {
               OnShowChannelDelay(1);
            }));
         }
      }
      public ICommand ShowDelayChannel2Command {
         get {
            return mShowDelayChannel2Command ?? (mShowDelayChannel2Command = new RelayCommand(cmd => {
               OnShowChannelDelay(2);
            }));
         }
      }
      public ICommand ShowDelayChannel3Command {
         get {
            return mShowDelayChannel3Command ?? (mShowDelayChannel3Command = new RelayCommand(cmd => {
               OnShowChannelDelay(3);
            }));
         }
      }
      public ICommand ShowDelayChannel4Command {
         get {
            return mShowDelayChannel4Command ?? (mShowDelayChannel4Command = new RelayCommand(cmd => {
               OnShowChannelDelay(4);
            }));
         }
      }
      public ICommand ShowDelayChannel5Command {
         get {
            return mShowDelayChannel5Command ?? (mShowDelayChannel5Command = new RelayCommand(cmd => {
               OnShowChannelDelay(5);
            }));
         }
      }
      public ICommand ShowDelayChannel6Command {
         get {
            return mShowDelayChannel6Command ?? (mShowDelayChannel6Command = new RelayCommand(cmd => {
               OnShowChannelDelay(6);
            }));
         }
      }
      public ICommand ShowDelayChannel7Command {
         get {
            return mShowDelayChannel7Command ?? (mShowDelayChannel7Command = new RelayCommand(cmd => {
               OnShowChannelDelay(7);
            }));
         }
      }
      public ICommand ShowDelayChannel8Command {
         get {
            return mShowDelayChannel8Command ?? (mShowDelayChannel8Command = new RelayCommand(cmd => {
               OnShowChannelDelay(8);
            }));
         }
      }

      /// <summary>
      /// Each gain command follows the same pattern as the delay commands and opens the gain editor
      /// for its channel.
      /// </summary>
      public ICommand ShowGainChannel1Command {
         get {
            return mShowGainChannel1Command ?? (mShowGainChannel1Command = new RelayCommand(cmd => {
               OnShowChannelGain(1);
            }));
         }
      }
      public ICommand ShowGainChannel2Command {
         get {
            return mShowGainChannel2Command ?? (mShowGainChannel2Command = new RelayCommand(cmd => {
               OnShowChannelGain(2);
            }));
         }
      }
      public ICommand ShowGainChannel3Command {
         get {
            return mShowGainChannel3Command ?? (mShowGainChannel3Command = new RelayCommand(cmd => {
               OnShowChannelGain(3);
            }));
         }
      }

      public ICommand ShowGainChannel4Command {
         get {
            return mShowGainChannel4Command ?? (mShowGainChannel4Command = new RelayCommand(cmd => {
               OnShowChannelGain(4);
            }));
         }
      }

      public ICommand ShowGainChannel5Command {
         get {
            return mShowGainChannel5Command ?? (mShowGainChannel5Command = new RelayCommand(cmd => {
               OnShowChannelGain(5);
            }));
         }
      }

      public ICommand ShowGainChannel6Command {
         get {
            return mShowGainChannel6Command ?? (mShowGainChannel6Command = new RelayCommand(cmd => {
               OnShowChannelGain(6);
            }));
         }
      }

      public ICommand ShowGainChannel7Command {
         get {
            return mShowGainChannel7Command ?? (mShowGainChannel7Command = new RelayCommand(cmd => {
               OnShowChannelGain(7);
            }));
         }
      }

      public ICommand ShowGainChannel8Command {
         get {
            return mShowGainChannel8Command ?? (mShowGainChannel8Command = new RelayCommand(cmd => {
               OnShowChannelGain(8);
            }));
         }
      }

      /// <summary>
      /// Opens the quick-ducking window for the whole amplifier rather than for a single channel.
      /// </summary>
      public ICommand ShowQuickDuckingCommand {
         get {
            return mShowQuickDuckingCommand ?? (mShowQuickDuckingCommand = new RelayCommand(cmd => {
               OnShowQuickDucking();
            }));
         }
      }

      public ICommand ShowDuckingChannel1Command {
         get {
            return mShowDuckingChannel1Command ?? (mShowDuckingChannel1Command = new RelayCommand(cmd => {
               OnShowChannelDucking(1);
            }));
         }
      }
      public ICommand ShowDuckingChannel2Command {
         get {
            return mShowDuckingChannel2Command ?? (mShowDuckingChannel2Command = new RelayCommand(cmd => {
               OnShowChannelDucking(2);
            }));
         }
      }
      public ICommand ShowDuckingChannel3Command {
         get {
            return mShowDuckingChannel3Command ?? (mShowDuckingChannel3Command = new RelayCommand(cmd => {
               OnShowChannelDucking(3);
            }));
         }
      }
      public ICommand ShowDuckingChannel4Command {
         get {
            return mShowDuckingChannel4Command ?? (mShowDuckingChannel4Command = new RelayCommand(cmd => {
               OnShowChannelDucking(4);
            }));
         }
      }
      public ICommand ShowDuckingChannel5Command {
         get {
            return mShowDuckingChannel5Command ?? (mShowDuckingChannel5Command = new RelayCommand(cmd => {
               OnShowChannelDucking(5);
            }));
         }
      }
      public ICommand ShowDuckingChannel6Command {
         get {
            return mShowDuckingChannel6Command ?? (mShowDuckingChannel6Command = new RelayCommand(cmd => {
               OnShowChannelDucking(6);
            }));
         }
      }
      public ICommand ShowDuckingChannel7Command {
         get {
            return mShowDuckingChannel7Command ?? (mShowDuckingChannel7Command = new RelayCommand(cmd => {
               OnShowChannelDucking(7);
            }));
         }
      }
      public ICommand ShowDuckingChannel8Command {
         get {
            return mShowDuckingChannel8Command ?? (mShowDuckingChannel8Command = new RelayCommand(cmd => {
               OnShowChannelDucking(8);
            }));
         }
      }

      /// <summary>
      /// Only channels 1 and 2 have bass-management commands, matching the two cases
      /// OnShowChannelBassMan handles.
      /// </summary>
      public ICommand ShowBassManChannel1Command {
         get {
            return mShowBassManChannel1Command ?? (mShowBassManChannel1Command = new RelayCommand(cmd => {
               OnShowChannelBassMan(1);
            }));
         }
      }
      public ICommand ShowBassManChannel2Command {
         get {
            return mShowBassManChannel2Command ?? (mShowBassManChannel2Command = new RelayCommand(cmd => {
               OnShowChannelBassMan(2);
            }));
         }
      }

      /// <summary>
      /// Opens the advanced editor for a fixed channel. DisconnectFromAmplifier can close the
      /// window through _AdvancedInstance.
      /// </summary>
      public ICommand ShowAdvancedChannel1Command {
         get {
            return mShowAdvancedChannel1Command ?? (mShowAdvancedChannel1Command = new RelayCommand(cmd => {
               OnShowChannelAdvanced(1);
            }));
         }
      }
      public ICommand ShowAdvancedChannel2Command {
         get {
            return mShowAdvancedChannel2Command ?? (mShowAdvancedChannel2Command = new RelayCommand(cmd => {
               OnShowChannelAdvanced(2);
            }));
         }
      }
      public ICommand ShowAdvancedChannel3Command {
         get {
            return mShowAdvancedChannel3Command ?? (mShowAdvancedChannel3Command = new RelayCommand(cmd => {
               OnShowChannelAdvanced(3);
            }));
         }
      }
      public ICommand ShowAdvancedChannel4Command {
         get {
            return mShowAdvancedChannel4Command ?? (mShowAdvancedChannel4Command = new RelayCommand(cmd => {
               OnShowChannelAdvanced(4);
            }));
         }
      }
      public ICommand ShowAdvancedChannel5Command {
         get {
            return mShowAdvancedChannel5Command ?? (mShowAdvancedChannel5Command = new RelayCommand(cmd => {
               OnShowChannelAdvanced(5);
            }));
         }
      }
      public ICommand ShowAdvancedChannel6Command {
         get {
            return mShowAdvancedChannel6Command ?? (mShowAdvancedChannel6Command = new RelayCommand(cmd => {
               OnShowChannelAdvanced(6);
            }));
         }
      }
      public ICommand ShowAdvancedChannel7Command {
         get {
            return mShowAdvancedChannel7Command ?? (mShowAdvancedChannel7Command = new RelayCommand(cmd => {
               OnShowChannelAdvanced(7);
            }));
         }
      }
      public ICommand ShowAdvancedChannel8Command {
         get {
            return mShowAdvancedChannel8Command ?? (mShowAdvancedChannel8Command = new RelayCommand(cmd => {
               OnShowChannelAdvanced(8);
            }));
         }
      }

      public ICommand RestoreCommand {
         get {
            return mRestoreCommand ?? (mRestoreCommand = new RelayCommand(cmd => {
               OnRestoreCommand();
            }));
         }
      }

      /// <summary>
      /// Picks a .pmadat file, asks for confirmation, then restores it. Cancelling either dialog
      /// does nothing.
      /// </summary>
      public void OnRestoreCommand() {
         OpenFileDialog openFileDialog = new OpenFileDialog();
         openFileDialog.CheckFileExists = true;
         openFileDialog.CheckPathExists = true;
         openFileDialog.Filter = "Data Files(*.pmadat)|*.pmadat";
         bool? result = openFileDialog.ShowDialog();

         if (result == false || !result.HasValue) { return; }

         result = new RestoreFromFile().ShowDialog();

         if (result != null && result.Value) {
            RestoreDspTask(openFileDialog.FileName);
         }
      }

      /// <summary>
      /// Runs the restore tasks in a modal progress window, then asks the user to power-cycle with
      /// a restore-specific message. It always disconnects afterwards.
      /// </summary>
      private void RestoreDspTask(string fileName) {

         UpdateTaskGroupProgress c = new UpdateTaskGroupProgress(App.AmpInstance.Restore(fileName));
         ProgressWindow view = new ProgressWindow(c) { ShowInTaskbar = false };
         view.Owner = _mainView;
         view.ShowDialog();

         AmpOutOfSync restartAmp = new AmpOutOfSync(_viewWindow);
         restartAmp.WindowStartupLocation = WindowStartupLocation.CenterOwner;
         restartAmp.MsgText.Text = "RALLAREX has been restored.  Please turn RALLAREX off and then back on to complete the process.";
         restartAmp.ShowDialog();

         DisconnectFromAmplifier();
         StatusChanged();
      }

      public ICommand BackupCommand {
         get {
            return mBackupCommand ?? (mBackupCommand = new RelayCommand(cmd => {
               OnBackupCommand();
            }));
         }
      }

      /// <summary>
      /// With unsent changes the user sees a BackupToFile warning first and must accept it. An
      /// unmodified amplifier goes straight to the save dialog.
      /// </summary>
      public void OnBackupCommand() {
         if (App.AmpInstance.IsModified) {
            bool? result = new BackupToFile().ShowDialog();
            if (result != null && result.Value) {
               BackupDspTask();
            }
         }
         else {
            BackupDspTask();
         }

      }

      /// <summary>
      /// OverwritePrompt asks before an existing file is replaced. Cancelling the dialog writes
      /// nothing.
      /// </summary>
      private void BackupDspTask() {

         SaveFileDialog saveFileDialog = new SaveFileDialog();
         saveFileDialog.OverwritePrompt = true;
         saveFileDialog.Filter = "Data Files(*.pmadat)|*.pmadat";
         bool? result = saveFileDialog.ShowDialog();


         if (result != null && result.Value) {
            App.AmpInstance.Backup(saveFileDialog.FileName);
         }
      }

      public ICommand ShowTechSupportCommand {
         get {
            return mShowTechSupportCommand ?? (mShowTechSupportCommand = new RelayCommand(cmd => {
               OnShowTechSupport();
            }));
         }
      }

      /// <summary>
      /// Opens TechSupport.pdf from the executable's folder with the shell's default handler. If
      /// the file is missing, nothing happens and no message is shown.
      /// </summary>
      public void OnShowTechSupport() {
         string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\TechSupport.pdf";

         if (File.Exists(path)) {
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
         }
      }

      public ICommand ShowHelpCommand {
         get {
            return mShowHelpCommand ?? (mShowHelpCommand = new RelayCommand(cmd => {
               OnShowHelp();
            }));
         }
      }

      /// <summary>
      /// Same as the tech-support handler, for RallarexHelpFile.pdf in the same folder.
      /// </summary>
      public void OnShowHelp() {
         string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\RallarexHelpFile.pdf";

         if (File.Exists(path)) {
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
         }
      }

      public ICommand ShowGainCommand {
         get {
            return mShowGainCommand ?? (mShowGainCommand = new RelayCommand(cmd => {
               OnShowGain();
            }));
         }
      }

      public ICommand ShowProgressCommand {
         get {
            return mShowProgressCommand ?? (mShowProgressCommand = new RelayCommand(cmd => {
               OnShowProgress();
            }));
         }
      }



      /// <summary>
      /// Makes a new window and view model on every call; the field keeps only the most recent
      /// window.
      /// </summary>
      public void OnShowQuickDucking() {
         _QuickDucking = null;
         _QuickDucking = new QuickDucking.View();
         _QuickDucking.DataContext = new QuickDucking.ViewModel(App.AmpInstance);
         _QuickDucking.ShowInTaskbar = false;
         _QuickDucking.Owner = _mainView;
         _QuickDucking.ShowDialog();
      }

      /// <summary>
      /// Maps the 1-based channel to the matching amplifier channel. Any other number gives a view
      /// model built with null.
      /// </summary>
      public void OnShowChannelDucking(int chan) {
         _Ducking = null;
         _Ducking = new Ducking.View();

         switch (chan) {
            case 1:
               _Ducking.DataContext = new Ducking.ViewModel(App.AmpInstance.Channel1);
               break;
            case 2:
               _Ducking.DataContext = new Ducking.ViewModel(App.AmpInstance.Channel2);
               break;
            case 3:
               _Ducking.DataContext = new Ducking.ViewModel(App.AmpInstance.Channel3);
               break;
            case 4:
               _Ducking.DataContext = new Ducking.ViewModel(App.AmpInstance.Channel4);
               break;
            case 5:
               _Ducking.DataContext = new Ducking.ViewModel(App.AmpInstance.Channel5);
               break;
            case 6:
               _Ducking.DataContext = new Ducking.ViewModel(App.AmpInstance.Channel6);
               break;
            case 7:
               _Ducking.DataContext = new Ducking.ViewModel(App.AmpInstance.Channel7);
               break;
            case 8:
               _Ducking.DataContext = new Ducking.ViewModel(App.AmpInstance.Channel8);
               break;
            default:
               _Ducking.DataContext = new Ducking.ViewModel(null);
               break;
         }
         _Ducking.ShowInTaskbar = false;
         _Ducking.Owner = _mainView;
         _Ducking.ShowDialog();
      }

      /// <summary>
      /// Handles only channels 1 and 2. Any other number passes null to the view model.
      /// </summary>
      public void OnShowChannelBassMan(int chan) {
         _BassManagement = null;
         _BassManagement = new BassManagement.View();

         switch (chan) {
            case 1:
               _BassManagement.DataContext = new BassManagement.ViewModel(App.AmpInstance.Channel1);
               break;
            case 2:
               _BassManagement.DataContext = new BassManagement.ViewModel(App.AmpInstance.Channel2);
               break;
            default:
               _BassManagement.DataContext = new BassManagement.ViewModel(null);
               break;
         }
         _BassManagement.ShowInTaskbar = false;
         _BassManagement.Owner = _mainView;
         _BassManagement.ShowDialog();
      }

      /// <summary>
      /// The window is kept in _AdvancedInstance so DisconnectFromAmplifier can close it. Channels
      /// outside 1 to 8 get a view model built with null.
      /// </summary>
      public void OnShowChannelAdvanced(int chan) {
         _AdvancedInstance = null;
         _AdvancedInstance = new Advanced.View();

         switch (chan) {
            case 1:
               _AdvancedInstance.DataContext = new Advanced.ViewModel(App.AmpInstance.Channel1);
               break;
            case 2:
               _AdvancedInstance.DataContext = new Advanced.ViewModel(App.AmpInstance.Channel2);
               break;
            case 3:
               _AdvancedInstance.DataContext = new Advanced.ViewModel(App.AmpInstance.Channel3);
               break;
            case 4:
               _AdvancedInstance.DataContext = new Advanced.ViewModel(App.AmpInstance.Channel4);
               break;
            case 5:
               _AdvancedInstance.DataContext = new Advanced.ViewModel(App.AmpInstance.Channel5);
               break;
            case 6:
               _AdvancedInstance.DataContext = new Advanced.ViewModel(App.AmpInstance.Channel6);
               break;
            case 7:
               _AdvancedInstance.DataContext = new Advanced.ViewModel(App.AmpInstance.Channel7);
               break;
            case 8:
               _AdvancedInstance.DataContext = new Advanced.ViewModel(App.AmpInstance.Channel8);
               break;
            default:
               _AdvancedInstance.DataContext = new Advanced.ViewModel(null);
               break;
         }
         _AdvancedInstance.ShowInTaskbar = false;
         _AdvancedInstance.Owner = _mainView;
         _AdvancedInstance.ShowDialog();
      }

      /// <summary>
      /// Passes the channel's Delay object rather than the channel itself. _DelayInstance holds the
      /// window while the dialog is open, so DisconnectFromAmplifier can close it, and it is
      /// cleared once ShowDialog returns.
      /// </summary>
      public void OnShowChannelDelay(int chan) {
         _DelayInstance = null;
         _DelayInstance = new Delay.View();

         switch (chan) {
            case 1:
               _DelayInstance.DataContext = new Delay.ViewModel(App.AmpInstance.Channel1.Delay);
               break;
            case 2:
               _DelayInstance.DataContext = new Delay.ViewModel(App.AmpInstance.Channel2.Delay);
               break;
            case 3:
               _DelayInstance.DataContext = new Delay.ViewModel(App.AmpInstance.Channel3.Delay);
               break;
            case 4:
               _DelayInstance.DataContext = new Delay.ViewModel(App.AmpInstance.Channel4.Delay);
               break;
            case 5:
               _DelayInstance.DataContext = new Delay.ViewModel(App.AmpInstance.Channel5.Delay);
               break;
            case 6:
               _DelayInstance.DataContext = new Delay.ViewModel(App.AmpInstance.Channel6.Delay);
               break;
            case 7:
               _DelayInstance.DataContext = new Delay.ViewModel(App.AmpInstance.Channel7.Delay);
               break;
            case 8:
               _DelayInstance.DataContext = new Delay.ViewModel(App.AmpInstance.Channel8.Delay);
               break;
            default:
               _DelayInstance.DataContext = new Delay.ViewModel(null);
               break;
         }

         _DelayInstance.ShowInTaskbar = false;
         _DelayInstance.Owner = _mainView;
         _DelayInstance.ShowDialog();
         _DelayInstance = null;
      }

      /// <summary>
      /// Same as the delay editor, for each channel's Gain object. _GainInstance is cleared after
      /// the dialog closes.
      /// </summary>
      public void OnShowChannelGain(int chan) {
         _GainInstance = null;
         _GainInstance = new Gain.View();

         switch (chan) {
            case 1:
               _GainInstance.DataContext = new Gain.ViewModel(App.AmpInstance.Channel1.Gain);
               break;
            case 2:
               _GainInstance.DataContext = new Gain.ViewModel(App.AmpInstance.Channel2.Gain);
               break;
            case 3:
               _GainInstance.DataContext = new Gain.ViewModel(App.AmpInstance.Channel3.Gain);
               break;
            case 4:
               _GainInstance.DataContext = new Gain.ViewModel(App.AmpInstance.Channel4.Gain);
               break;
            case 5:
               _GainInstance.DataContext = new Gain.ViewModel(App.AmpInstance.Channel5.Gain);
               break;
            case 6:
               _GainInstance.DataContext = new Gain.ViewModel(App.AmpInstance.Channel6.Gain);
               break;
            case 7:
               _GainInstance.DataContext = new Gain.ViewModel(App.AmpInstance.Channel7.Gain);
               break;
            case 8:
               _GainInstance.DataContext = new Gain.ViewModel(App.AmpInstance.Channel8.Gain);
               break;
            default:
               _GainInstance.DataContext = new Gain.ViewModel(null);
               break;
         }

         _GainInstance.ShowInTaskbar = false;
         _GainInstance.Owner = _mainView;
         _GainInstance.ShowDialog();
         _GainInstance = null;
      }
      /// <summary>
      /// Always edits channel 1's gain, independent of any selection.
      /// </summary>
      public void OnShowGain() {

         Gain.View view = new Gain.View();
         view.DataContext = new Gain.ViewModel(App.AmpInstance.Channel1.Gain);

         view.ShowInTaskbar = false;
         view.Owner = _mainView;
         view.ShowDialog();
      }

      /// <summary>
      /// Shows the progress window around an action that returns at once.
      /// </summary>
      public void OnShowProgress() {
         UploadDataProgress instance = new UploadDataProgress(() => {

            return;
         });
         ProgressWindow view = new ProgressWindow(instance) { ShowInTaskbar = false };
         view.Owner = _mainView;
         view.ShowDialog();
      }


      /// <summary>
      /// Backs the public LogMessage event, which uses explicit add and remove accessors.
      /// </summary>
      private event EventHandler<StatusMessageEventArg> _LogMessage;

      public event EventHandler<StatusMessageEventArg> LogMessage {
         add { _LogMessage += value; }
         remove { _LogMessage -= value; }
      }

      /// <summary>
      /// Raised synchronously on the caller's thread: from WriteToLogWindow on the UI thread and
      /// from the success path of ConnectToAmplifier. With no subscribers it does nothing.
      /// </summary>
      private void NotifyLogMessage(string message) {
         if (_LogMessage != null) {
            _LogMessage(this, new StatusMessageEventArg(message));
         }
      }



   }
}
