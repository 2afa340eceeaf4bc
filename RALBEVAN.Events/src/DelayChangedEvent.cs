/*
 * Immutable event reporting which channel number had its delay changed.
 */
namespace RALBEVAN.Events
{
  public class DelayChangedEvent
  {
    public DelayChangedEvent(int channelNumber)
    {
      ChannelNumber = channelNumber;
    }

    public int ChannelNumber { get; private set; }
  }
}
