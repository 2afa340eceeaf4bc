/*
 * Handler signatures for source-model and speaker-program changes, each passing the channel number
 * after sender and EventArgs.
 */
using System;

namespace RALLAREX.SoundTools.Model
{
    public delegate void SourceModelChangedEventHandler(object sender, System.EventArgs e, int channelNumber);
    public delegate void SpeakerProgramChangedEventHandler(object sender, System.EventArgs e, int channelNumber);
}
