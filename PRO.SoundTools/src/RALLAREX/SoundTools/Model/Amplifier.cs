/*
 * Represents one connected amplifier with eight AudioChannel objects, and turns edits on those
 * channels into register, display and configuration writes sent through a protocol manager.
 * ConfigureAmplifier first detaches the channel event handlers and identifies the device. It then
 * loads a configuration from the device or from given XML, and reattaches the handlers only on
 * success. After that, each channel change event goes through WriteOneObjectToDSP, which builds an
 * address-to-bytes map. That map is written on a worker thread, optionally wrapped in the
 * channel's mute on and mute off writes, and then the display text is rewritten and an
 * AmplifierModifiedEvent is published. A full push is built by UpdateDsp as an UpdateTaskGroup for
 * a progress window to run, while bridge state travels as three bits of a single payload byte;
 * channels, configurationXML and the protocol manager are shared by the UI thread and every worker
 * thread started here.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using RALLAREX.SoundTools.Design.UserControls;
using RALLAREX.SoundTools.Events;
using RALLAREX.SoundTools.Features.Main;
using RALBEVAN.Communication;
using RALBEVAN.Devices;
using RALBEVAN.Events;
using RALBEVAN.RENNEDOR.Library_Objects;
using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;
using RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX;
using System.Net;
using System.Windows;

namespace RALLAREX.SoundTools.Model
{
    /// <summary>
    /// The constructor is private, so instances come from CreateNullAmplifier and become usable
    /// only after a ConfigureAmplifier call succeeds. All eight channels always exist, even on
    /// four-channel models, where several methods touch only Channel1 to Channel4.
    /// </summary>
    public sealed class Amplifier : INotifyPropertyChanged, IEventTarget
    {
        /// <summary>
        /// Every PowerModule deserialized from the PowerModule folder at construction.
        /// GetSpeakerPowerModule hands out these same instances, so one module object can be held
        /// by several channels at once.
        /// </summary>
        private ObservableCollection<PowerModule> powerModules;
        /// <summary>
        /// Owner window for the modal progress windows opened by WriteSpeakerProgram and
        /// UpdateDspTask. It is public and nothing in this class assigns it, so the caller must set
        /// it before those run.
        /// </summary>
        public View _mainView;
        /// <summary>
        /// ConfigureAmplifier reports its outcome with one of these. It returns NoError on success,
        /// ConfigureByWizard for a wizard file on a unit that is not new, FailedToReadVersion when
        /// the firmware query gives nothing, and FailedToConfigureAmp when applying the XML fails.
        /// </summary>
        public enum ConfigureErrors
        {
            NoError,
            Unknown,
            ConfigureByWizard,
            FailedToReadVersion,
            FailedToConfigureAmp
        }

        /// <summary>
        /// Both are filled from On.pml and Off.pml in the constructor. pinkNoiseToggle always
        /// writes the noise trim from the On record, then the pink noise object from whichever
        /// record matches the requested state.
        /// </summary>
        private PinkNoise m_pinkNoiseOn;
        private PinkNoise m_pinkNoiseOff;
        /// <summary>
        /// Guard that makes AttachDelegates and DetachDelegates idempotent. Without it a second
        /// attach would add each handler again, and every channel change would then be written to
        /// the device twice.
        /// </summary>
        private bool delegatesAttached;
        public event Action Disposed = () => { };
        /// <summary>
        /// Runs when a channel's speaker program changes. It writes the speaker registers through a
        /// modal progress window, chooses a new power module for the channel, writes that module,
        /// and publishes the modified event. A channel number below 1 is ignored.
        /// </summary>
        private void speakerChanged(object sender, EventArgs e, int channelNumber)
        {
            if (channelNumber < 1) return;
            ConcurrentDictionary<ushort, List<byte>> dspRegisterMap = WriteOneObjectToDSP(channelNumber,
                                                                                       Library.LibraryObjectTypes.
                                                                                           Speaker);
            WriteSpeakerProgram(dspRegisterMap, channelNumber);

            // Channels 1 and 2 pass the speaker's 300w compressor threshold and channels 3 to 8
            // pass the 100w one. For example, channel 4, bridged and not a sub, gets the "hd66"
            // module with its threshold set to CompressorThreshold100w.
            AudioChannel channel = GetChannelByNumber(channelNumber);
            if (channelNumber > 2)
            {
                channel.Power.Level = GetSpeakerPowerModule(channelNumber, channel.Speaker.CompressorThreshold100w, channel.Speaker.IsSub);
            }
            else
            {
                channel.Power.Level = GetSpeakerPowerModule(channelNumber, channel.Speaker.CompressorThreshold300w, channel.Speaker.IsSub);      
            }
            // Starts only after WriteSpeakerProgram's ShowDialog has returned, so the speaker
            // program writes are finished before the PowerModule registers go out, muted, on their
            // own worker thread.
            WriteBridgedPowerModule(channelNumber);
            FireModifiedEvent();
        }

        /// <summary>
        /// Writes the SourceSelection registers without muting, through the overload that passes
        /// channel 1 only to satisfy the channel guard. Address lookup still uses the real
        /// channelNumber inside WriteOneObjectToDSP.
        /// </summary>
        private void sourceModelChanged(object sender, EventArgs e, int channelNumber)
        {
            if (channelNumber < 1) return;
            ConcurrentDictionary<ushort, List<byte>> dspRegisterMap = WriteOneObjectToDSP(channelNumber,
                                                                                       Library.LibraryObjectTypes.
                                                                                           SourceSelection);
            WriteDspRegisters(dspRegisterMap); 
            FireModifiedEvent();
        }
        /// <summary>
        /// Same path as sourceModelChanged, except that muteWhileWriting is true. The channel's
        /// mute-on value is written before the compensation registers and the mute-off value after
        /// them, all on one worker thread.
        /// </summary>
        private void compensationChanged(object sender, EventArgs e, int channelNumber)
        {

            if (channelNumber < 1) return;
            ConcurrentDictionary<ushort, List<byte>> dspRegisterMap = WriteOneObjectToDSP(channelNumber,
                                                                                       Library.LibraryObjectTypes.
                                                                                           Compensation);
            WriteDspRegisters(dspRegisterMap, true, channelNumber);
            FireModifiedEvent();
        }

        /// <summary>
        /// Public entry point for rewriting a single compensation object type chosen by the caller.
        /// It uses the same mute-wrapped write and the same modified event as the compensation
        /// change handlers.
        /// </summary>
        public void UpdateCompensation(int channelNumber, Library.LibraryObjectTypes compensationType)
        {
            if (channelNumber < 1) return;
            ConcurrentDictionary<ushort, List<byte>> dspRegisterMap = WriteOneObjectToDSP(channelNumber,
                                                                                       compensationType);
            WriteDspRegisters(dspRegisterMap, true, channelNumber);
            FireModifiedEvent();    
        }
        /// <summary>
        /// This and the two handlers that follow differ only in the library object type they write:
        /// CompensationInstaller1, 2 or 3. Each one mutes the channel around the write, just as
        /// compensationChanged does.
        /// </summary>
        private void compensationInstaller1Changed(object sender, EventArgs e, int channelNumber)
        {
            
            if (channelNumber < 1) return;
            ConcurrentDictionary<ushort, List<byte>> dspRegisterMap = WriteOneObjectToDSP(channelNumber,
                                                                                       Library.LibraryObjectTypes.
                                                                                          CompensationInstaller1);
            WriteDspRegisters(dspRegisterMap, true, channelNumber);
            FireModifiedEvent();
        }

        private void compensationInstaller2Changed(object sender, EventArgs e, int channelNumber)
        {
            if (channelNumber < 1) return;
            ConcurrentDictionary<ushort, List<byte>> dspRegisterMap = WriteOneObjectToDSP(channelNumber,
                                                                                       Library.LibraryObjectTypes.
                                                                                          CompensationInstaller2);
            WriteDspRegisters(dspRegisterMap, true, channelNumber);
            FireModifiedEvent();
        }

        private void compensationInstaller3Changed(object sender, EventArgs e, int channelNumber)
        {
            if (channelNumber < 1) return;
            ConcurrentDictionary<ushort, List<byte>> dspRegisterMap = WriteOneObjectToDSP(channelNumber,
                                                                                       Library.LibraryObjectTypes.
                                                                                          CompensationInstaller3);
            WriteDspRegisters(dspRegisterMap, true, channelNumber);
            FireModifiedEvent();
        }

        /// <summary>
        /// The address comes from Mute.GetDataAddress(channel.Index), so the channel's Index, not
        /// its number, picks the register. The data is the Mute.Data value after the MuteChannelN
        /// setter has flipped IsMuteOn. The register write and the display refresh share one
        /// background thread.
        /// </summary>
        private void muteChannel(AudioChannel channel)
        {
            ushort memoryAddress = 0;
            List<byte> dspParametersData = null;
            memoryAddress = (ushort)(channel.Mute.GetDataAddress(channel.Index));
            dspParametersData = DataManager.ConvertHextoBytes(channel.Mute.Data);
            WriteDspRegisterAndUpdateDisplay(memoryAddress, dspParametersData, GetDisplayTextUsingIsModified());
            FireModifiedEvent();    
                       
        }

        /// <summary>
        /// Runs both writes synchronously on the caller's thread, so setting PinkNoise blocks until
        /// two device round trips finish. The noise trim write comes first and happens for both on
        /// and off.
        /// </summary>
        private void pinkNoiseToggle(bool on)
        {
            ushort memoryAddress = 0;

            memoryAddress = (ushort)m_pinkNoiseOn.NoiseTrimObject.ChannelAddress[0];  // will always be 0 index
            List<byte> dspParametersData = DataManager.ConvertHextoBytes(m_pinkNoiseOn.NoiseTrimObject.Data);
            WriteDspRegisterThread(memoryAddress, dspParametersData); 

            // Only the pink noise object itself differs between the two states: on uses the On
            // record's address and data, off uses the Off record's.
            if (on)
            {
                memoryAddress = (ushort)m_pinkNoiseOn.PinkNoiseObject.ChannelAddress[0];
                dspParametersData = DataManager.ConvertHextoBytes(m_pinkNoiseOn.PinkNoiseObject.Data);
            }
            else
            {
                memoryAddress = (ushort)m_pinkNoiseOff.PinkNoiseObject.ChannelAddress[0];
                dspParametersData = DataManager.ConvertHextoBytes(m_pinkNoiseOff.PinkNoiseObject.Data);
            }
            WriteDspRegisterThread(memoryAddress, dspParametersData);
        }

        /// <summary>
        /// Subscribes six event kinds on each of the eight channels, which makes 48 subscriptions.
        /// ConfigureAmplifier calls this last, so handlers never fire while a configuration is
        /// being applied to the channels.
        /// </summary>
        public void AttachDelegates()
        {
            if (!delegatesAttached)
            {
                //**********************Speaker programs************************
                Channel1.SpeakerProgramChanged += speakerChanged;
                Channel2.SpeakerProgramChanged += speakerChanged;
                Channel3.SpeakerProgramChanged += speakerChanged;
                Channel4.SpeakerProgramChanged += speakerChanged;
                Channel5.SpeakerProgramChanged += speakerChanged;
                Channel6.SpeakerProgramChanged += speakerChanged;
                Channel7.SpeakerProgramChanged += speakerChanged;
                Channel8.SpeakerProgramChanged += speakerChanged;

                //**********************Compensation programs************************
                Channel1.CompensationChanged += compensationChanged;
                Channel2.CompensationChanged += compensationChanged;
                Channel3.CompensationChanged += compensationChanged;
                Channel4.CompensationChanged += compensationChanged;
                Channel5.CompensationChanged += compensationChanged;
                Channel6.CompensationChanged += compensationChanged;
                Channel7.CompensationChanged += compensationChanged;
                Channel8.CompensationChanged += compensationChanged;

                //**********************Compensation installer 1 programs************************
                Channel1.CompensationInstaller1Changed += compensationInstaller1Changed;
                Channel2.CompensationInstaller1Changed += compensationInstaller1Changed;
                Channel3.CompensationInstaller1Changed += compensationInstaller1Changed;
                Channel4.CompensationInstaller1Changed += compensationInstaller1Changed;
                Channel5.CompensationInstaller1Changed += compensationInstaller1Changed;
                Channel6.CompensationInstaller1Changed += compensationInstaller1Changed;
                Channel7.CompensationInstaller1Changed += compensationInstaller1Changed;
                Channel8.CompensationInstaller1Changed += compensationInstaller1Changed;

                //**********************Compensation installer 2 programs************************
                Channel1.CompensationInstaller2Changed += compensationInstaller2Changed;
                Channel2.CompensationInstaller2Changed += compensationInstaller2Changed;
                Channel3.CompensationInstaller2Changed += compensationInstaller2Changed;
                Channel4.CompensationInstaller2Changed += compensationInstaller2Changed;
                Channel5.CompensationInstaller2Changed += compensationInstaller2Changed;
                Channel6.CompensationInstaller2Changed += compensationInstaller2Changed;
                Channel7.CompensationInstaller2Changed += compensationInstaller2Changed;
                Channel8.CompensationInstaller2Changed += compensationInstaller2Changed;

                //**********************Compensation installer 3 programs************************
                Channel1.CompensationInstaller3Changed += compensationInstaller3Changed;
                Channel2.CompensationInstaller3Changed += compensationInstaller3Changed;
                Channel3.CompensationInstaller3Changed += compensationInstaller3Changed;
                Channel4.CompensationInstaller3Changed += compensationInstaller3Changed;
                Channel5.CompensationInstaller3Changed += compensationInstaller3Changed;
                Channel6.CompensationInstaller3Changed += compensationInstaller3Changed;
                Channel7.CompensationInstaller3Changed += compensationInstaller3Changed;
                Channel8.CompensationInstaller3Changed += compensationInstaller3Changed;

                 //*********************** Source model **************************
                Channel1.SourceModelChanged += sourceModelChanged;
                Channel2.SourceModelChanged += sourceModelChanged;
                Channel3.SourceModelChanged += sourceModelChanged;
                Channel4.SourceModelChanged += sourceModelChanged;
                Channel5.SourceModelChanged += sourceModelChanged;
                Channel6.SourceModelChanged += sourceModelChanged;
                Channel7.SourceModelChanged += sourceModelChanged;
                Channel8.SourceModelChanged += sourceModelChanged;


                delegatesAttached = true;
            }
        }

        /// <summary>
        /// Must remove exactly the subscriptions that AttachDelegates adds. An event added there
        /// but not here would keep firing, and keep writing to the device, while a new
        /// configuration is loaded.
        /// </summary>
        public void DetachDelegates()
        {
            if (delegatesAttached)
            {
                //**********************Speaker programs************************
                Channel1.SpeakerProgramChanged -= speakerChanged;
                Channel2.SpeakerProgramChanged -= speakerChanged;
                Channel3.SpeakerProgramChanged -= speakerChanged;
                Channel4.SpeakerProgramChanged -= speakerChanged;
                Channel5.SpeakerProgramChanged -= speakerChanged;
                Channel6.SpeakerProgramChanged -= speakerChanged;
                Channel7.SpeakerProgramChanged -= speakerChanged;
                Channel8.SpeakerProgramChanged -= speakerChanged;

                //**********************Compensation programs************************
                Channel1.CompensationChanged -= compensationChanged;
                Channel2.CompensationChanged -= compensationChanged;
                Channel3.CompensationChanged -= compensationChanged;
                Channel4.CompensationChanged -= compensationChanged;
                Channel5.CompensationChanged -= compensationChanged;
                Channel6.CompensationChanged -= compensationChanged; 
                Channel7.CompensationChanged -= compensationChanged;
                Channel8.CompensationChanged -= compensationChanged;

                //**********************Compensation installer 1 programs************************
                Channel1.CompensationInstaller1Changed -= compensationInstaller1Changed;
                Channel2.CompensationInstaller1Changed -= compensationInstaller1Changed;
                Channel3.CompensationInstaller1Changed -= compensationInstaller1Changed;
                Channel4.CompensationInstaller1Changed -= compensationInstaller1Changed;
                Channel5.CompensationInstaller1Changed -= compensationInstaller1Changed;
                Channel6.CompensationInstaller1Changed -= compensationInstaller1Changed;
                Channel7.CompensationInstaller1Changed -= compensationInstaller1Changed;
                Channel8.CompensationInstaller1Changed -= compensationInstaller1Changed;

                //**********************Compensation installer 2 programs************************
                Channel1.CompensationInstaller2Changed -= compensationInstaller2Changed;
                Channel2.CompensationInstaller2Changed -= compensationInstaller2Changed;
                Channel3.CompensationInstaller2Changed -= compensationInstaller2Changed;
                Channel4.CompensationInstaller2Changed -= compensationInstaller2Changed;
                Channel5.CompensationInstaller2Changed -= compensationInstaller2Changed;
                Channel6.CompensationInstaller2Changed -= compensationInstaller2Changed;
                Channel7.CompensationInstaller2Changed -= compensationInstaller2Changed;
                Channel8.CompensationInstaller2Changed -= compensationInstaller2Changed;


                //**********************Compensation installer 3 programs************************
                Channel1.CompensationInstaller3Changed -= compensationInstaller3Changed;
                Channel2.CompensationInstaller3Changed -= compensationInstaller3Changed;
                Channel3.CompensationInstaller3Changed -= compensationInstaller3Changed;
                Channel4.CompensationInstaller3Changed -= compensationInstaller3Changed;
                Channel5.CompensationInstaller3Changed -= compensationInstaller3Changed;
                Channel6.CompensationInstaller3Changed -= compensationInstaller3Changed;
                Channel7.CompensationInstaller3Changed -= compensationInstaller3Changed;
                Channel8.CompensationInstaller3Changed -= compensationInstaller3Changed;

                //**********************Source model **************************
                Channel1.SourceModelChanged -= sourceModelChanged;
                Channel2.SourceModelChanged -= sourceModelChanged;
                Channel3.SourceModelChanged -= sourceModelChanged;
                Channel4.SourceModelChanged -= sourceModelChanged;
                Channel5.SourceModelChanged -= sourceModelChanged;
                Channel6.SourceModelChanged -= sourceModelChanged;
                Channel7.SourceModelChanged -= sourceModelChanged;
                Channel8.SourceModelChanged -= sourceModelChanged;
                delegatesAttached = false;
            }
        }


        /// <summary>
        /// XML of the configuration last read from or applied to the device. Backup writes it to
        /// disk after adding the bridge states, and RefeshConfigXML replaces it with a fresh read.
        /// </summary>
        private string configurationXML = "";

        /// <summary>
        /// The null check always succeeds here because no field initializer sets powerModules.
        /// Channels are built after the module list so that GetSpeakerPowerModule has something to
        /// search.
        /// </summary>
        private Amplifier()
        {
            if (powerModules == null)
            {
                powerModules = new ObservableCollection<PowerModule>();
                // Only files ending in .pml in the PowerModule folder are loaded. A missing folder
                // makes GetFiles throw DirectoryNotFoundException out of the constructor.
                DirectoryInfo info = new DirectoryInfo(Library.RootPath() + "\\" + "PowerModule");
                FileInfo[] files = info.GetFiles("*.pml");
                foreach (FileInfo file in files)
                {
                    try
                    {
                        PowerModule newmodule = PowerModule.Deserialize(file.FullName);
                        powerModules.Add(newmodule);
                    }
                    catch (Exception ex)
                    {
                        // A file that fails to deserialize raises a modal error dialog naming the
                        // file, and the loop then goes on with the remaining files.
                        new ErrorMessageWindow(file.FullName + ex.Message).ShowDialog();
                    }
                }
            }


            // Channels 1 and 2 start with the "st3" module and channels 3 to 8 with "st6", all at
            // 0 dB threshold. That is the same split at channel 2 that GetSpeakerPowerModule uses.
            // If no matching module loaded, the channel receives null.
            Channel1 = new AudioChannel(GetSpeakerPowerModule("st3", 0));
            Channel2 = new AudioChannel(GetSpeakerPowerModule("st3", 0));
            Channel3 = new AudioChannel(GetSpeakerPowerModule("st6", 0));
            Channel4 = new AudioChannel(GetSpeakerPowerModule("st6", 0));
            Channel5 = new AudioChannel(GetSpeakerPowerModule("st6", 0));
            Channel6 = new AudioChannel(GetSpeakerPowerModule("st6", 0));
            Channel7 = new AudioChannel(GetSpeakerPowerModule("st6", 0));
            Channel8 = new AudioChannel(GetSpeakerPowerModule("st6", 0));

            RennedorConfig = new RennedorConfiguration();
            protocolManager = new RennedorProtocolManager();
            



            //Creating common objects
            {
                // These records must load here because WriteDspRegisters and WriteSpeakerProgram
                // read _ucMuteOn and _ucMuteOff for every mute-wrapped write, and pinkNoiseToggle
                // reads both pink noise fields.
                RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX.PinkNoise.Deserialize(ref m_pinkNoiseOn, Library.RootPath() + @"\PinkNoise\On.pml");
                RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX.PinkNoise.Deserialize(ref m_pinkNoiseOff, Library.RootPath() + @"\PinkNoise\Off.pml");
                String path = Library.RootPath() + @"\Mute\uCOn.pml";
                Mute.Deserialize(ref _ucMuteOn, path);
                path = Library.RootPath() + @"\Mute\uCOff.pml";
                Mute.Deserialize(ref _ucMuteOff, path);


                // Do calls the handler for each GainEvent or DelayEvent published on the broker.
                // Both subscriptions live until CleanupSubscriptions is called, including on the
                // instance returned by CreateNullAmplifier.
                _GainEventSubscription = EventBroker.AsObservable<RALLAREX.SoundTools.Events.GainEvent>()
                    .Do(x => OnGainChanged(x))
                    .Subscribe();

                _DelayEventSubscription = EventBroker.AsObservable<RALLAREX.SoundTools.Events.DelayEvent>()
                    .Do(x => OnDelayChanged(x))
                    .Subscribe();
            }
        }

        /// <summary>
        /// Disposes both broker subscriptions so that gain and delay events stop reaching this
        /// instance.
        /// </summary>
        public void CleanupSubscriptions()
        {
            _GainEventSubscription.Dispose();
            _DelayEventSubscription.Dispose();
        }

        private readonly IDisposable _GainEventSubscription;
        private readonly IDisposable _DelayEventSubscription;
        Mute _ucMuteOn = null;
        Mute _ucMuteOff = null;



        /// <summary>
        /// Writes the Gain object for message.GainChannel without muting, using the same unmuted
        /// path as source selection.
        /// </summary>
        private void OnGainChanged(GainEvent message)
        {
            ConcurrentDictionary<ushort, List<byte>> dspRegisterMap = WriteOneObjectToDSP(message.GainChannel,
                                                                                       Library.LibraryObjectTypes.Gain);
            WriteDspRegisters(dspRegisterMap);
        }

        /// <summary>
        /// Writes the Delay object for message.DelayChannel without muting.
        /// </summary>
        private void OnDelayChanged(DelayEvent message)
        {
            ConcurrentDictionary<ushort, List<byte>> dspRegisterMap = WriteOneObjectToDSP(message.DelayChannel,
                                                                                       Library.LibraryObjectTypes.Delay);
            WriteDspRegisters(dspRegisterMap);
        }


        /// <summary>
        /// Joins the three pair flags with commas, for example "True,False,True" when pairs 3/4 and
        /// 7/8 are bridged. AddPropertyToConfig gets configurationXML by ref, so the stored field
        /// itself now carries that property before it is written to fileName.
        /// </summary>
        public void Backup(string fileName)
        {
            string bridgedStateXML = BridgedChannel3 + "," + BridgedChannel5 + "," + BridgedChannel7;
            RennedorConfig.AddPropertyToConfig(bridgedStateXML, ref configurationXML);
            File.WriteAllText(fileName, configurationXML);
            NotifyStatusMessage("Amplifier backed up successfully.");
        }

        /// <summary>
        /// If ConfigureAmplifier fails, returns an empty group named "Update Amplifier", so running
        /// it does nothing. On success, bridge flags are restored and flashed before the returned
        /// group pushes everything else.
        /// </summary>
        public UpdateTaskGroup Restore(string fileName)
        {
            string restoredXML = File.ReadAllText(fileName);
            if (ConfigureAmplifier(restoredXML) != ConfigureErrors.NoError)
                return new UpdateTaskGroup("Update Amplifier");
            // Expects the three tokens that Backup writes, in the order 3, 5, 7. bool.Parse
            // accepts "True" and "False" in any case. Fewer than three tokens throws
            // IndexOutOfRangeException, and any other text throws FormatException.
            string bridgeStatConfig = RennedorConfig.GetBridgedStatConfig(restoredXML);
            string[] bridgeStates = bridgeStatConfig.Split(',');
            BridgedChannel3 = bool.Parse(bridgeStates[0]);
            BridgedChannel5 = bool.Parse(bridgeStates[1]);
            BridgedChannel7 = bool.Parse(bridgeStates[2]);
            UpdateBridgeStateFlash();
            
            // The group is only built here. Nothing is sent until the caller runs it, for example
            // through a ProgressWindow.
            return UpdateDsp(true);
            
        }

        /// <summary>
        /// An empty configXML string makes ConfigureAmplifier read the configuration back from the
        /// device.
        /// </summary>
        public ConfigureErrors ConfigureAmplifier(IUSBDevice device)
        {
            return ConfigureAmplifier(device, "");
        }

        public ConfigureErrors ConfigureAmplifier(string configXML)
        {
            return ConfigureAmplifier(null, configXML);
        }
        /// <summary>
        /// Default, factory and test loads differ only in which RennedorConfig XML they pass in.
        /// The test load passes no device, so the firmware and model steps are skipped.
        /// </summary>
        public ConfigureErrors LoadDefaultConfiguration(IUSBDevice device)
        {
            string defaultConfigXML = RennedorConfig.GetDefaultConfiguration();
            return ConfigureAmplifier(device, defaultConfigXML);
        }

        public ConfigureErrors LoadFactoryConfiguration(IUSBDevice device)
        {
            string factoryConfigXML = RennedorConfig.GetFactoryConfiguration();
            return ConfigureAmplifier(device, factoryConfigXML);
        }
        public ConfigureErrors LoadTestConfiguration()
        {
            string testConfigXML = RennedorConfig.GetTestConfiguration();
            return ConfigureAmplifier(null, testConfigXML);
        }

        /// <summary>
        /// Runs the full update for App.AmpInstance, not for this instance, inside a modal progress
        /// window. When resetAfter is false it then rereads the device configuration into that
        /// instance's configurationXML.
        /// </summary>
        private void UpdateDspTask(bool resetAfter)
        {
            UpdateTaskGroupProgress groupProgress = new UpdateTaskGroupProgress(App.AmpInstance.UpdateDsp(resetAfter));
            ProgressWindow window = new ProgressWindow(groupProgress) { ShowInTaskbar = false };
            window.Owner = _mainView;
            window.ShowDialog();
            if (resetAfter) return;
            App.AmpInstance.RefeshConfigXML();
        }

        /// <summary>
        /// Handlers are detached for the whole call and reattached only on the success path. Every
        /// early return leaves them detached until a later call succeeds.
        /// </summary>
        public ConfigureErrors ConfigureAmplifier(IUSBDevice device, string configXML)
        {
            DetachDelegates();
           
            string description = "";
            if (device != null)
            {
                // The device is handed to the protocol manager before any query, because every
                // read below goes through protocolManager.
                Device = device;
                protocolManager.Device = device;
                description = Device.DeviceInfo.Description;
                string model = GetModel(description);
                string ampVersion = GetAmpVersion(description);
                // Is8ChannelAmp is only ever set to true here, never back to false, so an instance
                // that has seen one of these two models stays in eight-channel mode.
                if (model.Trim() == "TF1002" || model.Trim() == "TF1003")
                {
                    Is8ChannelAmp = true;
                }
                // Flushes queued responses on the calling thread, then asks for the firmware
                // version. A null reply publishes OperationFailedEvent and stops before any
                // configuration is read.
                ReadResponsesThread();
                Version = ReadFirmwareVersionThread();
                if (Version == null)
                {
                    EventBroker.Publish(new OperationFailedEvent { FailureMessage = "An error occurred while retrieving amplifier firmware version. If this error persists, please contact customer support." }, this);
                    return ConfigureErrors.FailedToReadVersion;
                }
            }

            string xml = "";
            // Only an empty string triggers a read from the device. A null configXML is passed on
            // as the XML itself.
            if (configXML == "")
            {
                xml = ReadConfigurationThread();
            }
            else
            {
                xml = configXML;
            }
            bool newUnit = RallarexConfiguration.IsNewUnit(xml);
            bool wizardFile = RallarexConfiguration.IsWizard(xml);
            bool ispro = RallarexConfiguration.IsSoundTools(xml);

            // A wizard file is rejected only when the unit is not new. A new unit is configured
            // from defaults whatever the file says.
            if (wizardFile && !newUnit)
            {
                return ConfigureErrors.ConfigureByWizard;
            }

            bool result;
            // For a new unit null is passed instead of the XML, so the configuration's own
            // contents are not applied to the channels.
            if (newUnit)
            {
                result = RennedorConfig.configureAmplifierFromConfiguration(this, description, null);
            }
            else
            {
                result = RennedorConfig.configureAmplifierFromConfiguration(this, description, xml);
            }
            // On failure the channels are configured once more with null XML, and the call reports
            // FailedToConfigureAmp. configurationXML keeps its earlier value.
            if (!result)
            {
                result = RennedorConfig.configureAmplifierFromConfiguration(this, description, null);
                return ConfigureErrors.FailedToConfigureAmp;
            }

            // Stored only after the channels were configured from it, so Backup and UpdateDspTask
            // see the configuration that is now in effect.
            configurationXML = xml;

            if (Is8ChannelAmp)
            {
                // On eight-channel models the device's own bridge bits overwrite whatever bridge
                // state the configuration set on the channels.
                ReadAmpBridgeState();
            }
            // result is true on this path, so this clears the modified flag on all eight channels.
            IsModified = !result;
            AttachDelegates();
            return ConfigureErrors.NoError;
        }

        /// <summary>
        /// Matching trims and upper-cases both sides, so "hd6 " matches a module whose short name
        /// is "HD6". The threshold is written onto the shared instance, so every channel holding
        /// that module sees the new value. Returns null when no module matches.
        /// </summary>
        public PowerModule GetSpeakerPowerModule(string powerModule, double thresholdGainDB)
        {
            foreach (PowerModule module in powerModules)
            {
                if (module.ShortName.Trim().ToUpper() == powerModule.Trim().ToUpper())
                {
                    module.ThresholdGainDB = thresholdGainDB;
                    return module;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null for any number outside 1 to 8.
        /// </summary>
        private AudioChannel GetChannelByNumber(int chanNumber)
        {
            switch (chanNumber)
            {
                case 1: return Channel1;
                case 2: return Channel2;
                case 3: return Channel3;
                case 4: return Channel4;
                case 5: return Channel5;
                case 6: return Channel6;
                case 7: return Channel7;
                case 8: return Channel8;
            }
            return null;
        }

        /// <summary>
        /// Channels 1 and 2 are never bridged. Channels 3 and 4 follow BridgedChannel3, 5 and 6
        /// follow BridgedChannel5, and 7 and above follow BridgedChannel7.
        /// </summary>
        private bool IsChannelBridged(int chan)
        {
            if (chan < 3) return false;
            if (chan < 5) return BridgedChannel3;
            if (chan < 7) return BridgedChannel5;
            return BridgedChannel7;
        }

        /// <summary>
        /// Chooses the module name from bridge state, IsSub and whether the channel is above 2.
        /// Bridged channels take "hd66" or "st66", unbridged channels 3 to 8 take "hd6" or "st6",
        /// and unbridged 1 or 2 take "hd3" or "st3". Non-sub speakers use the "hd" names and subs
        /// the "st" names.
        /// </summary>
        public PowerModule GetSpeakerPowerModule(int chanNumber, double thresholdGainDB, bool IsSub)
        {
            if (IsChannelBridged(chanNumber))
            {
                if (!IsSub)
                {
                    if(chanNumber > 2)
                        return GetSpeakerPowerModule("hd66", thresholdGainDB);
                    return GetSpeakerPowerModule("hd36", thresholdGainDB);
                }

                if (chanNumber > 2)
                    return GetSpeakerPowerModule("st66", thresholdGainDB);
                return GetSpeakerPowerModule("st36", thresholdGainDB);
            }

            if (!IsSub)
            {
                if (chanNumber > 2)
                    return GetSpeakerPowerModule("hd6 ", thresholdGainDB);
                return GetSpeakerPowerModule("hd3 ", thresholdGainDB);
            }

            if (chanNumber > 2)
                return GetSpeakerPowerModule("st6 ", thresholdGainDB);
            return GetSpeakerPowerModule("st3 ", thresholdGainDB);
        }

        /// <summary>
        /// Maps one model character to an integer key used by both prefix tables. A character other
        /// than these six keys throws KeyNotFoundException in ConfigurePowerLevel.
        /// </summary>
        private static readonly ConcurrentDictionary<char, int> PowerMap = new ConcurrentDictionary<char, int>(
                                                                                new List<KeyValuePair<char, int>>()
                                                                                {
                                                                                    new KeyValuePair<char, int>('9', 1000),
                                                                                    new KeyValuePair<char, int>('5', 500),
                                                                                    new KeyValuePair<char, int>('4', 450),
                                                                                    new KeyValuePair<char, int>('2', 200),
                                                                                    new KeyValuePair<char, int>('1', 125),
                                                                                    new KeyValuePair<char, int>('0', 0),
                                                                                });

        /// <summary>
        /// The two prefix tables differ only at key 1000: "1000ASP" here and "1000A" in
        /// SecondPowerMapFilePrefix. Every other key gives the same prefix in both.
        /// </summary>
        private static readonly ConcurrentDictionary<int, string> FirstPowerMapFilePrefix =
            new ConcurrentDictionary<int, string>(
                                        new List<KeyValuePair<int, string>>()
                                                                                {
                                                                                    new KeyValuePair<int, string>(1000, "1000ASP"),
                                                                                    new KeyValuePair<int, string>(500, "500ASP-A"),
                                                                                    new KeyValuePair<int, string>(450, "125ASX2BTL"),
                                                                                    new KeyValuePair<int, string>(200, "50ASX2BTL"),
                                                                                    new KeyValuePair<int, string>(125, "125ASX2"),
                                                                                    new KeyValuePair<int, string>(0, "None"),
                                                                                });

        private static readonly ConcurrentDictionary<int, string> SecondPowerMapFilePrefix =
           new ConcurrentDictionary<int, string>(
                                       new List<KeyValuePair<int, string>>()
                                                                                {
                                                                                    new KeyValuePair<int, string>(1000, "1000A"),
                                                                                    new KeyValuePair<int, string>(500, "500ASP-A"),
                                                                                    new KeyValuePair<int, string>(450, "125ASX2BTL"),
                                                                                    new KeyValuePair<int, string>(200, "50ASX2BTL"),
                                                                                    new KeyValuePair<int, string>(125, "125ASX2"),
                                                                                    new KeyValuePair<int, string>(0, "None"),
                                                                                });

        /// <summary>
        /// Sets the transformer flag and amp version on channels 1 to 4, and on 5 to 8 for
        /// eight-channel models. It then sets power levels and, on four-channel models, per-channel
        /// file prefixes. It returns true on every path.
        /// </summary>
        private bool ConfigurePowerLevel(string model, int ampVersion)
        {
            bool hasTransformer = false;
            bool wss = false;

            // A four-character model has no suffix. For five characters, the fifth character
            // decides both flags: T sets hasTransformer and P sets wss. For longer models,
            // hasTransformer comes from the sixth character and wss still from the fifth.
            if (model.Length == 4)
            {
                hasTransformer = false;
                wss = false;
            }
            else if (model.Length == 5)
            {
                hasTransformer = model[4].ToString().ToUpper() == "T";
                wss = model[4].ToString().ToUpper() == "P";
            }
            else if (model.Length > 5)
            {
                hasTransformer = model[5].ToString().ToUpper() == "T";
                wss = model[4].ToString().ToUpper() == "P";
            }

            Channel1.Power.Trasformer = hasTransformer;
            Channel2.Power.Trasformer = hasTransformer;
            Channel3.Power.Trasformer = hasTransformer;
            Channel4.Power.Trasformer = hasTransformer;

            Channel1.Power.AmpVersion = ampVersion;
            Channel2.Power.AmpVersion = ampVersion;
            Channel3.Power.AmpVersion = ampVersion;
            Channel4.Power.AmpVersion = ampVersion;
            
            int ch1Power = 0;
            int ch2Power = 0;
            int ch3Power = 0;
            int ch4Power = 0;


            // Eight-channel models skip the model digits entirely. Every channel simply gets its
            // default "st3" or "st6" module.
            if (Is8ChannelAmp)
            {
                Channel5.Power.Trasformer = hasTransformer;
                Channel6.Power.Trasformer = hasTransformer;
                Channel7.Power.Trasformer = hasTransformer;
                Channel8.Power.Trasformer = hasTransformer;

                Channel5.Power.AmpVersion = ampVersion;
                Channel6.Power.AmpVersion = ampVersion;
                Channel7.Power.AmpVersion = ampVersion;
                Channel8.Power.AmpVersion = ampVersion;

                Channel1.Power.Level = GetSpeakerPowerModule("st3", 0);
                Channel2.Power.Level = GetSpeakerPowerModule("st3", 0);
                Channel3.Power.Level = GetSpeakerPowerModule("st6", 0);
                Channel4.Power.Level = GetSpeakerPowerModule("st6", 0);
                Channel5.Power.Level = GetSpeakerPowerModule("st6", 0);
                Channel6.Power.Level = GetSpeakerPowerModule("st6", 0);
                Channel7.Power.Level = GetSpeakerPowerModule("st6", 0);
                Channel8.Power.Level = GetSpeakerPowerModule("st6", 0);
            }
            else
            {


                // The first four model characters each give one channel's key. For example, "9911"
                // gives 1000, 1000, 125 and 125 for channels 1 to 4. A model shorter than four
                // characters throws IndexOutOfRangeException.
                ch1Power = PowerMap[model[0]];
                ch2Power = PowerMap[model[1]];
                ch3Power = PowerMap[model[2]];
                ch4Power = PowerMap[model[3]];


                // Channel 2 is compared with channel 1, and channel 3 with channel 4. An equal
                // pair makes the compared channel use the second table. With "9911", Channel1 gets
                // "1000ASP", Channel2 "1000A", Channel4 "125ASX2", and Channel3 also "125ASX2",
                // since the tables agree at 125.
                Channel1.Power.FilePreFix = FirstPowerMapFilePrefix[ch1Power];
                Channel2.Power.FilePreFix = ch1Power != ch2Power ? FirstPowerMapFilePrefix[ch2Power] : SecondPowerMapFilePrefix[ch2Power];
                Channel4.Power.FilePreFix = FirstPowerMapFilePrefix[ch4Power];
                Channel3.Power.FilePreFix = ch3Power != ch4Power ? FirstPowerMapFilePrefix[ch3Power] : SecondPowerMapFilePrefix[ch3Power];
    
                Channel1.Power.Level = GetSpeakerPowerModule("st3", 0);
                Channel2.Power.Level = GetSpeakerPowerModule("st3", 0);
                Channel3.Power.Level = GetSpeakerPowerModule("st6", 0);
                Channel4.Power.Level = GetSpeakerPowerModule("st6", 0);
                // Unless the model's fifth character is P, any channel left without a power module
                // gets Index 0. That check covers all eight channels, including 5 to 8, which this
                // four-channel branch did not assign.
                if (!wss)
                {
                    if (Channel1.Power.Level == null)
                    {
                        Channel1.Index = 0;
                    }
                    if (Channel2.Power.Level == null)
                    {
                        Channel2.Index = 0;
                    }
                    if (Channel3.Power.Level == null)
                    {
                        Channel3.Index = 0;
                    }
                    if (Channel4.Power.Level == null)
                    {
                        Channel4.Index = 0;
                    }
                    if (Channel5.Power.Level == null)
                    {
                        Channel5.Index = 0;
                    }
                    if (Channel6.Power.Level == null)
                    {
                        Channel6.Index = 0;
                    }
                    if (Channel7.Power.Level == null)
                    {
                        Channel7.Index = 0;
                    }
                    if (Channel8.Power.Level == null)
                    {
                        Channel8.Index = 0;
                    }
                }   
            }

            return true;
        }

        /// <summary>
        /// The private constructor is reached only through this method. The result has Name "No
        /// device found" and IsValid false, with channels and subscriptions already built.
        /// </summary>
        public static Amplifier CreateNullAmplifier()
        {
            Amplifier device = new Amplifier()
                {
                    Name = "No device found",
                    IsValid = false
                };
            return device;
        }

        /// <summary>
        /// Wraps the private _StatusMessage event, so NotifyStatusMessage can test for subscribers
        /// and raise it.
        /// </summary>
        public event StatusMessageEventHandler StatusMessage
        {
            add { _StatusMessage += value; }
            remove { _StatusMessage -= value; }
        }

        /// <summary>
        /// One handler receives status messages from this class, RennedorConfig and the protocol
        /// manager.
        /// </summary>
        public void Subscribe(StatusMessageEventHandler handler)
        {
            StatusMessage += handler;
            RennedorConfig.StatusMessage += handler;
            protocolManager.StatusMessage += handler;
        }


        /// <summary>
        /// Takes the eighth character, index 7, of the description's last space-separated word,
        /// upper-cased. With a last word of "ABCDEFgh" it returns "G". A last word shorter than
        /// eight characters throws ArgumentOutOfRangeException.
        /// </summary>
        private static string GetAmpVersion(string name)
        {
            string[] words = name.Trim().Split(' ');
            string lastWord = words[words.Count() - 1];
            string ampVersion = lastWord.Substring(7, 1).ToUpper();
            return ampVersion;
        }

        /// <summary>
        /// Takes the first six characters of the last space-separated word, so "ABCDEFgh" gives
        /// "ABCDEF". A last word shorter than six characters throws ArgumentOutOfRangeException.
        /// </summary>
        private static string GetModel(string name)
        {
            string[] words = name.Trim().Split(' ');
            string lastWord = words[words.Count() - 1];
            string model = lastWord.Substring(0, 6);
            return model;
        }

        public string DisplayText
        {
            get
            {
                return GetDisplayText();
            }
        }
        /// <summary>
        /// Joins the channels' modified-aware strings in the same order that GetDisplayText uses.
        /// Live writes use this text between full updates, and UpdateDsp clears the flags once the
        /// display image has been written.
        /// </summary>
        private string GetDisplayTextUsingIsModified()
        {
            if (Is8ChannelAmp)
            {
                return
                     Channel1.Amp8ChanDisplayUsingIsModifiedString +
                     Channel2.Amp8ChanDisplayUsingIsModifiedString +
                     Channel3.Amp8ChanDisplayUsingIsModifiedString +
                     Channel4.Amp8ChanDisplayUsingIsModifiedString +
                     Channel5.Amp8ChanDisplayUsingIsModifiedString +
                     Channel6.Amp8ChanDisplayUsingIsModifiedString +
                     Channel7.Amp8ChanDisplayUsingIsModifiedString +
                     Channel8.Amp8ChanDisplayUsingIsModifiedString;
            }
            if (Channel4.Index == 0)
            {
                return
                     Channel4.AmpDisplayUsingIsModifiedString +
                     Channel1.AmpDisplayUsingIsModifiedString +
                     Channel2.AmpDisplayUsingIsModifiedString +
                     Channel3.AmpDisplayUsingIsModifiedString;
            }
            return
                     Channel1.AmpDisplayUsingIsModifiedString +
                     Channel2.AmpDisplayUsingIsModifiedString +
                     Channel3.AmpDisplayUsingIsModifiedString +
                     Channel4.AmpDisplayUsingIsModifiedString;
        }
        /// <summary>
        /// The inner format right-aligns the text in (length + text length) / 2 columns, and the
        /// outer format left-pads the result to length. "ab" at 6 becomes "  ab  ", and "abc" at 6
        /// becomes " abc  ". Text longer than length is cut, so the result is always exactly length
        /// characters long.
        /// </summary>
        private string CenterAndPad(string text, int length)
        {
            string format = "{0,-" + length + "}";
            string t = text.Length > length ? text.Substring(0, length) : text;
            // Center the value
            var s = string.Format(format, string.Format("{0," + string.Format("{0}", ((length + t.Length) / 2)) + "}", t));

            return s;
        }
        /// <summary>
        /// Both branches give 160 characters: 20, 20, 60 and 60 on eight-channel models, and four
        /// blocks of 40 otherwise. The four-channel branch reads Device.DeviceInfo, so it needs a
        /// configured device.
        /// </summary>
        private string GetSplashScreenText()
        {
            string str1;
            string str2;
            string str3;
            string str4;
            if (Is8ChannelAmp)
            {
                str1 = CenterAndPad(Version, 20);
                str2 = CenterAndPad(@"Initializing...", 20);
                str3 = CenterAndPad(" ", 60);
                str4 = CenterAndPad(" ", 60);
            }
            else
            {
                str1 = CenterAndPad(Device.DeviceInfo.Description, 40);
                str2 = CenterAndPad(Version, 40);
                str3 = CenterAndPad(" ", 40);
                str4 = CenterAndPad(@"Initializing...", 40);
            }
            var sb = new StringBuilder(str1);
            sb.Append(str2);
            sb.Append(str3);
            sb.Append(str4);
            return sb.ToString();
        }
        /// <summary>
        /// Eight-channel models join all eight channel strings in order. Four-channel models join
        /// only channels 1 to 4, and put Channel4's string first when its Index is 0, as
        /// ConfigurePowerLevel sets when that channel has no power module.
        /// </summary>
        private string GetDisplayText()
        {
            if (Is8ChannelAmp)
            {
                return
                     Channel1.Amp8ChanDisplayString +
                     Channel2.Amp8ChanDisplayString + 
                     Channel3.Amp8ChanDisplayString +
                     Channel4.Amp8ChanDisplayString +
                     Channel5.Amp8ChanDisplayString +
                     Channel6.Amp8ChanDisplayString +
                     Channel7.Amp8ChanDisplayString +
                     Channel8.Amp8ChanDisplayString;
            }
            if (Channel4.Index == 0)
            {
                return
                     Channel4.AmpDisplayString +
                     Channel1.AmpDisplayString +
                     Channel2.AmpDisplayString +
                     Channel3.AmpDisplayString;
            }
            return
                     Channel1.AmpDisplayString +
                     Channel2.AmpDisplayString +
                     Channel3.AmpDisplayString +
                     Channel4.AmpDisplayString;
        }

        /// <summary>
        /// Fire and forget: the packet goes out on a new thread, and the response header and data
        /// are dropped.
        /// </summary>
        public void ExecuteCommand(DeviceCommand cmd, List<DeviceResponse> ExpectedResponses)
        {

            RennedorWorkPacket p = new RennedorWorkPacket(cmd);
            WriteDevice(p, ExpectedResponses);
        }

        /// <summary>
        /// Runs the flush on a new thread and returns at once. ConfigureAmplifier calls the Thread
        /// variant directly, so the flush is done before it asks for the version.
        /// </summary>
        public void ReadResponses()
        {
            Thread thread = new Thread(ReadResponsesThread);
            thread.Start();
        }

        public void ReadResponsesThread()
        {
            protocolManager.FlushResponses();
        }

        public UpdateTaskGroup UpdateDsp()
        {
            return UpdateDsp(false);
        }

        /// <summary>
        /// Replaces configurationXML with a fresh device read, which is null when the device gives
        /// no configuration description.
        /// </summary>
        public void RefeshConfigXML()
        {
            configurationXML = ReadConfigurationThread();
        }

        /// <summary>
        /// Builds four tasks in order: parameter RAM, device configuration XML, splash image and
        /// LED display image. Nothing is sent here; the group's runner executes the tasks.
        /// </summary>
        public UpdateTaskGroup UpdateDsp(bool restAfterUpdate)
        {
            UpdateTaskGroup group = new UpdateTaskGroup("Update Amplifier");
            try
            {
                {
                    string configXml = "";
                    // configXml is filled now, and the configuration task later sends this
                    // snapshot. Channel edits made after this call but before the group runs are
                    // not part of the XML.
                    RennedorConfig.updateConfiguration(this, ref configXml);
                    // Reads the base parameter file and merges all eight channels now. Any
                    // exception from this build lands in the catch below.
                    RennedorWorkPacket updateParameterRam = CreateWorkPacket(DeviceCommand.WriteParameterRam, GetParameterRAMData());
                    UpdateTask writeParameterRam = new UpdateTask("Write Parameter RAM", "",
                        updateParameterRam, p => ExecuteWrite(updateParameterRam))
                    {
                        OnSuccess = () =>
                        {
                            // The bridge flags are flashed only after the parameter RAM write
                            // reports success.
                            UpdateBridgeStateFlash();
                        },
                        OnError = () =>
                        {
                            
                            EventBroker.Publish(new OperationFailedEvent { FailureMessage = "An error occurred while writing to amplifier.  If this error persists, please contact customer support." }, this);
                        }
                    };
                    group.Add(writeParameterRam);

                    // The configuration is sent as its UTF-8 bytes with no address prefix.
                    RennedorWorkPacket updateDeviceConfig = CreateWorkPacket(DeviceCommand.WriteDeviceConfiguration,
                                                                        Encoding.UTF8.GetBytes(configXml).ToList());
                    UpdateTask updateDeviceConfigTask = new UpdateTask("", "", updateDeviceConfig,
                                                                       p => ExecuteWrite(updateDeviceConfig))
                    {
                        OnSuccess = () => NotifyStatusMessage("Amplifier configuration updated."),
                        OnError = () =>
                        {
                            NotifyStatusMessage("Error: Failed to update amplifier configuration!");
                            EventBroker.Publish(new OperationFailedEvent { FailureMessage = "An error occurred while writing to amplifier.  If this error persists, please contact customer support." }, this);
                        }
                    };
                    group.Add(updateDeviceConfigTask);

                    //Write splash image
                    RennedorWorkPacket writeLcdDisplaySplashImage =
                        CreateWorkPacket(DeviceCommand.WriteLCDDisplaySplashImage, Encoding.UTF8.GetBytes(GetSplashScreenText()).ToList());
                    // Sends the 160-character splash text. On success the current display text is
                    // pushed at address 0 as well.
                    UpdateTask splashTask = new UpdateTask("", "", writeLcdDisplaySplashImage,
                        p => ExecuteWrite(writeLcdDisplaySplashImage))
                    {
                        OnSuccess = () =>
                        {
                            NotifyStatusMessage("Amplifier splash display image updated.");
                            WriteDisplayThread(0, GetDisplayText());
                        },
                        OnError = () =>
                        {
                            NotifyStatusMessage("Error: Failed to update amplifier splash display image!");
                            EventBroker.Publish(new OperationFailedEvent { FailureMessage = "An error occurred while writing to amplifier.  If this error persists, please contact customer support." }, this);
                        }
                    };
                    group.Add(splashTask);


                    //Write ldisplay
                    RennedorWorkPacket writeLedDisplayImage =
                        CreateWorkPacket(DeviceCommand.WriteLEDDisplayImage, Encoding.UTF8.GetBytes(GetDisplayText()).ToList());
                    // On success the channel modified flags are cleared before the display write,
                    // so any later modified-aware text starts from a clean state.
                    UpdateTask task = new UpdateTask("", "", writeLedDisplayImage,
                        p => ExecuteWrite(writeLedDisplayImage))
                    {
                        OnSuccess = () =>
                        {
                            NotifyStatusMessage("Amplifier display image updated.");
                            //clear the display modification flag
                            SetChanelModifiedFalse();
                            WriteDisplayThread(0, GetDisplayText());
                        },
                        OnError = () =>
                        {
                            NotifyStatusMessage("Error: Failed to update amplifier display image!");
                            EventBroker.Publish(new OperationFailedEvent { FailureMessage = "An error occurred while writing to amplifier.  If this error persists, please contact customer support." }, this);
                        }
                    };
                    group.Add(task);
                }
            }
            catch (Exception ex)
            {
                // An exception partway through still returns the group with the tasks added before
                // it, and the error reaches callers only as a status message.
                string msg = "Failed to update amplifier (error " + ex + ")";
                NotifyStatusMessage(msg);
            }
            return group;

        }

        /// <summary>
        /// Clears the flag on all eight channels, with the same effect as setting IsModified to
        /// false.
        /// </summary>
        private void SetChanelModifiedFalse()
        {
            Channel1.IsModified = false;
            Channel2.IsModified = false;
            Channel3.IsModified = false;
            Channel4.IsModified = false;
            Channel5.IsModified = false;
            Channel6.IsModified = false;
            Channel7.IsModified = false;
            Channel8.IsModified = false;
        }

        /// <summary>
        /// Sends the image on a new thread; the result is reported only through a status message.
        /// </summary>
        public void WriteDspSelfBootMemory(List<byte> image)
        {
            Thread thread = new Thread(() => WriteDspSelfBootMemoryThread(image));
            thread.Start();
        }

        /// <summary>
        /// No status message is raised when the device gives no header at all.
        /// </summary>
        public void WriteDspSelfBootMemoryThread(List<byte> image)

        {
            RennedorWorkPacket p = new RennedorWorkPacket(DeviceCommand.WriteDSPSelfBootMemory) { Data = image };
            List<DeviceResponse> expectedResponses = new List<DeviceResponse>() { DeviceResponse.WriteSuccess, DeviceResponse.Comment, DeviceResponse.InvalidCommand };
            RennedorPacketHeader header = null;
            List<byte> response = null;
            protocolManager.WriteDeviceAndReadResponse(p, expectedResponses, ref header, ref response);


            if (header == null) return;

            if (header.Command == DeviceCommand.WriteSuccess)
            {
                NotifyStatusMessage("DSP self boot image updated.");
            }
            else
            {
                NotifyStatusMessage("Error: Failed to DSP self boot image!");
            }
        }

        /// <summary>
        /// Starts the query on a new thread and drops the version it returns. Use
        /// ReadFirmwareVersionThread to get the value.
        /// </summary>
        public void ReadFirmwareVersion()
        {

            Thread thread = new Thread(() => ReadFirmwareVersionThread());
            thread.Start();
        }

        /// <summary>
        /// Channels 1 to 8 supply their DSP objects for the given type, and any other number
        /// returns null. Each object's address comes from ChannelAddress[channelNumber - 1], and
        /// its hex data is turned into bytes. When two objects share an address, TryAdd keeps the
        /// first one.
        /// </summary>
        public ConcurrentDictionary<ushort, List<byte>> WriteOneObjectToDSP(int channelNumber,
                                             Library.LibraryObjectTypes objectType)
        {
            List<BaseObject> dataList = null;
            switch (channelNumber)
            {
                case 1: dataList = Channel1.OneObjectToDSPData(objectType);
                    break;
                case 2: dataList = Channel2.OneObjectToDSPData(objectType);
                    break;
                case 3:
                    dataList = Channel3.OneObjectToDSPData(objectType);
                    break;
                case 4:
                    dataList = Channel4.OneObjectToDSPData(objectType);
                    break;
                case 5:
                    dataList = Channel5.OneObjectToDSPData(objectType);
                    break;
                case 6:
                    dataList = Channel6.OneObjectToDSPData(objectType);
                    break;
                case 7:
                    dataList = Channel7.OneObjectToDSPData(objectType);
                    break;
                case 8:
                    dataList = Channel8.OneObjectToDSPData(objectType);
                    break;
            }

            if (dataList != null)
            {
                ConcurrentDictionary<ushort, List<byte>> map = new ConcurrentDictionary<ushort, List<byte>>();

                foreach (BaseObject obj in dataList)
                {
                    ushort Address = (ushort)obj.ChannelAddress[channelNumber - 1];
                    List<byte> Data = DataManager.ConvertHextoBytes(obj.Data);
                    map.TryAdd(Address, Data);
                }
                return map;
            }
            return null;
        }

        /// <summary>
        /// Starts from a fresh read of the base parameter file each time. Each channel overwrites
        /// the values at its own Index, in the order channel 1 to 8, so a later channel wins where
        /// two use the same Index. All parameters are then converted to bytes in list order.
        /// </summary>
        private IEnumerable<byte> GetParameterRAMData()
        {
            //read in the base parameter ram image to use as the starting point
            string path = Library.RootPath() + @"\RallarexBaseParameterRAM.Params";
            BaseParameterRAM BaseParams = new BaseParameterRAM(new StreamReader(path), true);

            Channel1.ReplaceParameterRamValues(Channel1.Index, ref BaseParams);
            Channel2.ReplaceParameterRamValues(Channel2.Index, ref BaseParams);
            Channel3.ReplaceParameterRamValues(Channel3.Index, ref BaseParams);
            Channel4.ReplaceParameterRamValues(Channel4.Index, ref BaseParams);
            Channel5.ReplaceParameterRamValues(Channel5.Index, ref BaseParams);
            Channel6.ReplaceParameterRamValues(Channel6.Index, ref BaseParams);
            Channel7.ReplaceParameterRamValues(Channel7.Index, ref BaseParams);
            Channel8.ReplaceParameterRamValues(Channel8.Index, ref BaseParams);

            string[] strings = new string[BaseParams.ParameterList.Count];
            for (int i = 0; i < BaseParams.ParameterList.Count; i++)
            {
                strings[i] = BaseParams.ParameterList[i].Data;
            }
            List<byte> parameterRamData = DataManager.ConvertHextoBytes(strings);
            return parameterRamData;
        }

        public void ReadDisplayStatus()
        {
            Thread thread = new Thread(() => ReadDisplayStatusThread());
            thread.Start();
        }

        /// <summary>
        /// Returns true only for DisplayCompletedSuccessfully. Any other reply, or no header at
        /// all, gives false.
        /// </summary>
        public bool ReadDisplayStatusThread()
        {
            RennedorWorkPacket p = new RennedorWorkPacket(DeviceCommand.LcdDisplayStatus);
            List<DeviceResponse> expectedResponses = new List<DeviceResponse>()
                                                         {
                                                             DeviceResponse.DisplayCompletedSuccessfully,
                                                             DeviceResponse.DisplayNotDone, DeviceResponse.Comment
                                                         };
            RennedorPacketHeader header = null;
            List<byte> response = null;

            bool ret = false;
            protocolManager.WriteDeviceAndReadResponse(p, expectedResponses, ref header, ref response);
            if (header != null)
            {
                ret = header.Command == DeviceCommand.DisplayCompletedSuccessfully;
            }
            return ret;
        }

        /// <summary>
        /// Runs the status query synchronously on the caller's thread.
        /// </summary>
        public bool IsDisplayInSync()
        {
            return ReadDisplayStatusThread();
        }

        public void ResetDSP()
        {
            Thread thread = new Thread(ResetDSPThread);
            thread.Start();
        }

        /// <summary>
        /// Analog reset, a 100 ms pause, the DSP reset command with its status message, a 4000 ms
        /// pause, then analog unreset. The thread therefore takes at least 4.1 seconds.
        /// Eight-channel models then reread the bridge state.
        /// </summary>
        public void ResetDSPThread()
        {
            // Clear the DSP so the amp starts in a reset state
            RennedorWorkPacket p0 = CreateWorkPacket(DeviceCommand.CHIP_ANALOG_RESET);
            ExecuteWrite(p0);
            Thread.Sleep(100);

            //Reset the DSP and wait for the device to signal completion
            RennedorWorkPacket p = new RennedorWorkPacket(DeviceCommand.DSPReset);
            List<DeviceResponse> expectedResponses = new List<DeviceResponse>() { DeviceResponse.WriteSuccess, DeviceResponse.Comment };
            RennedorPacketHeader header = null;
            List<byte> response = null;

            protocolManager.WriteDeviceAndReadResponse(p, expectedResponses, ref header, ref response);
            if (header != null)
            {
                if (header.Command == DeviceCommand.WriteSuccess)
                {
                    NotifyStatusMessage("Amplifier DSP reset.");
                }
                else
                {
                    NotifyStatusMessage("Error: Failed to reset amplifier DSP!");
                }
            }

            Thread.Sleep(4000);
            // Take the DSP out of the reset state
            RennedorWorkPacket p1 = CreateWorkPacket(DeviceCommand.CHIP_ANALOG_UNRESET);
            ExecuteWrite(p1);

            if (Is8ChannelAmp)
            {
                ReadAmpBridgeState();
            }
        }

        /// <summary>
        /// Returns the reply decoded as ASCII only when the device answers with FirmwareInformation
        /// and a non-empty body. Every other case returns null.
        /// </summary>
        public string ReadFirmwareVersionThread()
        {
            RennedorWorkPacket p = new RennedorWorkPacket(DeviceCommand.GetFirmwareVersion);
            List<DeviceResponse> expectedResponses = new List<DeviceResponse>()
                                                         {
                                                             DeviceResponse.FirmwareInformation,
                                                             DeviceResponse.Comment
                                                         };
            RennedorPacketHeader header = null;
            List<byte> response = null;
            string firmwareVersion = null;
            protocolManager.WriteDeviceAndReadResponse(p, expectedResponses, ref header, ref response);
            if (header != null && response.Count > 0)
            {
                if (header.Command == DeviceCommand.FirmwareInformation)
                {
                    firmwareVersion = Encoding.ASCII.GetString(response.ToArray());
                }
            }
            return firmwareVersion;
        }

        public void ReadConfiguration()
        {
            Thread thread = new Thread(() => ReadConfigurationThread());
            thread.Start();
        }

        /// <summary>
        /// Returns the reply decoded as UTF-8 only for a non-empty ConfigurationDescription;
        /// anything else returns null.
        /// </summary>
        private string ReadConfigurationThread()
        {
            RennedorWorkPacket p = new RennedorWorkPacket(DeviceCommand.ReadDeviceConfiguration);
            RennedorPacketHeader header = null;
            List<byte> response = null;
            string configuration = null;
            List<DeviceResponse> expectedResponses = new List<DeviceResponse>()
                                                         {
                                                             DeviceResponse.ConfigurationDescription,
                                                             DeviceResponse.Comment, DeviceResponse.InvalidCommand
                                                         };
            protocolManager.WriteDeviceAndReadResponse(p, expectedResponses, ref header, ref response);
            if (header != null && header.Command == DeviceCommand.ConfigurationDescription && response.Count > 0)
            {
                configuration = Encoding.UTF8.GetString(response.ToArray());
            }
            return configuration;
        }


        /// <summary>
        /// Sets or clears one bit. Starting from 0, pos 3 with true gives 0x08, and then pos 3 with
        /// false gives 0 again.
        /// </summary>
        public static void BitSet(ref byte aByte, int pos, bool value)
        {
            if (value)
            {
                aByte |= (byte)(1 << pos);
            }
            else
            {
                aByte &= (byte)(~(1 << pos));
            }
        }



        /// <summary>
        /// True when bit pos is set; 0x0A tests true for bits 1 and 3 and false for bit 2.
        /// </summary>
        public static bool BitGet(byte aByte, int pos)
        {
            return ((aByte & (1 << pos)) != 0);
        }

        /// <summary>
        /// Reads byte 4 of the reply: bit 1 is pair 3/4, bit 2 is pair 5/6, bit 3 is pair 7/8. A
        /// byte of 0x0A means 3/4 and 7/8 are bridged. Any failed reply sets all three to false and
        /// returns false.
        /// </summary>
        public bool ReadAmpBridgeConfigurationThread(out bool blt3_4, out bool blt5_6, out bool blt7_8)
        {
            RennedorWorkPacket p = new RennedorWorkPacket(DeviceCommand.ReadAmpBridgeConfiguration);
            RennedorPacketHeader header = null;
            List<byte> response = null;
            List<DeviceResponse> expectedResponses = new List<DeviceResponse>()
                                                         {
                                                             DeviceResponse.BridgeConfiguration,
                                                             DeviceResponse.Comment, DeviceResponse.InvalidCommand
                                                         };
            protocolManager.WriteDeviceAndReadResponse(p, expectedResponses, ref header, ref response);
            if (header != null && header.Command == DeviceCommand.BridgeConfiguration && response.Count > 0)
            {
                byte bridgByte = response[4];
                blt3_4 = BitGet(bridgByte, 1);
                blt5_6 = BitGet(bridgByte, 2);
                blt7_8 = BitGet(bridgByte, 3);
                return true;
            }
            blt3_4 = false;
            blt5_6 = false;
            blt7_8 = false;
            return false;
        }

        /// <summary>
        /// The return value is not checked, so a failed read leaves channels 3 to 8 unbridged.
        /// Channels 1 and 2 are always marked bridged.
        /// </summary>
        public void ReadAmpBridgeState()
        {
            Channel1.IsBridged = true;
            Channel2.IsBridged = true;
            bool blt3_4;
            bool blt5_6;
            bool blt7_8;

            ReadAmpBridgeConfigurationThread(out blt3_4, out blt5_6, out blt7_8);

            Channel3.IsBridged = blt3_4;
            Channel4.IsBridged = blt3_4;

            Channel5.IsBridged = blt5_6;
            Channel6.IsBridged = blt5_6;

            Channel7.IsBridged = blt7_8;
            Channel8.IsBridged = blt7_8;
        }

        /// <summary>
        /// Changes only the channel flags; nothing is sent to the device.
        /// </summary>
        public void RestBridged()
        {
            Channel1.IsBridged = true;
            Channel2.IsBridged = true;

            Channel3.IsBridged = false;
            Channel4.IsBridged = false;

            Channel5.IsBridged = false;
            Channel6.IsBridged = false;

            Channel7.IsBridged = false;
            Channel8.IsBridged = false;
        }

        /// <summary>
        /// Saves the current pair flags with the flash command, reading only the first channel of
        /// each pair.
        /// </summary>
        public void UpdateBridgeStateFlash()
        {
            WriteBridgeStateToFlash(Channel3.IsBridged, Channel5.IsBridged, Channel7.IsBridged);
        }

        /// <summary>
        /// channelNumber should be the first channel of a pair, such as 5, so that both 5 and 6 get
        /// their PowerModule written. Those two writes run on separate threads, with no set order
        /// between them. The display write blocks the caller.
        /// </summary>
        public void UpdateBridgeState(int channelNumber)
        {
            WriteBridgeState(Channel3.IsBridged, Channel5.IsBridged, Channel7.IsBridged);
            WriteBridgedPowerModule(channelNumber);
            WriteBridgedPowerModule(channelNumber + 1);
            WriteDisplayThread(0, GetDisplayTextUsingIsModified());
            FireModifiedEvent();
        }

        public void WriteBridgedPowerModule(int channelNumber)
        {
            if (channelNumber < 1) return;
            ConcurrentDictionary<ushort, List<byte>> dspRegisterMap = WriteOneObjectToDSP(channelNumber,
                                                                                       Library.LibraryObjectTypes.
                                                                                           PowerModule);
            WriteDspRegisters(dspRegisterMap, true, channelNumber);
        }
        /// <summary>
        /// Builds a 64-byte payload whose byte 4 holds the same bits that
        /// ReadAmpBridgeConfigurationThread reads, for example 0x0A for pairs 3/4 and 7/8. It
        /// returns true on every path, so the outcome shows up only in the status message.
        /// </summary>
        public bool WriteBridgeState(bool blt3_4, bool blt5_6, bool blt7_8)
        {
            byte bridgByte = 0;

            BitSet(ref bridgByte, 1, blt3_4);
            BitSet(ref bridgByte, 2, blt5_6);
            BitSet(ref bridgByte, 3, blt7_8);

            RennedorWorkPacket p = new RennedorWorkPacket(DeviceCommand.WriteAmpBridgeConfiguration);
            byte[] data = new byte[64];
            data[4] = bridgByte;
            p.Data.AddRange(data);
            RennedorPacketHeader header = null;
            List<byte> response = null;
            List<DeviceResponse> expectedResponses = new List<DeviceResponse>()
                                                         {
                                                             DeviceResponse.WriteSuccess,
                                                             DeviceResponse.Comment, DeviceResponse.InvalidCommand
                                                         };
            protocolManager.WriteDeviceAndReadResponse(p, expectedResponses, ref header, ref response);
            if (header != null)
            {
                string bridgeResult = Encoding.ASCII.GetString(response.ToArray());
                if (header.Command == DeviceCommand.WriteSuccess)
                {
                    NotifyStatusMessage("Amplifier bridge configuration updated.");
                    
                }
                else
                {
                    string msg = "Error: Failed to update bridge configuration!(" + bridgeResult + ") ";
                    NotifyStatusMessage(msg);
                }
            }
            return true;
        }

        /// <summary>
        /// Same payload and result handling as WriteBridgeState, sent with the flash command
        /// instead.
        /// </summary>
        public bool WriteBridgeStateToFlash(bool blt3_4, bool blt5_6, bool blt7_8)
        {
            byte bridgByte = 0;

            BitSet(ref bridgByte, 1, blt3_4);
            BitSet(ref bridgByte, 2, blt5_6);
            BitSet(ref bridgByte, 3, blt7_8);

            RennedorWorkPacket p = new RennedorWorkPacket(DeviceCommand.WriteAmpBridgeConfigurationFlash);
            byte[] data = new byte[64];
            data[4] = bridgByte;
            p.Data.AddRange(data);
            RennedorPacketHeader header = null;
            List<byte> response = null;
            List<DeviceResponse> expectedResponses = new List<DeviceResponse>()
                                                         {
                                                             DeviceResponse.WriteSuccess,
                                                             DeviceResponse.Comment, DeviceResponse.InvalidCommand
                                                         };
            protocolManager.WriteDeviceAndReadResponse(p, expectedResponses, ref header, ref response);
            if (header != null)
            {
                string bridgeResult = Encoding.ASCII.GetString(response.ToArray());
                if (header.Command == DeviceCommand.WriteSuccess)
                {
                    NotifyStatusMessage("Amplifier bridge configuration updated.");
                    
                }
                else
                {
                    string msg = "Error: Failed to update bridge configuration!(" + bridgeResult + ") ";
                    NotifyStatusMessage(msg);
                }
            }
            return true;
        }

        /// <summary>
        /// The address goes first as two big-endian bytes, so 0 becomes 00 00 and 0x0102 becomes 01
        /// 02, followed by the UTF-8 text. It always returns true, and the outcome is reported only
        /// as a status message.
        /// </summary>
        public bool WriteDisplayThread(ushort address, string displayText)
        {
            RennedorWorkPacket p = new RennedorWorkPacket(DeviceCommand.WriteDisplayContents);
            short networkOrderAddress = IPAddress.HostToNetworkOrder((short)address);
            p.Data.AddRange(BitConverter.GetBytes(networkOrderAddress));
            p.Data.AddRange(Encoding.UTF8.GetBytes(displayText).ToList());
            RennedorPacketHeader header = null;
            List<byte> response = null;
            List<DeviceResponse> expectedResponses = new List<DeviceResponse>()
                                                         {
                                                             DeviceResponse.WriteSuccess,
                                                             DeviceResponse.Comment, DeviceResponse.InvalidCommand
                                                         };
            protocolManager.WriteDeviceAndReadResponse(p, expectedResponses, ref header, ref response);
            if (header != null)
            {
                string displayResult = Encoding.ASCII.GetString(response.ToArray());
                if (header.Command == DeviceCommand.WriteSuccess)
                {
                    NotifyStatusMessage("Amplifier display updated.");
                }
                else
                {
                    string msg = "Error: Failed to update amplifier display!(" + displayResult + ") ";
                    NotifyStatusMessage(msg);
                    
                }
            }
            return true;
        }

        public void ReadDspRegister(ushort Address, ushort ByteCount)
        {
            Thread thread = new Thread(() => ReadDspRegisterThread(Address, ByteCount));
            thread.Start();
        }

        /// <summary>
        /// The address is sent big-endian, while the byte count is not converted and goes out in
        /// the host's byte order. Returns the reply decoded as ASCII, or null when there is no
        /// header or no data.
        /// </summary>
        public string ReadDspRegisterThread(ushort address, ushort byteCount)
        {
            RennedorWorkPacket p = new RennedorWorkPacket(DeviceCommand.ReadDSPRegisterMemory);
            short networkOrderAddress = IPAddress.HostToNetworkOrder((short)address);
            p.Data.AddRange(BitConverter.GetBytes(networkOrderAddress));

            p.Data.AddRange(BitConverter.GetBytes(byteCount));
            List<DeviceResponse> expectedResponses = new List<DeviceResponse>()
                                                         {
                                                             DeviceResponse.RegisterMemoryInformation,
                                                             DeviceResponse.Comment
                                                         };
            RennedorPacketHeader header = null;
            List<byte> response = null;
            string registerResponse = null;
            protocolManager.WriteDeviceAndReadResponse(p, expectedResponses, ref header, ref response);
            if (header != null && response.Count > 0)
            {
                registerResponse = Encoding.ASCII.GetString(response.ToArray());
            }
            return registerResponse;
        }

        public void WriteDspRegister(ushort address, List<byte> data)
        {
            Thread thread = new Thread(() => WriteDspRegisterThread(address, data));
            thread.Start();
        }

        /// <summary>
        /// Returns quietly whenever any header comes back, whatever command it carries. Only a
        /// missing header is logged, together with the protocol manager's return value.
        /// </summary>
        public void WriteDspRegisterThread(ushort Address, List<byte> Data)
        {
            //************  Write the Params ***************************//
            RennedorWorkPacket p = new RennedorWorkPacket(DeviceCommand.WriteDSPRegisterMemory);
            short networkOrderAddress = IPAddress.HostToNetworkOrder((short)Address);
            p.Data.AddRange(BitConverter.GetBytes(networkOrderAddress));
            p.Data.AddRange(Data);

            //************ Write Successful signal ***************************//
            List<DeviceResponse> expectedResponses = new List<DeviceResponse>() { DeviceResponse.WriteSuccess, DeviceResponse.Comment, DeviceResponse.InvalidCommand };
            RennedorPacketHeader header = null;
            List<byte> response = null;
            var wrote = protocolManager.WriteDeviceAndReadResponse(p, expectedResponses, ref header, ref response);
            if (header != null)
            {
                return;
            }

            var errorMsg = $"WriteDspRegisterThread: Header is null, Status Response: {wrote}";

            Device.Log(errorMsg, false);
        }

        /// <summary>
        /// Puts the address first as two big-endian bytes, then the data, matching
        /// WriteDspRegisterThread's layout.
        /// </summary>
        public RennedorWorkPacket CreateWorkPacket(DeviceCommand deviceCommand, ushort address,List<byte> data)
        {
            RennedorWorkPacket p = new RennedorWorkPacket(deviceCommand);
            short networkOrderAddress = IPAddress.HostToNetworkOrder((short) address);
            p.Data.AddRange(BitConverter.GetBytes(networkOrderAddress));
            p.Data.AddRange(data);
            return p;
        }

        public RennedorWorkPacket CreateWorkPacket(DeviceCommand deviceCommand, IEnumerable<byte> Data)
        {
            RennedorWorkPacket p = new RennedorWorkPacket(deviceCommand);
            p.Data.AddRange(Data);
            return p;

        }

        public RennedorWorkPacket CreateWorkPacket(DeviceCommand deviceCommand)
        {
            RennedorWorkPacket p = new RennedorWorkPacket(deviceCommand);
            return p;

        }


         /// <summary>
         /// Returns the response header, or null when none was read. The header's Command tells
         /// success from failure.
         /// </summary>
         public RennedorPacketHeader ExecuteWrite(RennedorWorkPacket p)
        {
            List<DeviceResponse> expectedResponses = new List<DeviceResponse>() { DeviceResponse.WriteSuccess, DeviceResponse.Comment, DeviceResponse.InvalidCommand };
            RennedorPacketHeader header = null;
            List<byte> response = null;
            protocolManager.WriteDeviceAndReadResponse(p, expectedResponses, ref header, ref response);
            return header;
        }

        /// <summary>
        /// Passes channel 1 only to satisfy the guard in the three-argument overload, since no mute
        /// is written on this path.
        /// </summary>
        public void WriteDspRegisters(ConcurrentDictionary<ushort, List<byte>> dspRegisterMap)
        {
            WriteDspRegisters(dspRegisterMap, false, 1);
        }

        /// <param name="channelNumber">the channel number being written to</param>
        public void WriteDspRegisters(ConcurrentDictionary<ushort, List<byte>> dspRegisterMap, bool muteWhileWriting, int channelNumber)
        {
            if (channelNumber < 1) return;
            
            if (muteWhileWriting)
            {
                ushort muteOnMemoryAddress = (ushort)_ucMuteOn.MuteObject.ChannelAddress[channelNumber - 1];
                ushort muteOffMemoryAddress = (ushort) _ucMuteOff.MuteObject.ChannelAddress[channelNumber - 1];
                List<byte> muteOnData = DataManager.ConvertHextoBytes(_ucMuteOn.MuteObject.Data);
                List<byte> muteOffData = DataManager.ConvertHextoBytes(_ucMuteOff.MuteObject.Data);
                Thread thread = new Thread(() => WriteDspRegistersThread(dspRegisterMap, muteOnMemoryAddress, muteOnData, muteOffMemoryAddress, muteOffData));
                thread.Start();

            }
            else
            {
                Thread thread = new Thread(() => WriteDspRegistersThread(dspRegisterMap));
                thread.Start();
            }
             
        }
        /// <summary>
        /// Writes mute on, then the registers in the dictionary's enumeration order (not insertion
        /// order), then mute off, then the display, all on one thread and in sequence.
        /// </summary>
        public void WriteDspRegistersThread(ConcurrentDictionary<ushort, List<byte>> dspRegisterMap, ushort ucMuteOnAddress, List<byte> muteOnData, ushort ucMuteOffAddress, List<byte> muteOffData)
        {
            WriteDspRegisterThread(ucMuteOnAddress, muteOnData);
            foreach (var kvp in dspRegisterMap)
            {
                WriteDspRegisterThread(kvp.Key, kvp.Value);
            }
            WriteDspRegisterThread(ucMuteOffAddress, muteOffData);
            WriteDisplayThread(0, GetDisplayTextUsingIsModified());
        }

        /// <summary>
        /// Unmuted variant that writes the registers, then the display.
        /// </summary>
        public void WriteDspRegistersThread(ConcurrentDictionary<ushort, List<byte>> dspRegisterMap)
        {

            foreach (var kvp in dspRegisterMap)
            {

                WriteDspRegisterThread(kvp.Key, kvp.Value);
            }
            WriteDisplayThread(0, GetDisplayTextUsingIsModified());

        }

        /// <summary>
        /// Builds a group of mute on, one task per register, then mute off, and runs it in a modal
        /// progress window owned by _mainView. ShowDialog blocks until the group ends, and only
        /// then is the display written on the same thread.
        /// </summary>
        public void WriteSpeakerProgram(ConcurrentDictionary<ushort, List<byte>> dspRegisterMap, int channelNumber)
        {
            if (channelNumber < 1) return;

            UpdateTaskGroup group = new UpdateTaskGroup("Update Speaker Program");


            //***************** mute  before writing *********************

            ushort muteOnMemoryAddress = (ushort)_ucMuteOn.MuteObject.ChannelAddress[channelNumber - 1];
            List<byte> muteOnData = DataManager.ConvertHextoBytes(_ucMuteOn.MuteObject.Data);
            RennedorWorkPacket muteOnPacket = CreateWorkPacket(DeviceCommand.WriteDSPRegisterMemory, muteOnMemoryAddress, muteOnData);
            UpdateTask muteOnTask = new UpdateTask( "Mute Channel", "Mute channel before writing", muteOnPacket,
                ExecuteWrite) { OnError = () => {
                    EventBroker.Publish(new OperationFailedEvent { FailureMessage = "An error occurred while writing to amplifier.  If this error persists, please contact customer support." }, this); 
                }};
            group.Add(muteOnTask);
            //***************** mute  before writing *********************


            foreach (var kvp in dspRegisterMap)
            {

                RennedorWorkPacket p = CreateWorkPacket(DeviceCommand.WriteDSPRegisterMemory, kvp.Key, kvp.Value); 
                UpdateTask task = new UpdateTask("Update Speaker Program", "Speaker Program write complete.", p, ExecuteWrite) { OnError = () => {
                                                    EventBroker.Publish(new OperationFailedEvent { FailureMessage = "An error occurred while writing to amplifier.  If this error persists, please contact customer support." }, this); 
                    
                }};
                group.Add(task);
            }


            //***************** unmute  after writing *********************

            ushort muteOffMemoryAddress = (ushort)_ucMuteOff.MuteObject.ChannelAddress[channelNumber - 1];
            List<byte> muteOffData = DataManager.ConvertHextoBytes(_ucMuteOff.MuteObject.Data);
            RennedorWorkPacket muteOffPacket = CreateWorkPacket(DeviceCommand.WriteDSPRegisterMemory, muteOffMemoryAddress, muteOffData);
            UpdateTask muteOffTask = new UpdateTask("Unmute Channel", "Unmute channel before writing", muteOffPacket, ExecuteWrite) { OnSuccess = () => { }, OnError = ()=> {
                EventBroker.Publish(new OperationFailedEvent { FailureMessage = "An error occurred while writing to amplifier.  If this error persists, please contact customer support." }, this); }};
            group.Add(muteOffTask);
            //***************** unmute  after writing *********************



            UpdateTaskGroupProgress groupProgress = new UpdateTaskGroupProgress(group);
            ProgressWindow window = new ProgressWindow(groupProgress) { Owner = _mainView };
            window.ShowDialog();
            WriteDisplayThread(0, GetDisplayTextUsingIsModified());
        }

        /// <summary>
        /// The header and response are captured by the lambda but never read after the write.
        /// </summary>
        private void WriteDevice(RennedorWorkPacket p, List<DeviceResponse> expectedResponses)
        {
            RennedorPacketHeader header = null;
            List<byte> response = null;
            Thread thread = new Thread(() =>
            {
                protocolManager.WriteDeviceAndReadResponse(p, expectedResponses, ref header, ref response);
            });
            thread.Start();
        }

        private void WriteDspRegisterAndUpdateDisplay(ushort memoryAddress, List<byte> dspParametersData, string displayText)
        {
            Thread worker = new Thread(() => WriteDspRegisterAndUpdateDisplayThread(memoryAddress, dspParametersData, displayText));
            worker.Start();
        }

        /// <summary>
        /// Writes the register and then the display, in order on the same thread.
        /// </summary>
        private void WriteDspRegisterAndUpdateDisplayThread(ushort memoryAddress, List<byte> dspParametersData,
                                                            string displayText)
        {
            WriteDspRegisterThread(memoryAddress, dspParametersData);
            WriteDisplayThread(0, displayText);
        }

        private event StatusMessageEventHandler _StatusMessage;
        /// <summary>
        /// Often raised from worker threads, for example by WriteDisplayThread, so subscribers run
        /// on whichever thread sent the packet.
        /// </summary>
        private void NotifyStatusMessage(string message)
        {
            if (_StatusMessage != null)
            {
                _StatusMessage(this, new StatusMessageEventArg(message));
            }
        }

        /// <summary>
        /// Reading gives true when any channel is modified, and setting it writes the same value to
        /// all eight channels.
        /// </summary>
        public bool IsModified
        {
            get
            {
                return Channel1.IsModified || Channel2.IsModified || Channel3.IsModified || Channel4.IsModified ||
                       Channel5.IsModified || Channel6.IsModified || Channel7.IsModified || Channel8.IsModified;
            }
            set
            {
                Channel1.IsModified = value;
                Channel2.IsModified = value;
                Channel3.IsModified = value;
                Channel4.IsModified = value;
                Channel5.IsModified = value;
                Channel6.IsModified = value;
                Channel7.IsModified = value;
                Channel8.IsModified = value;
            }
        }

        public RennedorConfiguration RennedorConfig { get; private set; }
        private RennedorProtocolManager protocolManager;
        public string Name { get; internal set; }
        public System.Version ConfigXmlVersion { get; internal set; }

        public bool IsValid { get; internal set; }

        /// <summary>
        /// Set only by ConfigureAmplifier with a non-null device, and it stays null on an amplifier
        /// that was never connected.
        /// </summary>
        public IUSBDevice Device { get; private set; }
        /// <summary>
        /// Holds the firmware string read during ConfigureAmplifier; the splash text is centred
        /// from it.
        /// </summary>
        public string Version {get; internal set; }
        
        public AudioChannel Channel1 { get; internal set; }
        public AudioChannel Channel2 { get; internal set; }
        public AudioChannel Channel3 { get; internal set; }
        public AudioChannel Channel4 { get; internal set; }
        public AudioChannel Channel5 { get; internal set; }
        public AudioChannel Channel6 { get; internal set; }
        public AudioChannel Channel7 { get; internal set; }
        public AudioChannel Channel8 { get; internal set; }

        public string LastUpdate { get; internal set; }
        public bool HasProConfig { get; internal set; }
        /// <summary>
        /// Writing this field directly skips the property setter, so the channels' own
        /// Is8ChannelAmp flags would not follow.
        /// </summary>
        public bool _is8ChannelAmp = false;
        /// <summary>
        /// Copies a changed value onto all eight channels and does nothing when the value is the
        /// same.
        /// </summary>
        public bool Is8ChannelAmp
        {
            get { return _is8ChannelAmp; }
            internal set { if (_is8ChannelAmp == value) return;
                _is8ChannelAmp = value;
                Channel1.Is8ChannelAmp = value;
                Channel2.Is8ChannelAmp = value;
                Channel3.Is8ChannelAmp = value;
                Channel4.Is8ChannelAmp = value;
                Channel5.Is8ChannelAmp = value;
                Channel6.Is8ChannelAmp = value;
                Channel7.Is8ChannelAmp = value;
                Channel8.Is8ChannelAmp = value;
            }

        }

        /// <summary>
        /// Parses Name, not the device description, with the same last-word rules as GetModel.
        /// </summary>
        public string Model
        {
            get { return GetModel(Name); }
        }

        public string AmpVersion
        {
            get { return GetAmpVersion(Name); }
        }

        private bool _PinkNoise = false;

        /// <summary>
        /// A repeated value returns early, so the device is written only when the state actually
        /// flips, and PropertyChanged fires after that write.
        /// </summary>
        public bool PinkNoise
        {
            get { return _PinkNoise; }
            set
            {
                if (value == _PinkNoise) return;
                _PinkNoise = value;
                pinkNoiseToggle(value);
                SignalProperty("PinkNoise");
            }
        }

        /// <summary>
        /// The getter returns false when the channel has no Mute object. The setter flips IsMuteOn
        /// first, because muteChannel sends the Mute object's current data. The write then runs in
        /// the background before PropertyChanged fires. MuteChannel2 to MuteChannel8 follow the
        /// same pattern for their channels.
        /// </summary>
        public bool MuteChannel1
        {
            get 
            {
                if (Channel1.Mute == null) return false;
                return Channel1.Mute.IsMuteOn; 
            }
            set
            {
                if (value == Channel1.Mute.IsMuteOn) return;
                Channel1.Mute.IsMuteOn = value;
                muteChannel(Channel1);
                SignalProperty("MuteChannel1");
            }
        }

        public bool MuteChannel2
        {
            get
            {
                if (Channel2.Mute == null) return false;
                return Channel2.Mute.IsMuteOn;
            }
            set
            {
                if (value == Channel2.Mute.IsMuteOn) return;
                Channel2.Mute.IsMuteOn = value;
                muteChannel(Channel2);
                SignalProperty("MuteChannel2");
            }
        }

        public bool MuteChannel3
        {
            get
            {
                if (Channel3.Mute == null) return false;
                return Channel3.Mute.IsMuteOn;
            }
            set
            {
                if (value == Channel3.Mute.IsMuteOn) return;
                Channel3.Mute.IsMuteOn = value;
                muteChannel(Channel3);
                SignalProperty("MuteChannel3");
            }
        }

        public bool MuteChannel4
        {
            get
            {
                if (Channel4.Mute == null) return false;
                return Channel4.Mute.IsMuteOn;
            }
            set
            {
                if (value == Channel4.Mute.IsMuteOn) return;
                Channel4.Mute.IsMuteOn = value;
                muteChannel(Channel4);
                SignalProperty("MuteChannel4");
            }
        }

        public bool MuteChannel5
        {
            get
            {
                if (Channel5.Mute == null) return false;
                return Channel5.Mute.IsMuteOn;
            }
            set
            {
                if (value == Channel5.Mute.IsMuteOn) return;
                Channel5.Mute.IsMuteOn = value;
                muteChannel(Channel5);
                SignalProperty("MuteChannel5");
            }
        }

        public bool MuteChannel6
        {
            get
            {
                if (Channel6.Mute == null) return false;
                return Channel6.Mute.IsMuteOn;
            }
            set
            {
                if (value == Channel6.Mute.IsMuteOn) return;
                Channel6.Mute.IsMuteOn = value;
                muteChannel(Channel6);
                SignalProperty("MuteChannel6");
            }
        }

        public bool MuteChannel7
        {
            get
            {
                if (Channel7.Mute == null) return false;
                return Channel7.Mute.IsMuteOn;
            }
            set
            {
                if (value == Channel7.Mute.IsMuteOn) return;
                Channel7.Mute.IsMuteOn = value;
                muteChannel(Channel7);
                SignalProperty("MuteChannel7");
            }
        }

        public bool MuteChannel8
        {
            get
            {
                if (Channel8.Mute == null) return false;
                return Channel8.Mute.IsMuteOn;
            }
            set
            {
                if (value == Channel8.Mute.IsMuteOn) return;
                Channel8.Mute.IsMuteOn = value;
                muteChannel(Channel8);
                SignalProperty("MuteChannel8");
            }
        }

        /// <summary>
        /// Sets both channels of the pair and reads only the first of them. BridgedChannel5 and
        /// BridgedChannel7 do the same for their pairs. These setters only change flags, and
        /// UpdateBridgeState or UpdateBridgeStateFlash sends them to the device.
        /// </summary>
        public bool BridgedChannel3
        {
            get { return Channel3.IsBridged; }
            set
            {
                Channel3.IsBridged = value; 
                Channel4.IsBridged = value;
            }
        }

        public bool BridgedChannel5
        {
            get { return Channel5.IsBridged; }
            set
            {
                Channel5.IsBridged = value;
                Channel6.IsBridged = value;
            }
        }

        public bool BridgedChannel7
        {
            get { return Channel7.IsBridged; }
            set
            {
                Channel7.IsBridged = value;
                Channel8.IsBridged = value; 
            }
        }

        /// <summary>
        /// Subscribers always receive AmplifierModified set to true; the event carries no channel
        /// or value.
        /// </summary>
        private void FireModifiedEvent()
        {
            EventBroker.Publish(new AmplifierModifiedEvent {AmplifierModified = true}, this);
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name when at least one handler is attached.
        /// </summary>
        private void SignalProperty(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Raises PropertyChanged once per name, in the order the names are given.
        /// </summary>
        private void SignalProperty(params string[] propertyNames)
        {
            foreach (string propertyName in propertyNames)
            {
                SignalProperty(propertyName);
            }
        }

        /// <summary>
        /// Returns Name, which CreateNullAmplifier sets to "No device found".
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

    }
}
