/*
 * Holds a channel number for bass management and listens on EventBroker for GainChangedEvent. An
 * event whose channel matches raises a "Gain" change signal and then calls OnDataChanged.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using RALBEVAN.Events;
using RALBEVAN.Framework;

namespace RALLAREX.SoundTools.Features.BassManagement
{

    public class BassManagmentChanViewModel : ViewModelBase
    {
        private readonly ViewModel _viewModel;
        private int _channelNumber;
        private Action _OnDataChanged;

        public BassManagmentChanViewModel(ViewModel viewModel, int ChannelNumber)
        {
            _viewModel = viewModel;
            _channelNumber = ChannelNumber;
            // The subscription starts in the constructor and compares each event's channel against
            // the stored number.
            EventBroker.AsObservable<GainChangedEvent>().Do(OnGainChanged).Subscribe();
        }
        private void OnGainChanged(GainChangedEvent gainChangedEvent)
        {
            if (gainChangedEvent.ChannelNumber != ChannelNumber) { return; }
            NotifyGainChanged();
        }
        public int ChannelNumber { get { return _channelNumber; } }
        public Action OnDataChanged
        {
            get { return _OnDataChanged; }
            set { _OnDataChanged = value; }
        }

        private void NotifyGainChanged()
        {
            Signal("Gain");
            // OnDataChanged is called without a null check, so it must be set before a matching
            // event arrives.
            OnDataChanged();
        }

    }
}
