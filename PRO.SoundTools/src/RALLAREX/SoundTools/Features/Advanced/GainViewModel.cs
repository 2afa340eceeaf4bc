/*
 * Wraps a Gain.ViewModel for one channel and forwards ChannelNumber and Gain to it. A gain change,
 * whether set here or arriving through EventBroker as a GainChangedEvent for the same channel,
 * raises a "Gain" change signal and then invokes OnDataChanged. OnDataChanged therefore has to be
 * assigned before either kind of change can happen.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using RALBEVAN.Events;
using RALBEVAN.Framework;

namespace RALLAREX.SoundTools.Features.Advanced
{

    public class GainViewModel : ViewModelBase
    {
        private readonly Gain.ViewModel _viewModel;

        private Action _OnDataChanged;


        public GainViewModel(Gain.ViewModel viewModel)
        {
            _viewModel = viewModel;
            // The subscription is made once, at construction, and OnGainChanged drops events for
            // other channels.
            EventBroker.AsObservable<GainChangedEvent>().Do(OnGainChanged).Subscribe();
        }
        private void OnGainChanged(GainChangedEvent gainChangedEvent)
        {
            if (gainChangedEvent.ChannelNumber != ChannelNumber) { return; }
            NotifyGainChanged();
        }

        public int ChannelNumber { get { return _viewModel.ChannelNumber; } }
        public Action OnDataChanged
        {
            get { return _OnDataChanged; }
            set { _OnDataChanged = value; }
        }

        public double Gain
        {
            get { return _viewModel.Gain; }
            set
            {
                // Assigning the current value returns early, so it raises no signal and no
                // callback.
                if (value == _viewModel.Gain) { return; }
                _viewModel.Gain = value;
                NotifyGainChanged();
            }
        }

        private void NotifyGainChanged()
        {
            Signal("Gain");
            OnDataChanged();
        }

    }
}
