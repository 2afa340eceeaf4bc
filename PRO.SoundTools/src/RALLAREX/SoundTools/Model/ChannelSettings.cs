/*
 * Handler signature for compensation changes, passing the channel number as a third argument.
 */
using System;

namespace RALLAREX.SoundTools.Model
{
    public delegate void CompensationChangedEventHandler(object sender, System.EventArgs e, int channelNumber);
}
