/*
 * Holds the display title for one audio channel's bass mix, built from the channel's index.
 */
using System;
using RALBEVAN.Framework;
using RALLAREX.SoundTools.Model;

namespace RALLAREX.SoundTools.Features.BassManagement
{
    public class ViewModel : ViewModelBase
    {
        readonly string _Title;
        readonly AudioChannel _Channel;

        public string Title
        {
            get { return _Title; }
        }

        public ViewModel(AudioChannel channel)
        {
            // A null channel leaves both the channel and the Title unset.
            if (channel == null)
            {
                return;
            }

            _Channel = channel;

            _Title = string.Format("OUTPUT {0} BASS MIX", _Channel.Index);
        }

        public void OnViewLoaded()
        {
        }
    }
}
