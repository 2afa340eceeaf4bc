/*
 * Process-wide publish/subscribe hub where all publishers and subscribers share one static Rx
 * subject, and each subscriber picks messages by runtime type.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace RALBEVAN.Events
{
  public class EventBroker
  {
    /// <summary>
    /// A Subject delivers only to current subscribers, so messages published before a subscription
    /// are not replayed.
    /// </summary>
    private static readonly Subject<object> MessageSubject = new Subject<object>();

    public static void Publish<T>( T message, IEventTarget publishedBy )
    {
      MessageSubject.OnNext( message );
    }

    public static IObservable<T> AsObservable<T>()
    {
      return MessageSubject
        .Where( m => m is T )
        .Select( m => (T)m );
    }

    public static void Cleanup()
    {
    }
  }
}
