/*
 * Interface that EventBroker.Publish takes as the publisher, exposing a parameterless Disposed
 * event.
 */
using System;

namespace RALBEVAN.Events
{
  public interface IEventTarget
  {
    event Action Disposed;
  }
}
