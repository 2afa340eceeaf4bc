using System;

namespace RALLAREX.SoundTools.Model
{

    /// <summary>
    /// Handler for a delay change that also passes the affected channel number.
    /// </summary>
    public delegate void ChannelDelayChangedEventHandler(object sender, System.EventArgs e, int channelNumber);
}
