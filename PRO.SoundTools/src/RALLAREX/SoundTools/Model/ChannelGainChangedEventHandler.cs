/*
 * Handler signature for gain changes, adding the affected channel number after sender and
 * EventArgs.
 */
using System;

namespace RALLAREX.SoundTools.Model
{
    public delegate void ChannelGainChangedEventHandler(object sender, System.EventArgs e, int channelNumber);
}
