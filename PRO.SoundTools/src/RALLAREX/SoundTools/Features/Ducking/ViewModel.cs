/*
 * View model for one audio channel's ducking panel; it keeps the channel and builds a title from
 * the channel's index.
 */
using System;
using RALLAREX.SoundTools.Model;
using RALBEVAN.Framework;

namespace RALLAREX.SoundTools.Features.Ducking
{
    public class ViewModel : ViewModelBase
    {
        private readonly string _Title;
        private readonly AudioChannel _Channel;        
        public string Title { get { return _Title; } }   

        public ViewModel(AudioChannel channel)
        {
            // A null channel leaves both the channel and Title null instead of throwing.
            if (channel == null)
            {
               return; 
            } 
            _Channel = channel;

            _Title = string.Format("INPUT {0} DUCKING", _Channel.Index);            
        }

        public void OnViewLoaded()
        {            
        }    
    }    
}
