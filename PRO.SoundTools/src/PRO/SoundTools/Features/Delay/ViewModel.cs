/*
 * Presents one channel's delay for binding: reads pass through to the wrapped ChannelDelay, and
 * writing a new Delay stores it, calls Signal, then publishes a DelayChangedEvent for that
 * channel.
 */
using System;
using RALBEVAN.Framework;
using RALLAREX.SoundTools.Model;


namespace RALLAREX.SoundTools.Features.Delay
{
    public class ViewModel : ViewModelBase, RALBEVAN.Events.IEventTarget
    {
        ChannelDelay mChanneldelay;
        /// <summary>
        /// Starts with an empty handler, so invoking it needs no null check.
        /// </summary>
        public event Action Disposed = () => { };
        public ViewModel(ChannelDelay chanDelay)
        {
            mChanneldelay = chanDelay;
        }
        public int ChannelNumber
        {
            get { return mChanneldelay.ChannelIndex; }
        }
        public double Delay
        {
            get
            {
                return mChanneldelay.MS;
            }
            set
            {
                // Re-setting an equal value returns here, so it neither signals nor publishes.
                if (value == mChanneldelay.MS)
                    return;
                mChanneldelay.MS = value;
                Signal("Delay");
                RALBEVAN.Events.EventBroker.Publish(new RALBEVAN.Events.DelayChangedEvent(ChannelNumber), this);
            }
        }
        public double MaxDelay { get { return mChanneldelay.MaxMilliseconds; } }
    }
}
