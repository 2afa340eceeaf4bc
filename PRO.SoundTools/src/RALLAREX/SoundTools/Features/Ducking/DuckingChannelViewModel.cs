/*
 * Per-channel ducking view model that listens for GainChangedEvent on the EventBroker. When an
 * event matches its channel number, it raises "Gain" and then invokes the OnDataChanged callback.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using RALBEVAN.Events;
using RALBEVAN.Framework;

namespace RALLAREX.SoundTools.Features.Ducking
{
    public class DuckingChannelViewModel : ViewModelBase
	{
		private readonly ViewModel _viewModel;

        int _channelNumber;        

		public DuckingChannelViewModel(ViewModel viewModel, int ChannelNumber)
		{
            _viewModel = viewModel;
            _channelNumber = ChannelNumber;
            EventBroker.AsObservable<GainChangedEvent>().Do(OnGainChanged).Subscribe();
		}

        private void OnGainChanged(GainChangedEvent gainChangedEvent)
        {
            if (gainChangedEvent.ChannelNumber != ChannelNumber)
            {
                return;
            }

            NotifyGainChanged();
        }

        public int ChannelNumber
        {
            get { return _channelNumber; }
        }

        /// <summary>
        /// Must be assigned before a matching gain event arrives, because NotifyGainChanged calls
        /// it directly.
        /// </summary>
        public Action OnDataChanged { get; set; }


        private void NotifyGainChanged()
        {
            Signal("Gain");
            OnDataChanged();
        }
 
    }
}
