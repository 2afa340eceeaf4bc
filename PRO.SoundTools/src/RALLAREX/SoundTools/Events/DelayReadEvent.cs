/*
 * Holds the same fields as DelayEvent; ChannelDelay.MS publishes it right after DelayEvent.
 */
namespace RALLAREX.SoundTools.Events
{
    public class DelayReadEvent
    {
        public int DelayChannel;
        public double MS;
        public Model.ChannelDelay Delay;
    }
}
