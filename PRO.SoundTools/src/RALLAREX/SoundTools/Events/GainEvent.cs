/*
 * Two field-only message types, each carrying a channel number, a dB value and a ChannelGain.
 */
using RALLAREX.SoundTools.Model;

namespace RALLAREX.SoundTools.Events
{
    public class GainEvent
    {
        public int GainChannel;
        public double DB;
        public ChannelGain Gain;
    }

    public class GainReadEvent
    {
        public int GainChannel;
        public double DB;
        public ChannelGain Gain;
    }
}
