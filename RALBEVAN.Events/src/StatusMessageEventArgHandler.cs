/*
 * Handler signature for events that pass their sender and a StatusMessageEventArg.
 */
namespace RALBEVAN.Events
{
  public delegate void StatusMessageEventHandler( object sender, StatusMessageEventArg e );
}
