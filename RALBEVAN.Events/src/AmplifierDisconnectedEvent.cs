/*
 * Data-free event whose publication alone signals that the amplifier disconnected.
 */
namespace RALBEVAN.Events
{
  public class AmplifierDisconnectedEvent
  {
  }
}
