/*
 * Two classes with identical fields: a gain channel number, a decibel value and a ChannelGain.
 */
using PRO.SoundTools.Model;

namespace PRO.SoundTools.Events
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
