/*
 * Adapts a Delay.ViewModel for the advanced view by passing through its channel number, maximum
 * delay and delay value. It raises the "Delay" change notification in two cases: when the value is
 * set here, and when a DelayChangedEvent for the same channel arrives through the EventBroker.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using RALLAREX.SoundTools.Features.Delay;
using RALBEVAN.Events;
using RALBEVAN.Framework;

namespace RALLAREX.SoundTools.Features.Advanced
{
    public class DelayViewModel : ViewModelBase
    {
        private readonly Delay.ViewModel _delayViewModel;

        public DelayViewModel(Delay.ViewModel viewModel)            
        {
            _delayViewModel = viewModel;
            // The subscription runs OnDelayChanged for every DelayChangedEvent published while
            // this instance exists.
            EventBroker.AsObservable<DelayChangedEvent>().Do(OnDelayChanged).Subscribe();
        }

        private void OnDelayChanged(DelayChangedEvent delayChangedEvent)
        {
            // Events are broadcast for all channels, so only events for this wrapper's channel
            // refresh the binding.
            if (delayChangedEvent.ChannelNumber != ChannelNumber)
            {
                return;
            }

            NotifyDelayChanged();
        }

        public int ChannelNumber
        {
            get { return _delayViewModel.ChannelNumber; }
        }

        public Visibility IsVisible
        {
            get { return Visibility.Visible; }
        }

        public double MaxDelay
        {
            get { return _delayViewModel.MaxDelay; }
        }

        public double Delay
        {
            get { return _delayViewModel.Delay; }
            set
            {
                // An unchanged value returns early, which skips a redundant write and
                // notification.
                if (value == _delayViewModel.Delay)
                {
                    return;
                }

                _delayViewModel.Delay = value;

                NotifyDelayChanged();
            }
        }

        private void NotifyDelayChanged()
        {
            Signal("Delay");
        }
    }
}
