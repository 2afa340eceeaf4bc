/*
 * Event carrying a settable text message describing a failed operation.
 */
namespace RALBEVAN.Events
{
  public class OperationFailedEvent
  {
    public virtual string FailureMessage {get; set;}
  }

}
