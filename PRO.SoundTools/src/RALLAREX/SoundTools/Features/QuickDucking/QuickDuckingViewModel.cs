/*
 * Relays gain changes for one channel. The constructor subscribes to the broker's GainChangedEvent
 * stream. Each event whose ChannelNumber matches this model's raises a "Gain" signal and then
 * calls OnDataChanged, while events for other channels are dropped. The channel is fixed at
 * construction, and the ViewModel reference is only stored.
 */
using RALBEVAN.Framework;
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using RALBEVAN.Events;

namespace RALLAREX.SoundTools.Features.QuickDucking
{
    public class QuickDuckingViewModel : ViewModelBase
    {
        #region Constructors
        readonly ViewModel _viewModel;
        private int _channelNumber;
        #endregion Constructors

        public QuickDuckingViewModel(ViewModel viewModel, int ChannelNumber)
        {
            _viewModel = viewModel;
            _channelNumber = ChannelNumber;


            // Subscribe to event
            EventBroker.AsObservable<GainChangedEvent>()
                .Do(OnGainChanged)
                .Subscribe();

        }


        // Handler for event
        void OnGainChanged(GainChangedEvent gainChangedEvent)
        {
            // check the channel number
            if (gainChangedEvent.ChannelNumber != ChannelNumber)
                return;           // ignore events for other channels

                NotifyGainChanged();
        }






        #region Properties

        public int ChannelNumber
        {
            get { return _channelNumber;}
        }

        public Action OnDataChanged { get; set; }
        #endregion Properties

        #region Methods
        private void NotifyGainChanged()
        {
            Signal("Gain");
            // OnDataChanged is called without a null check, so it must be assigned before a
            // matching event arrives.
            OnDataChanged();
        }
        #endregion
    }
}
