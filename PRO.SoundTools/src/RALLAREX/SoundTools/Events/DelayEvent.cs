/*
 * Delay message that ChannelDelay.MS publishes with a channel index and milliseconds, leaving
 * Delay unset.
 */
namespace RALLAREX.SoundTools.Events
{
    public class DelayEvent
    {
        public int DelayChannel;
        public double MS;
        public Model.ChannelDelay Delay;
    }
}
