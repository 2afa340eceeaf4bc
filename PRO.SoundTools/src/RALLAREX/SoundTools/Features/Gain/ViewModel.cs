/*
 * Wraps one channel's gain for binding: reads pass through to the ChannelGain, and a changed value
 * is written back, signalled as "Gain" and published as a GainChangedEvent with the channel index.
 */
using System;
using RALBEVAN.Events;
using RALLAREX.SoundTools.Model;
using RALBEVAN.Framework;

namespace RALLAREX.SoundTools.Features.Gain {
   public class ViewModel : ViewModelBase, IEventTarget {
      public event Action Disposed = ()=>{};
      ChannelGain mChannelgain;

      public ViewModel(ChannelGain chanGain) {
         mChannelgain = chanGain;
      }

      public int ChannelNumber {
         get {
            return mChannelgain.ChannelIndex;
         }
      }
      public double Gain {
         get {
            return mChannelgain.DB;
         }
         set {
            // An equal value returns early, so neither a signal nor an event is raised.
            if (value == mChannelgain.DB)
               return;
            mChannelgain.DB = value;
            Signal("Gain");
            EventBroker.Publish(new GainChangedEvent(ChannelNumber), this);
         }
      }
   }
}
