/*
 * Event carrying a settable flag telling whether the amplifier was modified.
 */
namespace RALBEVAN.Events
{
  public class AmplifierModifiedEvent
  {
    public virtual bool AmplifierModified {get; set;}
  }  
}
