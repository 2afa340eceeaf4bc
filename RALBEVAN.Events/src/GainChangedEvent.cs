/*
 * Immutable event reporting which channel number had its gain changed.
 */
namespace RALBEVAN.Events
{
  public class GainChangedEvent
  {
    public GainChangedEvent(int channelNumber)
    {
      ChannelNumber = channelNumber;
    }

    public int ChannelNumber { get; private set; }
  }
}
