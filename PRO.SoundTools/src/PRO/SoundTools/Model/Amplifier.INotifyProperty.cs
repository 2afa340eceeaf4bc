/*
 * Exposes the amplifier's pink-noise, per-channel mute and bridge settings as bindable properties
 * and raises PropertyChanged for some of them. The pink-noise and mute setters act only when the
 * value changes. They update the model, start a background register write to the device, then
 * raise PropertyChanged for their own property name. Mute state lives on each channel's Mute
 * object, so the mute getters read through to it. The bridge setters change a pair of channels at
 * once and touch only in-memory flags. FireModifiedEvent publishes the shared modified notice that
 * the device-writing handlers in the other part of the class send after each change.
 */
using System.ComponentModel;
using PRO.SoundTools.Framework;
using PRO.SoundTools.Model;
using RALBEVAN.Events;
namespace PRO.SoundTools.Model
{
    public sealed partial class Amplifier : INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Starts false and is never read back from the device, so it reflects only toggles made
        /// through PinkNoise.
        /// </summary>
        private bool _PinkNoise = false;
        public bool PinkNoise
        {
            get
            {
                return this._PinkNoise;
            }
            set
            {
                // Setting the value it already holds returns at once, with no device write and no
                // notification, so re-binding the same value sends nothing.
                if (value != this._PinkNoise)
                {
                    this._PinkNoise = value;
                    // pinkNoiseToggle starts the device write on its own thread, so
                    // PropertyChanged below can fire before the device has answered.
                    this.pinkNoiseToggle(value);
                    SignalProperty("PinkNoise");
                }
            }
        }

        public bool MuteChannel1
        {
            get
            {
                // A channel with no Mute object reports unmuted instead of throwing.
                if (Channel1.Mute == null)
                {
                    return false;
                }
                return Channel1.Mute.IsMuteOn;
            }
            set
            {
                if (value != Channel1.Mute.IsMuteOn)
                {
                    // The model flag is updated before muteChannel runs, because muteChannel reads
                    // channel.Mute at call time.
                    Channel1.Mute.IsMuteOn = value;
                    // muteChannel sends this channel's Mute.Data to the address its Mute object
                    // gives for the channel's Index. The write and the display refresh run on a
                    // background thread, and then the modified event is published.
                    this.muteChannel(Channel1);
                    SignalProperty("MuteChannel1");
                }
            }
        }

        /// <summary>
        /// Same pattern as MuteChannel1, applied to Channel2; MuteChannel3 to MuteChannel8 repeat
        /// it for their own channels.
        /// </summary>
        public bool MuteChannel2
        {
            get
            {
                if (Channel2.Mute == null)
                {
                    return false;
                }
                return Channel2.Mute.IsMuteOn;
            }
            set
            {
                if (value != Channel2.Mute.IsMuteOn)
                {
                    Channel2.Mute.IsMuteOn = value;
                    this.muteChannel(Channel2);
                    SignalProperty("MuteChannel2");
                }
            }
        }

        public bool MuteChannel3
        {
            get
            {
                if (Channel3.Mute == null)
                {
                    return false;
                }
                return Channel3.Mute.IsMuteOn;
            }
            set
            {
                if (value != Channel3.Mute.IsMuteOn)
                {
                    Channel3.Mute.IsMuteOn = value;
                    this.muteChannel(Channel3);
                    SignalProperty("MuteChannel3");
                }
            }
        }

        public bool MuteChannel4
        {
            get
            {
                if (Channel4.Mute == null)
                {
                    return false;
                }
                return Channel4.Mute.IsMuteOn;
            }
            set
            {
                if (value != Channel4.Mute.IsMuteOn)
                {
                    Channel4.Mute.IsMuteOn = value;
                    this.muteChannel(Channel4);
                    SignalProperty("MuteChannel4");
                }
            }
        }
        public bool MuteChannel5
        {
            get
            {
                if (Channel5.Mute == null)
                {
                    return false;
                }
                return Channel5.Mute.IsMuteOn;
            }
            set
            {
                if (value != Channel5.Mute.IsMuteOn)
                {
                    Channel5.Mute.IsMuteOn = value;
                    this.muteChannel(Channel5);
                    SignalProperty("MuteChannel5");
                }
            }
        }
        public bool MuteChannel6
        {
            get
            {
                if (Channel6.Mute == null)
                {
                    return false;
                }
                return Channel6.Mute.IsMuteOn;
            }
            set
            {
                if (value != Channel6.Mute.IsMuteOn)
                {
                    Channel6.Mute.IsMuteOn = value;
                    this.muteChannel(Channel6);
                    SignalProperty("MuteChannel6");
                }
            }
        }
        public bool MuteChannel7
        {
            get
            {
                if (Channel7.Mute == null)
                {
                    return false;
                }
                return Channel7.Mute.IsMuteOn;
            }
            set
            {
                if (value != Channel7.Mute.IsMuteOn)
                {
                    Channel7.Mute.IsMuteOn = value;
                    this.muteChannel(Channel7);
                    SignalProperty("MuteChannel7");
                }
            }
        }
        public bool MuteChannel8
        {
            get
            {
                if (Channel8.Mute == null)
                {
                    return false;
                }
                return Channel8.Mute.IsMuteOn;
            }
            set
            {
                if (value != Channel8.Mute.IsMuteOn)
                {
                    Channel8.Mute.IsMuteOn = value;
                    this.muteChannel(Channel8);
                    SignalProperty("MuteChannel8");
                }
            }
        }


        /// <summary>
        /// Channels 3 and 4 share one bridge flag: the getter reads channel 3 and the setter writes
        /// both. This raises no PropertyChanged and makes no device write; UpdateBridgeState and
        /// UpdateBridgeStateFlash send the flags later.
        /// </summary>
        public bool BridgedChannel3
        {
            get
            {
                return Channel3.IsBridged;
            }
            set
            {
                Channel3.IsBridged = value;
                Channel4.IsBridged = value;
            }
        }

        /// <summary>
        /// Pairs channels 5 and 6 the same way BridgedChannel3 pairs 3 and 4.
        /// </summary>
        public bool BridgedChannel5
        {
            get
            {
                return Channel5.IsBridged;
            }
            set
            {
                Channel5.IsBridged = value;
                Channel6.IsBridged = value;
            }
        }

        /// <summary>
        /// Pairs channels 7 and 8; reading channel 7 assumes the pair was set together, as this
        /// setter does.
        /// </summary>
        public bool BridgedChannel7
        {
            get
            {
                return Channel7.IsBridged;
            }
            set
            {
                Channel7.IsBridged = value;
                Channel8.IsBridged = value;
            }
        }

        /// <summary>
        /// Publishes on the shared event broker with this amplifier as the sender. It is called
        /// after each channel-change handler and mute write that changes the device.
        /// </summary>
        private void FireModifiedEvent()
        {
            EventBroker.Publish(new AmplifierModifiedEvent { AmplifierModified = true }, this);
        }


        #endregion

        #region INotifyPropertyChanged members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no subscribers nothing is raised; the sender is always this amplifier.
        /// </summary>
        private void SignalProperty(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises one PropertyChanged per name, in the order given; an empty array raises nothing.
        /// </summary>
        private void SignalProperty(params string[] propertyNames)
        {
            foreach (string propertyName in propertyNames)
                SignalProperty(propertyName);
        }
        #endregion
    }
}
