/*
 * Presents two channel gains as a pair. Each Gain setter ignores an unchanged value; otherwise it
 * writes the value to its RallarexChannelGain, signals the property name and publishes a
 * GainChangedEvent carrying that channel's index. The RallarexChannelGain DB setter also publishes
 * GainEvent and GainReadEvent, so one change here produces three broker events.
 */
using System;
using RALBEVAN.Framework;
using RALBEVAN.Events;
using RALLAREX.SoundTools.Model;

namespace RALLAREX.SoundTools.Features.GainStereo
{
    public class ViewModel : ViewModelBase, IEventTarget
    {
        private RallarexChannelGain mChannelgain1;
        private RallarexChannelGain mChannelgain2;

        /// <summary>
        /// Starts with an empty handler, so the event is non-null even with no subscribers.
        /// </summary>
        public event Action Disposed = () => { };

        public ViewModel(RallarexChannelGain chanGain1, RallarexChannelGain chanGain2)
        {
            this.mChannelgain1 = chanGain1;
            this.mChannelgain2 = chanGain2;
        }

        public int ChannelNumber1 { get { return this.mChannelgain1.ChannelIndex; } }
        public int ChannelNumber2 { get { return this.mChannelgain2.ChannelIndex; } }

        public double Gain1
        {
            get { return this.mChannelgain1.DB; }
            set
            {
                if (value == this.mChannelgain1.DB) { return; }
                this.mChannelgain1.DB = value;
                Signal("Gain1");
                EventBroker.Publish(new GainChangedEvent(this.ChannelNumber1), this);
            }
        }

        public double Gain2
        {
            get { return this.mChannelgain2.DB; }
            set
            {
                if (value == this.mChannelgain2.DB) { return; }
                this.mChannelgain2.DB = value;
                Signal("Gain2");
                EventBroker.Publish(new GainChangedEvent(this.ChannelNumber2), this);
            }
        }
    }
}
