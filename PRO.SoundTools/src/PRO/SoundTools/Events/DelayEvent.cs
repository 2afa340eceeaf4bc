/*
 * Two field-only payload classes, each carrying a delay channel number, a millisecond value and
 * the ChannelDelay record they belong to.
 */
using PRO.SoundTools.Model;

namespace PRO.SoundTools.Events
{
    public class DelayEvent
    {
        public int DelayChannel;
        public double MS;
        public ChannelDelay Delay;
    }

    public class DelayReadEvent
    {
        public int DelayChannel;
        public double MS;
        public ChannelDelay Delay;
    }
}
