/*
 * Models a connected four- or eight-channel amplifier and drives it through one protocol manager.
 * ConfigureAmplifier must run first. It detaches channel handlers, reads the firmware version and
 * configuration XML (or takes supplied XML) and applies it. It then derives power settings from
 * the model in the device description, reads bridge state on eight-channel units and reattaches
 * the handlers. Afterwards, channel events and broker GainEvent/DelayEvent messages turn one
 * library object into a map of register addresses to bytes and write it, often on a new thread
 * between mute-on and mute-off writes, then refresh the display. UpdateDsp and Restore only build
 * an ordered task group for the caller to run.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using PRO.SoundTools.Design.UserControls;
using PRO.SoundTools.Framework;
using RALBEVAN.Communication;
using RALBEVAN.Devices;
using RALBEVAN.Events;
using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;
using RALBEVAN.RENNEDOR.Library_Objects.LibraryEntries;
using PRO.SoundTools.Events;

namespace PRO.SoundTools.Model
{
    public sealed partial class Amplifier : IEventTarget
    {
        #region Fields
        /// <summary>
        /// Maps one model-string character to the number stored as a channel's Power.Level, which
        /// ConfigurePowerLevel treats as watts per channel. It is indexed with the first four model
        /// characters, so any other character throws KeyNotFoundException, which ConfigureAmplifier
        /// catches and reports as a power-level failure.
        /// </summary>
        private static readonly ConcurrentDictionary<char, int> PowerMap = new ConcurrentDictionary<char, int>(
            new List<KeyValuePair<char, int>>
                {
                    new KeyValuePair<char, int>('9', 1000),
                    new KeyValuePair<char, int>('5', 500),
                    new KeyValuePair<char, int>('4', 450),
                    new KeyValuePair<char, int>('2', 200),
                    new KeyValuePair<char, int>('1', 125),
                    new KeyValuePair<char, int>('0', 0)
                });

        /// <summary>
        /// File prefix for a power level. It is used for channels 1 and 4 always, and for channels
        /// 2 and 3 when their level differs from their neighbour's (channel 1 for 2, channel 4 for
        /// 3).
        /// </summary>
        private static readonly ConcurrentDictionary<int, string> FirstPowerMapFilePrefix = new ConcurrentDictionary<int, string>(
            new List<KeyValuePair<int, string>>
                {
                    new KeyValuePair<int, string>(1000, "1000ASP"),
                    new KeyValuePair<int, string>(500, "500ASP-A"),
                    new KeyValuePair<int, string>(450, "125ASX2BTL"),
                    new KeyValuePair<int, string>(200, "50ASX2BTL"),
                    new KeyValuePair<int, string>(125, "125ASX2"),
                    new KeyValuePair<int, string>(0, "None")
                });

        /// <summary>
        /// Alternative prefix chosen for channel 2 when it matches channel 1, and for channel 3
        /// when it matches channel 4. It differs from the first map only at level 1000.
        /// </summary>
        private static readonly ConcurrentDictionary<int, string> SecondPowerMapFilePrefix = new ConcurrentDictionary<int, string>(
            new List<KeyValuePair<int, string>>
                {
                    new KeyValuePair<int, string>(1000, "1000A"),
                    new KeyValuePair<int, string>(500, "500ASP-A"),
                    new KeyValuePair<int, string>(450, "125ASX2BTL"),
                    new KeyValuePair<int, string>(200, "50ASX2BTL"),
                    new KeyValuePair<int, string>(125, "125ASX2"),
                    new KeyValuePair<int, string>(0, "None")
                });

        /// <summary>
        /// Gets or sets a value indicating whether the Amplifier has been modified since it was last read or written from the device
        /// </summary>
        public bool IsModified
        {
            get
            {
                // True as soon as any one of the eight channels is modified, including channels 5
                // to 8 on a four-channel unit.
                return Channel1.IsModified || Channel2.IsModified || Channel3.IsModified || Channel4.IsModified || Channel5.IsModified || Channel6.IsModified || Channel7.IsModified || Channel8.IsModified;
            }
            set
            {
                // Setting broadcasts the same flag to all eight channels; ConfigureAmplifier uses
                // this to mark every channel modified after a failed setup and to clear them all
                // after a successful one.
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

        /// <summary>
        /// The single protocol manager for all device I/O. Its Device is assigned in
        /// ConfigureAmplifier, and methods started on several background threads share it.
        /// </summary>
        private readonly RennedorProtocolManager _protocolManager;

        /// <summary>
        /// Backing field for Is8ChannelAmp; assigning it directly skips the propagation to the
        /// eight channels that the property setter performs.
        /// </summary>
        public bool _is8ChannelAmp = false;

        #endregion

        #region Constructor

        /// <summary>
        /// Private, so instances come only from inside the class, as in CreateNullAmplifier. It
        /// creates all eight channels whatever the unit's size and loads the pink-noise and mute
        /// library objects from files under the library root. It also subscribes to gain and delay
        /// events, and these subscriptions stay live until CleanupSubscriptions.
        /// </summary>
        private Amplifier()
        {
            m_pinkNoiseOn = null;
            m_pinkNoiseOff = null;
            Channel1 = new AudioChannel();
            Channel2 = new AudioChannel();
            Channel3 = new AudioChannel();
            Channel4 = new AudioChannel();
            Channel5 = new AudioChannel();
            Channel6 = new AudioChannel();
            Channel7 = new AudioChannel();
            Channel8 = new AudioChannel();
            RennedorConfig = new RennedorConfiguration();
            _protocolManager = new RennedorProtocolManager();

            // Deserialize fills the fields through ref. The loaded pink-noise objects supply the
            // address and data that pinkNoiseToggle writes.
            RALBEVAN.RENNEDOR.Library_Objects.LibraryEntries.PinkNoise.Deserialize(ref m_pinkNoiseOn, RALBEVAN.RENNEDOR.Library_Objects.Library.RootPath() + "\\PinkNoise\\On.pml");
            RALBEVAN.RENNEDOR.Library_Objects.LibraryEntries.PinkNoise.Deserialize(ref m_pinkNoiseOff, RALBEVAN.RENNEDOR.Library_Objects.Library.RootPath() + "\\PinkNoise\\Off.pml");

            // The uCOn and uCOff mute objects hold the per-channel mute and unmute writes that
            // bracket the muted updates in WriteDspRegisters and WriteSpeakerProgram.
            string mutePath = RALBEVAN.RENNEDOR.Library_Objects.Library.RootPath() + "\\Mute\\uCOn.pml";
            RALBEVAN.RENNEDOR.Library_Objects.LibraryEntries.Mute.Deserialize(ref _ucMuteOn, mutePath);

            mutePath = RALBEVAN.RENNEDOR.Library_Objects.Library.RootPath() + "\\Mute\\uCOff.pml";
            RALBEVAN.RENNEDOR.Library_Objects.LibraryEntries.Mute.Deserialize(ref _ucMuteOff, mutePath);

            // Do runs the handler for every event of that type published on the broker. Each live
            // Amplifier instance handles each event until CleanupSubscriptions disposes these
            // subscriptions.
            _GainEventSubscription = EventBroker.AsObservable<GainEvent>().Do(OnGainChanged).Subscribe();
            _DelayEventSubscription = EventBroker.AsObservable<DelayEvent>().Do(OnDelayChanged).Subscribe();
        }
        #endregion

        /// <summary>
        /// Event indicating that this Device has been disposed
        /// </summary>
        public event Action Disposed = () => { };

        /// <summary>
        /// Guards AttachDelegates and DetachDelegates so handlers are never added or removed twice.
        /// </summary>
        bool delegatesAttached = false;

        private void speakerChanged(object sender, EventArgs e, int channelNumber)
        {
            // Channel numbers below 1 are ignored. Otherwise the speaker register map for that
            // channel goes to WriteSpeakerProgram, which shows a modal progress window and returns
            // only after it closes; the modified event is published after that.
            if (channelNumber < 1) return;

            var dspRegisterMap = WriteOneObjectToDSP(channelNumber, RALBEVAN.RENNEDOR.Library_Objects.Library.LibraryObjectTypes.Speaker);

            WriteSpeakerProgram(dspRegisterMap, channelNumber);
            FireModifiedEvent();
        }

        private void sourceModelChanged(object sender, EventArgs e, int channelNumber)
        {
            if (channelNumber < 1) return;
            // Source-model writes go out without the mute bracket, through the overload that
            // passes channel 1 to the guard.
            var dspRegisterMap = WriteOneObjectToDSP(channelNumber,
                                                     RALBEVAN.RENNEDOR.Library_Objects.Library.LibraryObjectTypes.SourceModel);
            WriteDspRegisters(dspRegisterMap);
            FireModifiedEvent();
        }
        private void compensationChanged(object sender, EventArgs e, int channelNumber)
        {
            if (channelNumber < 1) return;
            // Compensation registers are written with this channel muted first and unmuted
            // afterwards, then the display is refreshed, all on one background thread; this method
            // returns before any of it completes.
            var dspRegisterMap = WriteOneObjectToDSP(channelNumber,
                                                     RALBEVAN.RENNEDOR.Library_Objects.Library.LibraryObjectTypes.Compensation);
            WriteDspRegisters(dspRegisterMap, true, channelNumber);
            FireModifiedEvent();
        }

        /// <summary>
        /// Public variant that lets the caller choose which compensation object type to write for
        /// the channel; it takes the same muted background path as compensationChanged.
        /// </summary>
        public void UpdateCompensation(int channelNumber, RALBEVAN.RENNEDOR.Library_Objects.Library.LibraryObjectTypes compensationType)
        {
            if (channelNumber < 1) return;
            var dspRegisterMap = WriteOneObjectToDSP(channelNumber,
                                                     compensationType);
            WriteDspRegisters(dspRegisterMap, true, channelNumber);
            FireModifiedEvent();
        }

        private void compensationInstaller1Changed(object sender, EventArgs e, int channelNumber)
        {
            if (channelNumber < 1) return;
            // Same muted write as compensationChanged, for the first installer compensation object
            // of the channel.
            var dspRegisterMap = WriteOneObjectToDSP(channelNumber,
                                                     RALBEVAN.RENNEDOR.Library_Objects.Library.LibraryObjectTypes.
                                                         CompensationInstaller1);
            WriteDspRegisters(dspRegisterMap, true, channelNumber);
            FireModifiedEvent();
        }

        private void compensationInstaller2Changed(object sender, EventArgs e, int channelNumber)
        {
            if (channelNumber < 1) return;
            // Same muted write as compensationChanged, for the second installer compensation
            // object.
            var dspRegisterMap = WriteOneObjectToDSP(channelNumber,
                                                     RALBEVAN.RENNEDOR.Library_Objects.Library.LibraryObjectTypes.
                                                         CompensationInstaller2);
            WriteDspRegisters(dspRegisterMap, true, channelNumber);
            FireModifiedEvent();
        }

        private void compensationInstaller3Changed(object sender, EventArgs e, int channelNumber)
        {
            if (channelNumber < 1) return;
            // Same muted write as compensationChanged, for the third installer compensation
            // object.
            var dspRegisterMap = WriteOneObjectToDSP(channelNumber,
                                                     RALBEVAN.RENNEDOR.Library_Objects.Library.LibraryObjectTypes.
                                                         CompensationInstaller3);
            WriteDspRegisters(dspRegisterMap, true, channelNumber);
            FireModifiedEvent();
        }

        private void muteChannel(AudioChannel channel)
        {
            ushort memoryAddress = 0;
            List<byte> dspParametersData = null;
            // The address comes from the channel's Mute object for the channel's own Index. The
            // hex data is converted to bytes on the caller's thread, and only the write plus
            // display refresh run on a new thread.
            memoryAddress = (ushort)channel.Mute.GetDataAddress(channel.Index);
            dspParametersData = DataManager.ConvertHextoBytes(channel.Mute.Data);
            WriteDspRegisterAndUpdateDisplay(memoryAddress, dspParametersData, GetDisplayTextUsingIsModified());
            FireModifiedEvent();
        }

        private void pinkNoiseToggle(bool on)
        {
            ushort memoryAddress = 0;
            List<byte> dspParametersData = null;
            // Uses element 0 of ChannelAddress in both branches, so pink noise is written to a
            // single address regardless of channel; the write itself runs on its own thread.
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
            WriteDspRegister(memoryAddress, dspParametersData);
        }

        public void AttachDelegates()
        {
            // Subscribes six handlers on each of the eight channels. The flag makes repeat calls
            // no-ops, so ConfigureAmplifier can call this after every setup without doubling the
            // writes a change causes.
            if (!delegatesAttached)
            {
                Channel1.SpeakerProgramChanged += speakerChanged;
                Channel2.SpeakerProgramChanged += speakerChanged;
                Channel3.SpeakerProgramChanged += speakerChanged;
                Channel4.SpeakerProgramChanged += speakerChanged;
                Channel5.SpeakerProgramChanged += speakerChanged;
                Channel6.SpeakerProgramChanged += speakerChanged;
                Channel7.SpeakerProgramChanged += speakerChanged;
                Channel8.SpeakerProgramChanged += speakerChanged;

                Channel1.CompensationChanged += compensationChanged;
                Channel2.CompensationChanged += compensationChanged;
                Channel3.CompensationChanged += compensationChanged;
                Channel4.CompensationChanged += compensationChanged;
                Channel5.CompensationChanged += compensationChanged;
                Channel6.CompensationChanged += compensationChanged;
                Channel7.CompensationChanged += compensationChanged;
                Channel8.CompensationChanged += compensationChanged;

                Channel1.CompensationInstaller1Changed += compensationInstaller1Changed;
                Channel2.CompensationInstaller1Changed += compensationInstaller1Changed;
                Channel3.CompensationInstaller1Changed += compensationInstaller1Changed;
                Channel4.CompensationInstaller1Changed += compensationInstaller1Changed;
                Channel5.CompensationInstaller1Changed += compensationInstaller1Changed;
                Channel6.CompensationInstaller1Changed += compensationInstaller1Changed;
                Channel7.CompensationInstaller1Changed += compensationInstaller1Changed;
                Channel8.CompensationInstaller1Changed += compensationInstaller1Changed;

                Channel1.CompensationInstaller2Changed += compensationInstaller2Changed;
                Channel2.CompensationInstaller2Changed += compensationInstaller2Changed;
                Channel3.CompensationInstaller2Changed += compensationInstaller2Changed;
                Channel4.CompensationInstaller2Changed += compensationInstaller2Changed;
                Channel5.CompensationInstaller2Changed += compensationInstaller2Changed;
                Channel6.CompensationInstaller2Changed += compensationInstaller2Changed;
                Channel7.CompensationInstaller2Changed += compensationInstaller2Changed;
                Channel8.CompensationInstaller2Changed += compensationInstaller2Changed;

                Channel1.CompensationInstaller3Changed += compensationInstaller3Changed;
                Channel2.CompensationInstaller3Changed += compensationInstaller3Changed;
                Channel3.CompensationInstaller3Changed += compensationInstaller3Changed;
                Channel4.CompensationInstaller3Changed += compensationInstaller3Changed;
                Channel5.CompensationInstaller3Changed += compensationInstaller3Changed;
                Channel6.CompensationInstaller3Changed += compensationInstaller3Changed;
                Channel7.CompensationInstaller3Changed += compensationInstaller3Changed;
                Channel8.CompensationInstaller3Changed += compensationInstaller3Changed;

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

        public void DetachDelegates()
        {
            // Mirror of AttachDelegates. ConfigureAmplifier calls it first, so channel events
            // raised while a configuration is applied cause no device writes.
            if (delegatesAttached)
            {
                Channel1.SpeakerProgramChanged -= speakerChanged;
                Channel2.SpeakerProgramChanged -= speakerChanged;
                Channel3.SpeakerProgramChanged -= speakerChanged;
                Channel4.SpeakerProgramChanged -= speakerChanged;
                Channel5.SpeakerProgramChanged -= speakerChanged;
                Channel6.SpeakerProgramChanged -= speakerChanged;
                Channel7.SpeakerProgramChanged -= speakerChanged;
                Channel8.SpeakerProgramChanged -= speakerChanged;

                Channel1.CompensationChanged -= compensationChanged;
                Channel2.CompensationChanged -= compensationChanged;
                Channel3.CompensationChanged -= compensationChanged;
                Channel4.CompensationChanged -= compensationChanged;
                Channel5.CompensationChanged -= compensationChanged;
                Channel6.CompensationChanged -= compensationChanged;
                Channel7.CompensationChanged -= compensationChanged;
                Channel8.CompensationChanged -= compensationChanged;

                Channel1.CompensationInstaller1Changed -= compensationInstaller1Changed;
                Channel2.CompensationInstaller1Changed -= compensationInstaller1Changed;
                Channel3.CompensationInstaller1Changed -= compensationInstaller1Changed;
                Channel4.CompensationInstaller1Changed -= compensationInstaller1Changed;
                Channel5.CompensationInstaller1Changed -= compensationInstaller1Changed;
                Channel6.CompensationInstaller1Changed -= compensationInstaller1Changed;
                Channel7.CompensationInstaller1Changed -= compensationInstaller1Changed;
                Channel8.CompensationInstaller1Changed -= compensationInstaller1Changed;

                Channel1.CompensationInstaller2Changed -= compensationInstaller2Changed;
                Channel2.CompensationInstaller2Changed -= compensationInstaller2Changed;
                Channel3.CompensationInstaller2Changed -= compensationInstaller2Changed;
                Channel4.CompensationInstaller2Changed -= compensationInstaller2Changed;
                Channel5.CompensationInstaller2Changed -= compensationInstaller2Changed;
                Channel6.CompensationInstaller2Changed -= compensationInstaller2Changed;
                Channel7.CompensationInstaller2Changed -= compensationInstaller2Changed;
                Channel8.CompensationInstaller2Changed -= compensationInstaller2Changed;

                Channel1.CompensationInstaller3Changed -= compensationInstaller3Changed;
                Channel2.CompensationInstaller3Changed -= compensationInstaller3Changed;
                Channel3.CompensationInstaller3Changed -= compensationInstaller3Changed;
                Channel4.CompensationInstaller3Changed -= compensationInstaller3Changed;
                Channel5.CompensationInstaller3Changed -= compensationInstaller3Changed;
                Channel6.CompensationInstaller3Changed -= compensationInstaller3Changed;
                Channel7.CompensationInstaller3Changed -= compensationInstaller3Changed;
                Channel8.CompensationInstaller3Changed -= compensationInstaller3Changed;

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
        /// Kept so CleanupSubscriptions can end the broker subscriptions made in the constructor.
        /// </summary>
        private readonly IDisposable _GainEventSubscription;
        private readonly IDisposable _DelayEventSubscription;

        #region Private Methods + Support

        private RALBEVAN.RENNEDOR.Library_Objects.LibraryEntries.PinkNoise m_pinkNoiseOn;
        private RALBEVAN.RENNEDOR.Library_Objects.LibraryEntries.PinkNoise m_pinkNoiseOff;
        private RALBEVAN.RENNEDOR.Library_Objects.LibraryEntries.Mute _ucMuteOn;
        private RALBEVAN.RENNEDOR.Library_Objects.LibraryEntries.Mute _ucMuteOff;

        // ==========================================

        private void OnGainChanged(GainEvent message)
        {
            // GainChannel selects channel 1 to 8; any other value makes WriteOneObjectToDSP return
            // null. The gain write is not muted, and the display is refreshed after it on the same
            // background thread.
            var dspRegisterMap = WriteOneObjectToDSP(message.GainChannel,
                                                     RALBEVAN.RENNEDOR.Library_Objects.Library.LibraryObjectTypes.Gain);
            WriteDspRegisters(dspRegisterMap);
        }

        private void OnDelayChanged(DelayEvent message)
        {
            // Same unmuted path as OnGainChanged, for the delay object of DelayChannel.
            var dspRegisterMap = WriteOneObjectToDSP(message.DelayChannel,
                                                     RALBEVAN.RENNEDOR.Library_Objects.Library.LibraryObjectTypes.Delay);
            WriteDspRegisters(dspRegisterMap);
        }
        #endregion


        public void CleanupSubscriptions()
        {
            // Until this runs, every published gain or delay event still turns into device writes
            // from this instance, even after it is no longer in use.
            _GainEventSubscription.Dispose();
            _DelayEventSubscription.Dispose();
        }

        #region Public Methods

        public void Backup(string fileName)
        {
            // Writes the XML cached by the last ConfigureAmplifier or RefeshConfigXML, replacing
            // any existing file. If neither has run yet, the file is written empty.
            File.WriteAllText(fileName, configurationXML);
            NotifyStatusMessage("Amplifier backed up successfully.");
        }

        public UpdateTaskGroup Restore(string fileName)
        {
            // Applies the file's XML as the configuration. On failure this returns a group with no
            // tasks; otherwise it returns the full update group with a DSP reset after the
            // configuration write.
            string configXml = File.ReadAllText(fileName);
            if (!ConfigureAmplifier(configXml))
                return new UpdateTaskGroup("Update Amplifier");
            return UpdateDsp(true);
        }

        /// <summary>
        /// Set up amplifier based on existing device
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public bool ConfigureAmplifier(IUSBDevice device)
        {
            // An empty configXML makes ConfigureAmplifier read the configuration XML from the
            // device.
            return ConfigureAmplifier(device, "");
        }

        public bool ConfigureAmplifier(string configXML)
        {
            // A null device keeps the device set by an earlier call; the supplied XML replaces the
            // read from the device.
            return ConfigureAmplifier(null, configXML);
        }

        public bool LoadDefaultConfiguration()
        {
            // Applies the default XML from the configuration object to the current device, going
            // through the full setup including firmware version and power levels.
            return ConfigureAmplifier(null, RennedorConfig.GetDefaultConfiguration());
        }

        public bool LoadTestConfiguration()
        {
            return ConfigureAmplifier(null, RennedorConfig.GetTestConfiguration());
        }

        /// <summary>
        /// The last XML passed to or read during ConfigureAmplifier, stored even when applying it
        /// failed; Backup writes it out and RefeshConfigXML replaces it.
        /// </summary>
        private string configurationXML = "";
        /// <summary>
        /// Set up amplifier based on existing device
        /// and (if it exists) its backup configuration
        /// </summary>
        /// <param name="device"></param>
        /// <param name="configXML"></param>
        /// <returns></returns>
        public bool ConfigureAmplifier(IUSBDevice device, string configXML)
        {
            // Handlers are detached first and reattached only at the end, so nothing set during
            // configuration triggers per-change device writes.
            DetachDelegates();
            if (device != null)
            {
                Device = device;
                _protocolManager.Device = device;
            }
            // Requires a device from this or an earlier call. The description is split on spaces:
            // token 1 is the model and token 3 carries the version digit, as GetModel and
            // GetAmpVersion read them.
            string name = Device.DeviceInfo.Description;
            string model = GetModel(name);
            int ampVersion = GetAmpVersion(name);
            // logic to determine if amp is 8 channel amp or not

            if (name.ToUpper().Substring(0, 3) == "DMA")
            {
                // A description starting with DMA, in any case, marks an eight-channel unit; this
                // also sets the flag on all eight channels.
                Is8ChannelAmp = true;
            }

            // Flushes the protocol manager's pending responses synchronously before the
            // firmware-version request is sent.
            ReadResponsesThread();
            Version = ReadFirmwareVersionThread();

            // A null version means no firmware-version reply arrived. Setup stops here with the
            // failure published, and the handlers remain detached.
            if (Version == null)
            {
                EventBroker.Publish(new OperationFailedEvent { FailureMessage = "An error occurred while retrieving amplifier firmware version. If this error persists, please contact customer support." }, this);
                return false;
            }
            string xml = "";
            // The device read returns null when the device sends no configuration reply, and that
            // null is passed on as the XML.
            if (configXML == "")
                xml = ReadConfigurationThread();
            else
                xml = configXML;
            bool returnValue = RennedorConfig.configureAmplifierFromConfiguration(this, name, xml);
            // If the XML cannot be applied, configuration is tried again with null in place of the
            // XML.
            if (!returnValue)
                returnValue = RennedorConfig.configureAmplifierFromConfiguration(this, name, null);
            configurationXML = xml;
            try
            {
                // Power levels are configured only when the configuration applied, because of the
                // short-circuit. Exceptions, such as an unrecognised model character, are
                // published as a failure and turn the result false.
                returnValue = returnValue && ConfigurePowerLevel(model, ampVersion);
            }
            catch (Exception)
            {
                EventBroker.Publish(new OperationFailedEvent { FailureMessage = "An error occurred while configuring power levels. If this error persists, please contact customer support." }, this);
                returnValue = false;
            }
            if (Is8ChannelAmp)
            {
                // Bridge flags are read from the device only for eight-channel units; four-channel
                // units keep whatever flags the configuration set.
                ReadAmpBridgeState();
            }

            // Failure leaves every channel marked modified; success clears all eight flags.
            IsModified = !returnValue;

            AttachDelegates();

            return returnValue;
        }

        private bool ConfigurePowerLevel(string model, int ampVersion)
        {
            bool transformer = false;
            bool isPassive = false;

            // Model characters 0 to 3 pick each channel's level through PowerMap. A five-character
            // model uses character 4 for T (transformer) or P (passive). Longer models still take
            // P from character 4 but T from character 5. Example: 9500PT gives passive and
            // transformer both true, and 9500 gives both false.
            if (model.Length == 4)
            {
                transformer = false;
                isPassive = false;
            }
            else
            {
                if (model.Length == 5)
                {
                    transformer = model[4].ToString().ToUpper() == "T";
                    isPassive = model[4].ToString().ToUpper() == "P";
                }
                else if (model.Length > 5)
                {
                    transformer = model[5].ToString().ToUpper() == "T";
                    isPassive = model[4].ToString().ToUpper() == "P";
                }
            }
            // Transformer flag and version go to channels 1 to 4 in both branches; channels 5 to 8
            // get them only on eight-channel units.
            Channel1.Power.Trasformer = transformer;
            Channel2.Power.Trasformer = transformer;
            Channel3.Power.Trasformer = transformer;
            Channel4.Power.Trasformer = transformer;
            Channel1.Power.AmpVersion = ampVersion;
            Channel2.Power.AmpVersion = ampVersion;
            Channel3.Power.AmpVersion = ampVersion;
            Channel4.Power.AmpVersion = ampVersion;

            int firstWattPerChannel = 0;
            int secondWattPerChannel = 0;
            int thirdWattPerChannel = 0;
            int fourthWattPerChannel = 0;

            if (Is8ChannelAmp)
            {
                // Eight-channel units do not use the model digits: every level is set to 0, and no
                // file prefix or Index is changed here.
                Channel5.Power.Trasformer = transformer;
                Channel6.Power.Trasformer = transformer;
                Channel7.Power.Trasformer = transformer;
                Channel8.Power.Trasformer = transformer;
                Channel5.Power.AmpVersion = ampVersion;
                Channel6.Power.AmpVersion = ampVersion;
                Channel7.Power.AmpVersion = ampVersion;
                Channel8.Power.AmpVersion = ampVersion;
                Channel1.Power.Level = 0;
                Channel2.Power.Level = 0;
                Channel3.Power.Level = 0;
                Channel4.Power.Level = 0;
                Channel5.Power.Level = 0;
                Channel6.Power.Level = 0;
                Channel7.Power.Level = 0;
                Channel8.Power.Level = 0;
            }
            else
            {
                // Each of the first four characters must be a PowerMap key, so a model shorter
                // than four characters or with another character throws here.
                firstWattPerChannel = PowerMap[model[0]];
                secondWattPerChannel = PowerMap[model[1]];
                thirdWattPerChannel = PowerMap[model[2]];
                fourthWattPerChannel = PowerMap[model[3]];

                // Example 9900: channels 1 and 2 both get level 1000, so channel 1 takes 1000ASP
                // and, because they match, channel 2 takes the second map's 1000A. With 9500,
                // channel 2 differs from channel 1 and takes the first map's 500ASP-A.
                Channel1.Power.FilePreFix = FirstPowerMapFilePrefix[firstWattPerChannel];
                Channel2.Power.FilePreFix = (firstWattPerChannel != secondWattPerChannel) ? FirstPowerMapFilePrefix[secondWattPerChannel] : SecondPowerMapFilePrefix[secondWattPerChannel];
                Channel4.Power.FilePreFix = FirstPowerMapFilePrefix[fourthWattPerChannel];
                // Channels 3 and 4 apply the pair rule the other way round: channel 4 always uses
                // the first map, and channel 3 switches to the second when its level equals
                // channel 4's.
                Channel3.Power.FilePreFix = (thirdWattPerChannel != fourthWattPerChannel) ? FirstPowerMapFilePrefix[thirdWattPerChannel] : SecondPowerMapFilePrefix[thirdWattPerChannel];
                Channel1.Power.Level = PowerMap[model[0]];
                Channel2.Power.Level = PowerMap[model[1]];
                Channel3.Power.Level = PowerMap[model[2]];
                Channel4.Power.Level = PowerMap[model[3]];

                // On non-passive models, any channel whose Level is 0 gets Index 0. For model
                // 9990, channel 4 gets Index 0, and the display texts then put channel 4 first.
                // Channels 5 to 8 are checked against whatever Level they already hold.
                if (isPassive == false)
                {
                    if (Channel1.Power.Level == 0)
                    {
                        Channel1.Index = 0;
                    }
                    if (Channel2.Power.Level == 0)
                    {
                        Channel2.Index = 0;
                    }
                    if (Channel3.Power.Level == 0)
                    {
                        Channel3.Index = 0;
                    }
                    if (Channel4.Power.Level == 0)
                    {
                        Channel4.Index = 0;
                    }
                    if (Channel5.Power.Level == 0)
                    {
                        Channel5.Index = 0;
                    }
                    if (Channel6.Power.Level == 0)
                    {
                        Channel6.Index = 0;
                    }
                    if (Channel7.Power.Level == 0)
                    {
                        Channel7.Index = 0;
                    }
                    if (Channel8.Power.Level == 0)
                    {
                        Channel8.Index = 0;
                    }
                }
            }
            // Returns true whenever it completes; problems surface only as exceptions, which
            // ConfigureAmplifier catches.
            return true;
        }

        public static Amplifier CreateNullAmplifier()
        {
            // Returns a placeholder with IsValid false and no device. It still runs the full
            // private constructor, including the library file loads and the broker subscriptions.
            return new Amplifier
            {
                Name = "No device found",
                IsValid = false
            };
        }

        public void Subscribe(StatusMessageEventHandler handler)
        {
            // A single handler receives status messages from this amplifier, from the
            // configuration object and from the protocol manager.
            StatusMessage += handler;
            RennedorConfig.StatusMessage += handler;
            _protocolManager.StatusMessage += handler;
        }

        private static int GetAmpVersion(string name)
        {
            // Takes the fourth space-separated token and parses only its second character: a token
            // v2 gives 2, and v12 gives 1. Fewer than four tokens, a one-character token or a
            // non-digit throws. Consecutive spaces create empty tokens and shift the positions.
            string version = name.Trim().Split(' ')[3];
            string ver = version.Substring(1, 1);
            return int.Parse(ver);
        }

        private static string GetModel(string name)
        {
            // Second space-separated token of the trimmed description; ConfigurePowerLevel reads
            // channel levels and T/P flags from it.
            return name.Trim().Split(' ')[1];
        }

        public string DisplayText
        {
            get
            {
                // Computed on every read from the channels' current display strings; nothing is
                // cached.
                return GetDisplayText();
            }
        }

        private string GetDisplayTextUsingIsModified()
        {
            // Same layout as GetDisplayText, but built from the channels' IsModified-aware
            // strings. It is used for the display refresh after live writes.
            if (Is8ChannelAmp)
            {
                return Channel1.Amp8ChanDisplayUsingIsModifiedString + Channel2.Amp8ChanDisplayUsingIsModifiedString + Channel3.Amp8ChanDisplayUsingIsModifiedString + Channel4.Amp8ChanDisplayUsingIsModifiedString + Channel5.Amp8ChanDisplayUsingIsModifiedString + Channel6.Amp8ChanDisplayUsingIsModifiedString + Channel7.Amp8ChanDisplayUsingIsModifiedString + Channel8.Amp8ChanDisplayUsingIsModifiedString;
            }

            // Channel 4 moves to the front when its Index is 0, which ConfigurePowerLevel sets for
            // a zero-level channel on non-passive models.
            if (Channel4.Index == 0)
            {
                return Channel4.AmpDisplayUsingIsModifiedString + Channel1.AmpDisplayUsingIsModifiedString + Channel2.AmpDisplayUsingIsModifiedString + Channel3.AmpDisplayUsingIsModifiedString;
            }
            return Channel1.AmpDisplayUsingIsModifiedString + Channel2.AmpDisplayUsingIsModifiedString + Channel3.AmpDisplayUsingIsModifiedString + Channel4.AmpDisplayUsingIsModifiedString;
        }

        private string CenterAndPad(string text, int length)
        {
            // Truncates to length, right-aligns the text in a field of (length + text length) / 2
            // characters, then left-aligns that in length characters. For Initializing... (15
            // characters) at 20, the inner width is 17, which gives 2 leading spaces, the text and
            // 3 trailing spaces.
            string frmt = "{0," + ((length * -1)).ToString() + "}";
            string text2 = (text.Length > length ? text.Substring(0, length) : text);
            string final = string.Format(frmt, string.Format("{0," + (((length + text2.Length) / 2)).ToString() + "}", text2));
            return final;
        }

        private string GetSplashScreenText()
        {
            string line1;
            string line2;
            string line3;
            string line4;
            // Both layouts total 160 characters: 20 + 20 + 60 + 60 on eight-channel units and 4 ×
            // 40 otherwise, with lines joined without separators. A description longer than 40
            // characters is cut.
            if (Is8ChannelAmp)
            {
                line1 = CenterAndPad(Version, 20);
                line2 = CenterAndPad("Initializing...", 20);
                line3 = CenterAndPad(" ", 60);
                line4 = CenterAndPad(" ", 60);
            }
            else
            {
                line1 = CenterAndPad(Device.DeviceInfo.Description, 40);
                line2 = CenterAndPad(Version, 40);
                line3 = CenterAndPad(" ", 40);
                line4 = CenterAndPad("Initializing...", 40);
            }

            StringBuilder sb = new StringBuilder(line1);
            sb.Append(line2);
            sb.Append(line3);
            sb.Append(line4);
            return sb.ToString();
        }

        private string GetDisplayText()
        {
            // Concatenates the per-channel strings without separators: all eight on eight-channel
            // units, four otherwise, with the same channel-4-first rule as the IsModified variant.
            if (Is8ChannelAmp)
            {
                return Channel1.Amp8ChanDisplayString + Channel2.Amp8ChanDisplayString + Channel3.Amp8ChanDisplayString + Channel4.Amp8ChanDisplayString + Channel5.Amp8ChanDisplayString + Channel6.Amp8ChanDisplayString + Channel7.Amp8ChanDisplayString + Channel8.Amp8ChanDisplayString;
            }
            if (Channel4.Index == 0)
            {
                return Channel4.AmpDisplayString + Channel1.AmpDisplayString + Channel2.AmpDisplayString + Channel3.AmpDisplayString;
            }
            return Channel1.AmpDisplayString + Channel2.AmpDisplayString + Channel3.AmpDisplayString + Channel4.AmpDisplayString;
        }

        public void ExecuteCommand(DeviceCommand cmd, List<DeviceResponse> ExpectedResponses)
        {
            // Fire-and-forget: WriteDevice sends on a new thread and discards the reply, so
            // callers learn nothing about the outcome.
            var workPacket = new RennedorWorkPacket(cmd);
            WriteDevice(workPacket, ExpectedResponses);
        }

        public void ReadResponses()
        {
            // The flush runs on a new thread and this returns immediately; ConfigureAmplifier
            // calls ReadResponsesThread directly so that the flush completes first.
            var thread = new Thread(ReadResponsesThread);

            thread.Start();
        }

        public void ReadResponsesThread()
        {
            _protocolManager.FlushResponses();
        }

        public UpdateTaskGroup UpdateDsp()
        {
            // Same task group as UpdateDsp(true) but without the DSP reset after the configuration
            // write.
            return UpdateDsp(false);
        }

        public void RefeshConfigXML()
        {
            // Re-reads the device XML that Backup writes; a failed read stores null.
            configurationXML = ReadConfigurationThread();
        }

        /// <summary>
        /// Notify the device that editing is complete and
        /// it needs to update its DSP.
        /// Show a progress indicator prior to calling this 
        /// method to give the user feedback.
        /// </summary>
        /// <returns>The group of update tasks to run.</returns>
        public UpdateTaskGroup UpdateDsp(bool restAfterUpdate)
        {
            // Builds four tasks but does not run them, in this order: parameter RAM, configuration
            // XML, LCD splash image, LED display image. Their OnSuccess callbacks do follow-up
            // work such as the bridge flash write, the optional reset and clearing the modified
            // flags, so running the group is what changes the device.
            var masterTaskGroup = new UpdateTaskGroup("Update Amplifier");

            try
            {
                string configXml = "";
                // updateConfiguration writes the current channel state into configXml through ref;
                // that XML is what the second task sends.
                RennedorConfig.updateConfiguration(this, ref configXml);

                // Update Device Parameter RAM
                
                RennedorWorkPacket writeParameterRam = CreateWorkPacket(DeviceCommand.WriteDSPParameterRam, GetParameterRAMData());

                // The parameter RAM image was built when the group was created, so channel edits
                // made before the group runs are not in it. Its OnSuccess writes the current
                // bridge flags to flash.
                UpdateTask updateParameterRam = new UpdateTask("Write Parameter RAM", "", writeParameterRam, (packet) => ExecuteWrite(writeParameterRam))
                {
                    OnSuccess = () => UpdateBridgeStateFlash(),
                    OnError = () => EventBroker.Publish(new OperationFailedEvent { FailureMessage = "An error occurred while writing to amplifier.  If this error persists, please contact customer support." }, this)
                };
                masterTaskGroup.Add(updateParameterRam);

                // Update Device Configuration

                RennedorWorkPacket updateDeviceConfig = CreateWorkPacket(DeviceCommand.WriteDeviceConfigurationXML,
                                                                    Encoding.UTF8.GetBytes(configXml).ToList());
                UpdateTask updateDeviceConfigTask = new UpdateTask("", "",updateDeviceConfig, packet => ExecuteWrite(updateDeviceConfig))
                {
                    OnSuccess = () =>
                    {
                                    // restAfterUpdate is true when called from Restore. The reset
                                    // runs on whatever thread executes this callback and blocks it
                                    // for more than four seconds.
                                    if (restAfterUpdate)
                                    {
                                        ResetDSPThread();
                                    }
                                    NotifyStatusMessage("Amplifier configuration updated.");
                    },
                    OnError = () =>
                    {
                        NotifyStatusMessage("Error: Failed to update amplifier configuration!");
                        EventBroker.Publish(new OperationFailedEvent { FailureMessage = "An error occurred while writing to amplifier.  If this error persists, please contact customer support." }, this);
                    }
                };
            
                masterTaskGroup.Add(updateDeviceConfigTask);
                RennedorWorkPacket writeLcdDisplaySplashImage = CreateWorkPacket(DeviceCommand.WriteLCDDisplaySplashImage,
                                         Encoding.UTF8.GetBytes(GetSplashScreenText()).ToList());

                UpdateTask updateLcdDisplayTask = new UpdateTask("", "", writeLcdDisplaySplashImage,
                                                                 packet => ExecuteWrite(writeLcdDisplaySplashImage))
                    {
                        OnSuccess = () =>
                        {
                            NotifyStatusMessage("Amplifier splash display image updated.");
                            // After the splash image is stored, the live display is rewritten with
                            // the plain display text.
                            WriteDisplayThread(0, GetDisplayText());
                        },
                        OnError = () =>
                        {
                            NotifyStatusMessage("Error: Failed to update amplifier splash display image!");
                            EventBroker.Publish(new OperationFailedEvent { FailureMessage = "An error occurred while writing to amplifier.  If this error persists, please contact customer support." }, this);
                        }
                    };
                masterTaskGroup.Add(updateLcdDisplayTask);

                RennedorWorkPacket writeLedDisplayImage = CreateWorkPacket(DeviceCommand.WriteLEDDisplayImage,
                                        Encoding.UTF8.GetBytes(GetDisplayText()).ToList());

                UpdateTask updateLedDisplayTask = new UpdateTask("", "", writeLedDisplayImage,
                                                                 packet => ExecuteWrite(writeLedDisplayImage))
                    {
                        OnSuccess = () =>
                        {
                            NotifyStatusMessage("Amplifier display image updated.");
                            // The modified flags are cleared only when the LED image write
                            // succeeds; an error here leaves them set.
                            SetChanelModifiedFalse();
                            WriteDisplayThread(0, GetDisplayText());
                        },
                        OnError = () =>
                        {
                            NotifyStatusMessage("Error: Failed to update amplifier display image!");
                            EventBroker.Publish(new OperationFailedEvent { FailureMessage = "An error occurred while writing to amplifier.  If this error persists, please contact customer support." }, this);
                        }
                    };
                masterTaskGroup.Add(updateLedDisplayTask);
            }
            catch (Exception exception)
            {
                // An exception while building stops adding tasks, and the returned group holds
                // only the tasks added before it; the error appears as a status message only.
                var message = "Failed to update amplifier (error " + exception + ")";
                NotifyStatusMessage(message);
            }

            return masterTaskGroup;
        }


        private void SetChanelModifiedFalse()
        {
            // Equivalent to setting IsModified to false: all eight channels are cleared, whatever
            // the unit's size.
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
        /// Write the DSP self boot image to the device.
        /// This method will execute in a background thread.
        /// </summary>
        public void WriteDspSelfBootMemory(List<byte> image)
        {
            // Starts the write on a new thread and returns at once; the outcome arrives only as a
            // status message.
            var thread = new Thread(() => WriteDspSelfBootMemoryThread(image));

            thread.Start();
        }

        /// <summary>
        /// Write the DSP self boot image to the device.
        /// This method will NOT show a progress indicator.
        /// </summary>
        public void WriteDspSelfBootMemoryThread(List<byte> image)
        {
            var workPacket = new RennedorWorkPacket(DeviceCommand.WriteDSPSelfBootMemory) { Data = image };

            List<DeviceResponse> expectedResponse = new List<DeviceResponse>
                                    {
                                        DeviceResponse.DeviceUpdated,
                                        DeviceResponse.DeviceAcknowledge,
                                        DeviceResponse.WriteCheckSumFailed
                                    };
            RennedorPacketHeader responsePacketHeader = null;
            List<byte> responseData = null;

            _protocolManager.WriteDeviceAndReadResponse(workPacket, expectedResponse, ref responsePacketHeader,
                                                       ref responseData);

            // A null header means no expected reply arrived, and then nothing is reported.
            if (responsePacketHeader == null)
                return;

            // The cast compares the underlying numbers of the DeviceResponse and DeviceCommand
            // enums; any reply other than DeviceUpdated, including acknowledge, is reported as
            // failure.
            if (responsePacketHeader.Command == (DeviceCommand)DeviceResponse.DeviceUpdated)
            {
                NotifyStatusMessage("DSP self boot image updated.");
            }
            else
            {
                NotifyStatusMessage("Error: Failed to DSP self boot image!");
            }
        }

        /// <summary>
        /// Read the firmware version from the device.
        /// This method will execute in a background thread.
        /// </summary>
        public void ReadFirmwareVersion()
        {
            // The version read here is discarded; ConfigureAmplifier calls
            // ReadFirmwareVersionThread directly to use the result.
            var thread = new Thread(() => ReadFirmwareVersionThread());

            thread.Start();
        }

        public ConcurrentDictionary<ushort, List<byte>> WriteOneObjectToDSP(int channelNumber, RALBEVAN.RENNEDOR.Library_Objects.Library.LibraryObjectTypes objectType)
        {
            // Asks the chosen channel for its data objects of one type and keys each object's hex
            // data by the address that object gives for this channel. Channel 3, for example, uses
            // ChannelAddress element 2. Channel numbers outside 1 to 8 leave allObjects null, and
            // the method returns null.
            List<BaseObject> allObjects = null;
            switch (channelNumber)
            {
                case 1:
                    {
                        allObjects = Channel1.OneObjectToDSPData(objectType);
                        break;
                    }
                case 2:
                    {
                        allObjects = Channel2.OneObjectToDSPData(objectType);
                        break;
                    }
                case 3:
                    {
                        allObjects = Channel3.OneObjectToDSPData(objectType);
                        break;
                    }
                case 4:
                    {
                        allObjects = Channel4.OneObjectToDSPData(objectType);
                        break;
                    }
                case 5:
                    {
                        allObjects = Channel5.OneObjectToDSPData(objectType);
                        break;
                    }
                case 6:
                    {
                        allObjects = Channel6.OneObjectToDSPData(objectType);
                        break;
                    }
                case 7:
                    {
                        allObjects = Channel7.OneObjectToDSPData(objectType);
                        break;
                    }
                case 8:
                    {
                        allObjects = Channel8.OneObjectToDSPData(objectType);
                        break;
                    }
            }
            if (allObjects != null)
            {
                ConcurrentDictionary<ushort, List<byte>> dspRegisterMap = new ConcurrentDictionary<ushort, List<byte>>();
                foreach (var obj in allObjects)
                {
                    ushort memoryAddress = (ushort)obj.ChannelAddress[channelNumber - 1];
                    List<byte> dspparametersData = DataManager.ConvertHextoBytes(obj.Data);
                    // When two objects share an address, TryAdd keeps the first object's data and
                    // drops the later one.
                    dspRegisterMap.TryAdd(memoryAddress, dspparametersData);
                }
                return dspRegisterMap;
            }
            return null;
        }

        /// <summary>
        /// Gets all of the data from the parameter rams and replaces them
        /// with the values that are stored in the channels.
        /// </summary>
        /// <returns></returns>
        private IEnumerable<byte> GetParameterRAMData()
        {

            // Create a base parameter ram from the library
            string parameterRAMPath = RALBEVAN.RENNEDOR.Library_Objects.Library.RootPath() + "\\BaseParameterRAM.pml";
            // A fresh base image is loaded from the library on every call, so nothing carries over
            // from an earlier call.
            BaseParameterRAM baseParameters = RALBEVAN.RENNEDOR.Library_Objects.BaseObjects.BaseParameterRAM.Deserialize(parameterRAMPath);

            // Replace the default values in the base paramter ram with the appropriate values
            // from the current channels.

            Channel1.ReplaceParameterRamValues(Channel1.Index, ref baseParameters);
            // Each channel patches the same image using its own Index, in order from channel 1 to
            // 8; indices set to 0 by ConfigurePowerLevel are passed through unchanged.
            Channel2.ReplaceParameterRamValues(Channel2.Index, ref baseParameters);
            Channel3.ReplaceParameterRamValues(Channel3.Index, ref baseParameters);
            Channel4.ReplaceParameterRamValues(Channel4.Index, ref baseParameters);
            Channel5.ReplaceParameterRamValues(Channel5.Index, ref baseParameters);
            Channel6.ReplaceParameterRamValues(Channel6.Index, ref baseParameters);
            Channel7.ReplaceParameterRamValues(Channel7.Index, ref baseParameters);
            Channel8.ReplaceParameterRamValues(Channel8.Index, ref baseParameters);

            // Get all of the data from the parameter ram
            string[] parameterRam = new string[baseParameters.ParameterList.Count];
            // Hex strings are collected in parameter-list order and converted in one call, so the
            // bytes sent follow that list order.
            for (int i = 0; i < baseParameters.ParameterList.Count; i++)
            {
                parameterRam[i] = baseParameters.ParameterList[i].Data;
            }
            List<byte> data = DataManager.ConvertHextoBytes(parameterRam);
            return data;
        }

        public void ReadDisplayStatus()
        {
            // The sync result is discarded; callers that need it use ReadDisplayStatusThread or
            // IsDisplayInSync.
            var thread = new Thread(() => ReadDisplayStatusThread());

            thread.Start();
        }

        public bool ReadDisplayStatusThread()
        {
            var workPacket = new RennedorWorkPacket(DeviceCommand.ReadDisplayOutOfSync);

            List<DeviceResponse> expectedResponse = new List<DeviceResponse>
                                    {
                                        DeviceResponse.DeviceOutOfSync,
                                        DeviceResponse.DeviceInSync,
                                        DeviceResponse.DeviceAcknowledge
                                    };

            RennedorPacketHeader responsePacketHeader = null;
            List<byte> responseData = null;
            Boolean successOperation = false;

            _protocolManager.WriteDeviceAndReadResponse(workPacket, expectedResponse,
                                                                     ref responsePacketHeader, ref responseData);

            if (responsePacketHeader != null)
            {
                // True only when the device answers DeviceOutOfSync; no reply, DeviceInSync or
                // acknowledge all give false.
                successOperation = responsePacketHeader.Command == (DeviceCommand)DeviceResponse.DeviceOutOfSync;
            }

            return successOperation;
        }

        /// <summary>
        /// The opposite of ReadDisplayStatusThread: false only when the device answered
        /// DeviceOutOfSync.
        /// </summary>
        public bool IsDisplayInSync()
        {
            return !ReadDisplayStatusThread();
        }
        #endregion

        #region Private Methods

        public void ResetDSP()
        {
            // Runs the whole reset sequence on a new thread, since it blocks for more than four
            // seconds.
            var thread = new Thread(ResetDSPThread);

            thread.Start();
        }

        public void ResetDSPThread()
        {
            // First asks the device to encode and send its audio settings, and waits for that
            // write's reply before pausing.
            RennedorWorkPacket workPacket = CreateWorkPacket(DeviceCommand.EncodeAndSendAudioSettings);

            ExecuteWrite(workPacket);
            // Give the device some time to handle the resend command
            Thread.Sleep(100);

            workPacket = new RennedorWorkPacket(DeviceCommand.ResetDSP);

            var expectedResponse = new List<DeviceResponse>
                                       {
                                           DeviceResponse.DeviceUpdated,
                                           DeviceResponse.DeviceAcknowledge
                                       };

            RennedorPacketHeader responsePacketHeader = null;
            List<byte> responseData = null;

            _protocolManager.WriteDeviceAndReadResponse(workPacket, expectedResponse, ref responsePacketHeader,
                                                       ref responseData);

            if (responsePacketHeader != null)
            {
                // Only DeviceUpdated counts as a successful reset; no reply gives no message at
                // all.
                if (responsePacketHeader.Command == (DeviceCommand)DeviceResponse.DeviceUpdated)
                {
                    NotifyStatusMessage("Amplifier DSP reset.");
                }
                else
                {
                    NotifyStatusMessage("Error: Failed to reset amplifier DSP!");
                }
            }

            // Fixed four-second pause before the reload request, taken whatever the reset reply
            // was.
            Thread.Sleep(4000);            

            workPacket = CreateWorkPacket(DeviceCommand.ReloadAudioSettings);

            ExecuteWrite(workPacket);

            // Bridge flags are re-read from the device, replacing any in-memory bridge changes not
            // yet written.
            if (Is8ChannelAmp)
            {
                ReadAmpBridgeState();
            }
        }

        public string ReadFirmwareVersionThread()
        {
            // Get Amp
            var workPacket = new RennedorWorkPacket(DeviceCommand.ReadDeviceFirmwareVersion);

            List<DeviceResponse> expectedResponse = new List<DeviceResponse>
                                    {
                                        DeviceResponse.DeviceFirmwareVersion,
                                        DeviceResponse.DeviceAcknowledge
                                    };

            RennedorPacketHeader responsePacketHeader = null;
            List<byte> responseData = null;
            string version = null;

            _protocolManager.WriteDeviceAndReadResponse(workPacket, expectedResponse,
                                                       ref responsePacketHeader, ref responseData);

            // The version is the raw reply body decoded as ASCII. Another reply type, an empty
            // body or no reply yields null, which ConfigureAmplifier treats as failure.
            if (responsePacketHeader != null && responseData.Count > 0)
            {
                if (responsePacketHeader.Command == (DeviceCommand)DeviceResponse.DeviceFirmwareVersion)
                {
                    version = Encoding.ASCII.GetString(responseData.ToArray());
                }
            }
            return version;
        }

        public void ReadConfiguration()
        {
            // The XML read here is discarded; ConfigureAmplifier and RefeshConfigXML call
            // ReadConfigurationThread synchronously to use it.
            var thread = new Thread(() => ReadConfigurationThread());

            thread.Start();
        }

        private string ReadConfigurationThread()
        {
            RennedorWorkPacket workPacket = new RennedorWorkPacket(DeviceCommand.ReadDeviceConfigurationXML);

            RennedorPacketHeader responsePacketHeader = null;
            List<byte> responseData = null;
            string deviceConfigurationXML = null;

            List<DeviceResponse> expectedResponse = new List<DeviceResponse>
                                    {
                                        DeviceResponse.DeviceConfigurationXML,
                                        DeviceResponse.DeviceAcknowledge,
                                        DeviceResponse.WriteCheckSumFailed
                                    };

            _protocolManager.WriteDeviceAndReadResponse(workPacket, expectedResponse, ref responsePacketHeader,
                                                        ref responseData);

            if (responsePacketHeader != null)
            {
                // Only a DeviceConfigurationXML reply with a body is decoded, as UTF-8;
                // acknowledge or checksum-failed replies return null.
                if (responsePacketHeader.Command == (DeviceCommand)DeviceResponse.DeviceConfigurationXML && responseData.Count > 0)
                {
                    deviceConfigurationXML = Encoding.UTF8.GetString(responseData.ToArray());
                }
            }
            return deviceConfigurationXML;
        }

        public static void BitSet(ref byte aByte, int pos, bool value)
        {
            // pos counts from the least significant bit: pos 1 with value true turns 0x00 into
            // 0x02, and false clears that bit again, leaving the others unchanged.
            if (value)
            {
                aByte |= (byte)(1 << pos);
            }
            else
            {
                aByte &= (byte)(~(1 << pos));
            }
        }

        public static bool BitGet(byte aByte, int pos)
        {
            // True when the bit at pos is 1; for 0x0A, pos 1 and pos 3 are true and pos 2 is
            // false.
            return (aByte & (1 << pos)) != 0;
        }

        public bool ReadAmpBridgeConfigurationThread(out bool blt3_4, out bool blt5_6, out bool blt7_8)
        {
            RennedorWorkPacket workPacket = new RennedorWorkPacket(DeviceCommand.ReadBridgeStateFlash);

            RennedorPacketHeader responsePacketHeader = null;
            List<byte> responseData = null;

            List<DeviceResponse> expectedResponse = new List<DeviceResponse>
                                    {
                                        DeviceResponse.BridgeConfigurationData,
                                        DeviceResponse.DeviceAcknowledge,
                                        DeviceResponse.WriteCheckSumFailed
                                    };

            _protocolManager.WriteDeviceAndReadResponse(workPacket, expectedResponse, ref responsePacketHeader, ref responseData);

            // Reads the flash bridge flags from byte 4 of the reply body: bit 1 for channels 3/4,
            // bit 2 for 5/6 and bit 3 for 7/8. A byte of 0x0A marks 3/4 and 7/8 bridged and 5/6
            // not. A body shorter than five bytes throws.
            if (responsePacketHeader != null && responseData.Count > 0)
            {
                byte data = responseData[4];
                blt3_4 = BitGet(data, 1);
                blt5_6 = BitGet(data, 2);
                blt7_8 = BitGet(data, 3);
                return true;
            }
            // No reply or an empty body: all pairs read as not bridged and false is returned.
            blt3_4 = false;
            blt5_6 = false;
            blt7_8 = false;
            return false;
        }

        public void ReadAmpBridgeState()
        {            
            // Channels 1 and 2 are always marked bridged. The other pairs follow the device, or
            // fall to false when the read fails, since its return value is not checked here.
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

        public void RestBridged()
        {
            // Resets the in-memory bridge flags to channels 1 and 2 bridged and all others not;
            // nothing is sent to the device.
            Channel1.IsBridged = true;
            Channel2.IsBridged = true;
            Channel3.IsBridged = false;
            Channel4.IsBridged = false;
            Channel5.IsBridged = false;
            Channel6.IsBridged = false;
            Channel7.IsBridged = false;
            Channel8.IsBridged = false;
        }

        public void UpdateBridgeStateFlash()
        {
            // Only the first channel of each pair is read, so the pairs are expected to agree, as
            // the BridgedChannel setters keep them.
            WriteBridgeStateToFlash(
                Channel3.IsBridged,
                Channel5.IsBridged,
                Channel7.IsBridged);
        }

        public void UpdateBridgeState(int channelNumber)
        {
            // Sends the live bridge flags first. Then it rewrites the power object for
            // channelNumber and the next channel, each muted on its own background thread,
            // refreshes the display and publishes the modified event. Example: channelNumber 5
            // rewrites power for channels 5 and 6.
            WriteBridgeState(
                Channel3.IsBridged,
                Channel5.IsBridged,
                Channel7.IsBridged);

            WriteBridgedPowerModule(channelNumber);
            WriteBridgedPowerModule(channelNumber + 1);
            WriteDisplayThread(0, GetDisplayTextUsingIsModified());
            FireModifiedEvent();
        }

        public void WriteBridgedPowerModule(int channelNumber)
        {
            // Channel numbers below 1 are ignored. The power object is written with the channel
            // muted, on a background thread.
            if (channelNumber < 1) return;
            var dspRegisterMap = WriteOneObjectToDSP(channelNumber,
                                                     RALBEVAN.RENNEDOR.Library_Objects.Library.LibraryObjectTypes.Power);
            WriteDspRegisters(dspRegisterMap, true, channelNumber);

        }
        

        /// <summary>
        /// Notify the device of the current bridge configuration.
        /// </summary>
        public bool WriteBridgeState(bool blt3_4, bool blt5_6, bool blt7_8)
        {

            // Packs the three pair flags into bits 1 to 3 of one byte: all true gives 0x0E, and
            // only 5/6 gives 0x04. The payload is 64 bytes, all zero except index 4, the same
            // position ReadAmpBridgeConfigurationThread reads.
            byte temp = new byte();
            BitSet(ref temp, 1, blt3_4);
            BitSet(ref temp, 2, blt5_6);
            BitSet(ref temp, 3, blt7_8);
            var workPacket = new RennedorWorkPacket(DeviceCommand.WriteBridgeState);
            byte[] data = new byte[64];            
            data[4] = temp;
            workPacket.Data.AddRange(data);
            RennedorPacketHeader responsePacketHeader = null;
            List<byte> responseData = null;

            List<DeviceResponse> expectedResponse = new List<DeviceResponse>
                                    {
                                        DeviceResponse.DeviceUpdated,
                                        DeviceResponse.DeviceAcknowledge,
                                        DeviceResponse.WriteCheckSumFailed
                                    };

            _protocolManager.WriteDeviceAndReadResponse(workPacket, expectedResponse, ref responsePacketHeader,
                                                       ref responseData);

            if (responsePacketHeader != null)
            {

                // The reply body is decoded as ASCII only to include it in the error message.
                string message = Encoding.ASCII.GetString(responseData.ToArray());
                if (responsePacketHeader.Command == (DeviceCommand)DeviceResponse.DeviceUpdated)
                {
                    NotifyStatusMessage("Amplifier bridge configuration updated.");
                }
                else
                {
                    message = "Error: Failed to update bridge configuration!(" + message + ") ";
                    NotifyStatusMessage(message);
                }
            }
            // Returns true in every case; the outcome is reported only through a status message.
            return true;
        }

        /// <summary>
        /// Same 64-byte payload as WriteBridgeState, sent with the flash command; UpdateDsp calls
        /// it after the parameter RAM write succeeds.
        /// </summary>
        public bool WriteBridgeStateToFlash(bool blt3_4, bool blt5_6, bool blt7_8)
        {

            byte temp = new byte();
            BitSet(ref temp, 1, blt3_4);
            BitSet(ref temp, 2, blt5_6);
            BitSet(ref temp, 3, blt7_8);
            var workPacket = new RennedorWorkPacket(DeviceCommand.WriteBridgeStateToFlash);
            byte[] data = new byte[64];
            data[4] = temp;
            workPacket.Data.AddRange(data);
            RennedorPacketHeader responsePacketHeader = null;
            List<byte> responseData = null;

            List<DeviceResponse> expectedResponse = new List<DeviceResponse>
                                    {
                                        DeviceResponse.DeviceUpdated,
                                        DeviceResponse.DeviceAcknowledge,
                                        DeviceResponse.WriteCheckSumFailed
                                    };

            _protocolManager.WriteDeviceAndReadResponse(workPacket, expectedResponse, ref responsePacketHeader,
                                                       ref responseData);

            if (responsePacketHeader != null)
            {
                string message = Encoding.ASCII.GetString(responseData.ToArray());
                if (responsePacketHeader.Command == (DeviceCommand)DeviceResponse.DeviceUpdated)
                {
                    NotifyStatusMessage("Amplifier bridge configuration updated.");
                }
                else
                {
                    message = "Error: Failed to update bridge configuration!(" + message + ") ";
                    NotifyStatusMessage(message);
                }
            }
            return true;
        }

        public bool WriteDisplayThread(ushort address, string displayText)
        {
            var workPacket = new RennedorWorkPacket(DeviceCommand.WriteDisplayText);

            // The address goes first as two big-endian bytes whatever the host order, so 0x0012
            // becomes 0x00, 0x12. The UTF-8 text follows, and the callers in this class pass 0.
            short address1 = IPAddress.HostToNetworkOrder((short)address);

            workPacket.Data.AddRange(BitConverter.GetBytes(address1));
            workPacket.Data.AddRange(Encoding.UTF8.GetBytes(displayText).ToList());

            RennedorPacketHeader responsePacketHeader = null;
            List<byte> responseData = null;

            List<DeviceResponse> expectedResponse = new List<DeviceResponse>
                                    {
                                        DeviceResponse.DeviceUpdated,
                                        DeviceResponse.DeviceAcknowledge,
                                        DeviceResponse.WriteCheckSumFailed

                                    };

            _protocolManager.WriteDeviceAndReadResponse(workPacket, expectedResponse, ref responsePacketHeader,
                                                       ref responseData);

            if (responsePacketHeader != null)
            {
                string message = Encoding.ASCII.GetString(responseData.ToArray());

                if (responsePacketHeader.Command == (DeviceCommand)DeviceResponse.DeviceUpdated)
                {
                    NotifyStatusMessage("Amplifier display updated.");
                }
                else
                {
                    message = "Error: Failed to update amplifier display!(" + message + ") ";
                    NotifyStatusMessage(message);
                }
            }

            // Returns true whether or not the device answered; only the status message shows
            // failure.
            return true;
        }

        /// <summary>
        /// Read a Dsp register directly from the device.
        /// This method will NOT show a progress indicator but
        /// it will execute in a background thread.
        /// </summary>
        /// <param name="Address">Address in device where register information is located.</param>
        /// <param name="ByteCount">How many bytes should be read.</param>
        public void ReadDspRegister(ushort Address, ushort ByteCount)
        {
            // The register contents read on the new thread are discarded.
            var thread = new Thread(() => ReadDspRegisterThread(Address, ByteCount));

            thread.Start();
        }

        /// <summary>
        /// Read a Dsp register directly from the device.
        /// This method will NOT show a progress indicator and
        /// it will execute in the foreground thread.
        /// </summary>
        /// <param name="address">Address in device where register information is located.</param>
        /// <param name="byteCount">How many bytes should be read.</param>
        public string ReadDspRegisterThread(ushort address, ushort byteCount)
        {
            var workPacket = new RennedorWorkPacket(DeviceCommand.ReadDSPRegisters);

            short address1 = IPAddress.HostToNetworkOrder((short)address);

            workPacket.Data.AddRange(BitConverter.GetBytes(address1));
            // The byte count is appended by BitConverter in host byte order, while the address
            // before it is swapped to big-endian.
            workPacket.Data.AddRange(BitConverter.GetBytes(byteCount));

            List<DeviceResponse> expectedResponse = new List<DeviceResponse>
                                    {
                                        DeviceResponse.DeviceRegister,
                                        DeviceResponse.DeviceAcknowledge
                                    };

            RennedorPacketHeader responsePacketHeader = null;
            List<byte> responseData = null;
            string response = null;
            _protocolManager.WriteDeviceAndReadResponse(workPacket, expectedResponse,
                                                       ref responsePacketHeader, ref responseData);

            if (responsePacketHeader != null && responseData.Count > 0)
            {
                // The register bytes come back decoded as ASCII text; no reply or an empty body
                // returns null.
                response = Encoding.ASCII.GetString(responseData.ToArray());
            }

            return response;
        }

        /// <summary>
        /// Write a Dsp register directly to the device.
        /// This method will NOT show a progress indicator but
        /// it will execute in a background thread.
        /// </summary>
        /// <param name="address">Address in device where register information is located.</param>
        /// <param name="data">The bytes to write.</param>
        public void WriteDspRegister(ushort address, List<byte> data)
        {
            // Returns before the write starts; the caller's list is captured and used later by the
            // new thread.
            var thread = new Thread(() => WriteDspRegisterThread(address, data));

            thread.Start();
        }

        /// <summary>
        /// Write a Dsp register directly to the device.
        /// This method will NOT show a progress indicator and
        /// it will execute in the foreground thread.
        /// </summary>
        /// <param name="Address">Address in device where register information is located.</param>
        /// <param name="Data">The bytes to write.</param>
        public void WriteDspRegisterThread(ushort Address, List<byte> Data)
        {
            var workPacket = new RennedorWorkPacket(DeviceCommand.WriteDSPRegisters);

            // Payload is the big-endian address followed by the data bytes unchanged.
            short address1 = IPAddress.HostToNetworkOrder((short)Address);

            workPacket.Data.AddRange(BitConverter.GetBytes(address1));
            workPacket.Data.AddRange(Data);

            List<DeviceResponse> expectedResponse = new List<DeviceResponse>
                                    {
                                        DeviceResponse.DeviceUpdated,
                                        DeviceResponse.DeviceAcknowledge,
                                        DeviceResponse.WriteCheckSumFailed
                                    };

            RennedorPacketHeader responsePacketHeader = null;
            List<byte> responseData = null;

            bool statusResult = _protocolManager.WriteDeviceAndReadResponse(workPacket, expectedResponse,
                                                       ref responsePacketHeader, ref responseData);

            // Any expected reply, including WriteCheckSumFailed, ends the method quietly; only a
            // missing reply is logged, through the device's Log.
            if (responsePacketHeader != null)
            {
                return;
            }

            String error = String.Format("WriteDspRegisterThread: Header is null, Status Response: {0}", statusResult);

            Device.Log(error, false);
            
        }

        public RennedorWorkPacket CreateWorkPacket(DeviceCommand deviceCommand, ushort address, List<byte> data)
        {
            // Same layout as the register writes: big-endian address, then data, ready for
            // ExecuteWrite.
            var workPacket = new RennedorWorkPacket(deviceCommand);

            short address1 = IPAddress.HostToNetworkOrder((short)address);

            workPacket.Data.AddRange(BitConverter.GetBytes(address1));
            workPacket.Data.AddRange(data);
            return workPacket;
        }

        public RennedorWorkPacket CreateWorkPacket(DeviceCommand deviceCommand, IEnumerable<byte> Data)
        {
            // Copies the bytes into the packet's Data with no address prefix.
            var workPacket = new RennedorWorkPacket(deviceCommand);
            workPacket.Data.AddRange(Data);
            return workPacket;
        }

        public RennedorWorkPacket CreateWorkPacket(DeviceCommand deviceCommand)
        {
            var workPacket = new RennedorWorkPacket(deviceCommand);
            return workPacket;
        }

        public RennedorPacketHeader ExecuteWrite(RennedorWorkPacket p)
        {
            // Shared writer for task steps. It waits for an updated, acknowledge or
            // checksum-failed reply and returns its header, or null when none arrived, leaving the
            // caller to judge success.
            var expectedResponse = new List<DeviceResponse>
                                    {
                                        DeviceResponse.DeviceUpdated,
                                        DeviceResponse.DeviceAcknowledge,
                                        DeviceResponse.WriteCheckSumFailed
                                    };

            RennedorPacketHeader responsePacketHeader = null;
            List<byte> responseData = null;

            _protocolManager.WriteDeviceAndReadResponse(p, expectedResponse, ref responsePacketHeader, ref responseData);
            return responsePacketHeader;
        }

        public void WriteDspRegisters(ConcurrentDictionary<ushort, List<byte>> dspRegisterMap)
        {
            // Unmuted path; the channel 1 passed here is used only by the channelNumber guard.
            WriteDspRegisters(dspRegisterMap, false, 1);
        }

        public void WriteDspRegisters(ConcurrentDictionary<ushort, List<byte>> dspRegisterMap, bool muteWhileWriting, int channelNumber)
        {
            if (channelNumber < 1) return;
            if (muteWhileWriting)
            {
                // Mute addresses and data are resolved on the caller's thread, and only the device
                // writes run on the new thread. The method returns before any write is made, and a
                // channel number above the mute objects' address list throws here.
                ushort muteOnMemoryAddress = (ushort)_ucMuteOn.MuteObject.ChannelAddress[channelNumber - 1];
                ushort muteOffMemoryAddress = (ushort)_ucMuteOff.MuteObject.ChannelAddress[channelNumber - 1]; 
                List<byte> muteOnData = DataManager.ConvertHextoBytes(_ucMuteOn.MuteObject.Data);
                List<byte> muteOffData = DataManager.ConvertHextoBytes(_ucMuteOff.MuteObject.Data);
                var thread = new Thread(() => WriteDspRegistersThread(dspRegisterMap, muteOnMemoryAddress, muteOnData, muteOffMemoryAddress, muteOffData));
                thread.Start();
                return;
            }

            var thread1 = new Thread(() => WriteDspRegistersThread(dspRegisterMap));

            thread1.Start();
        }

        /// <summary>
        /// Each write waits for its reply before the next starts, so the channel stays muted for
        /// the whole batch before the unmute and display refresh.
        /// </summary>
        public void WriteDspRegistersThread(ConcurrentDictionary<ushort, List<byte>> dspRegisterMap, ushort ucMuteOnAddress, List<byte> muteOnData,
            ushort ucMuteOffAddress, List<byte> muteOffData)
        {
            // Mute before write.
            WriteDspRegisterThread(ucMuteOnAddress, muteOnData);

            // ConcurrentDictionary enumeration has no guaranteed order, so registers in one map
            // can be written in any sequence.
            foreach (var data in dspRegisterMap)
            {
                WriteDspRegisterThread(data.Key, data.Value);
            }
            // Unmute after write.
            WriteDspRegisterThread(ucMuteOffAddress, muteOffData);
            WriteDisplayThread(0, GetDisplayTextUsingIsModified());
        }

        public void WriteDspRegistersThread(ConcurrentDictionary<ushort, List<byte>> dspRegisterMap)
        {
            // Same sequence as the muted overload, without the mute writes around the registers.
            foreach (var data in dspRegisterMap)
            {
                WriteDspRegisterThread(data.Key, data.Value);
            }

            WriteDisplayThread(0, GetDisplayTextUsingIsModified());
        }

        public void WriteSpeakerProgram(ConcurrentDictionary<ushort, List<byte>> dspRegisterMap, int channelNumber)
        {
            // Unlike WriteDspRegisters, this builds a task group (mute, one task per register,
            // unmute) and shows it in a modal ProgressWindow. It blocks the calling thread until
            // the window closes, and then the display is rewritten on that same thread.
            if (channelNumber < 1) return;
            #region UpdateSpeakerProgramTasks

            var masterTaskGroup16 = new UpdateTaskGroup("Update Speaker Program");

            // The mute-on write uses the address for channelNumber, so this task is placed first
            // and unmute last, around every register task.
            ushort memoryAddress = (ushort)_ucMuteOn.MuteObject.ChannelAddress[channelNumber - 1];
            List<byte> dspparametersData = DataManager.ConvertHextoBytes(_ucMuteOn.MuteObject.Data);
            var muteOnWorkPacket = CreateWorkPacket(DeviceCommand.WriteDSPRegisters, memoryAddress, dspparametersData);
            var muteSPU = new UpdateTask("Mute Channel", "Mute channel before writing", muteOnWorkPacket,
                                         ExecuteWrite) { OnError = () => EventBroker.Publish(new OperationFailedEvent { FailureMessage = "An error occurred while writing to amplifier.  If this error persists, please contact customer support." }, this) };
            masterTaskGroup16.Add(muteSPU);

            foreach (var data in dspRegisterMap)
            {
                RennedorWorkPacket updateSpeakerProg = CreateWorkPacket(DeviceCommand.WriteDSPRegisters, data.Key,
                                                                   data.Value);
                var updateSpkProgTask = new UpdateTask("Update Speaker Program", "Speaker Program write complete.",
                                                       updateSpeakerProg, ExecuteWrite) { OnError = () => EventBroker.Publish(new OperationFailedEvent { FailureMessage = "An error occurred while writing to amplifier.  If this error persists, please contact customer support." }, this) };

                masterTaskGroup16.Add(updateSpkProgTask);
            }

            memoryAddress = (ushort)_ucMuteOff.MuteObject.ChannelAddress[channelNumber - 1];
            dspparametersData = DataManager.ConvertHextoBytes(_ucMuteOff.MuteObject.Data);

            var muteOffWorkPacket = CreateWorkPacket(DeviceCommand.WriteDSPRegisters, memoryAddress, dspparametersData);
            var unMuteSPU = new UpdateTask("Unmute Channel", "Unmute channel before writing", muteOffWorkPacket,
                                           ExecuteWrite) { OnSuccess = () => { }, OnError = () => EventBroker.Publish(new OperationFailedEvent { FailureMessage = "An error occurred while writing to amplifier.  If this error persists, please contact customer support." }, this) };

            masterTaskGroup16.Add(unMuteSPU);
            var firmwareProgress = new UpdateTaskGroupProgress(masterTaskGroup16);

            var coreForm = new ProgressWindow(firmwareProgress);
            coreForm.ShowDialog();

            WriteDisplayThread(0, GetDisplayTextUsingIsModified());
            #endregion
        }

        /// <summary>
        /// Write Commands
        /// </summary>
        /// <param name="p"></param>
        /// <param name="expectedResponses"></param>
        private void WriteDevice(RennedorWorkPacket p, List<DeviceResponse> expectedResponses)
        {
            // Starts the write on a new thread and returns at once; the reply header and data land
            // in locals that nothing reads.
            RennedorPacketHeader header = null;
            List<byte> response = null;
            new Thread(() => _protocolManager.WriteDeviceAndReadResponse(p, expectedResponses, ref header, ref response)).Start();
        }

        private void WriteDspRegisterAndUpdateDisplay(ushort memoryAddress, List<byte> dspParametersData,
                                                      string displayText)
        {
            // The display text is computed by the caller before the thread starts, so it reflects
            // state at call time, not after the write.
            var thread = new Thread(() => WriteDspRegisterAndUpdateDisplayThread(memoryAddress, dspParametersData, displayText));

            thread.Start();
        }

        private void WriteDspRegisterAndUpdateDisplayThread(ushort memoryAddress, List<byte> dspParametersData,
                                                      string displayText)
        {
            // Register first, then the display, each waiting for its own reply.
            WriteDspRegisterThread(memoryAddress, dspParametersData);
            WriteDisplayThread(0, displayText);
        }
        #endregion

        #region Event Raising

        #region Public return values

        /// <summary>
        /// Event notifying of when status message events are fired.
        /// </summary>
        public event StatusMessageEventHandler StatusMessage
        {
            // Forwards subscriptions to the private event that NotifyStatusMessage raises.
            add { _StatusMessage += value; }
            remove { _StatusMessage -= value; }
        }

        #endregion
        /// <summary>
        /// Event raised when a status message is reported
        /// </summary>
        private event StatusMessageEventHandler _StatusMessage;

        private void NotifyStatusMessage(string message)
        {
            // Handlers run on the calling thread, which for many operations here is a background
            // thread started by this class.
            if (_StatusMessage != null)
                _StatusMessage(this, new StatusMessageEventArg(message));
        }
        #endregion

        #region Properties

        /// <summary>
        /// Configuration object that applies XML to the channels and builds it back; it is created
        /// once in the constructor.
        /// </summary>
        public RennedorConfiguration RennedorConfig { get; private set; }

        public string Name { get; internal set; }

        public System.Version ConfigXmlVersion { get; internal set; }

        public bool IsValid { get; internal set; }

        /// <summary>
        /// Replaced only when ConfigureAmplifier receives a non-null device; the protocol manager's
        /// Device is set at the same time.
        /// </summary>
        public IUSBDevice Device { get; private set; }

        /// <summary>
        /// Firmware version text from the last ConfigureAmplifier; null when that read failed.
        /// </summary>
        public string Version { get; internal set; }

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

        public bool Is8ChannelAmp
        {
            get
            {
                return _is8ChannelAmp;
            }
            internal set
            {
                // An unchanged value returns early; otherwise the flag is copied to all eight
                // channels so their display strings follow it.
                if (_is8ChannelAmp == value)
                    return;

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
        #endregion

        #region -  Public Overrides  -
        public override string ToString()
        {
            // Returns Name as is, so the result is null if Name was never set.
            return Name;
        }
        #endregion
    }
}
