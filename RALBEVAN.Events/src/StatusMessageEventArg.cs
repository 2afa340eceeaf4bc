/*
 * Event arguments carrying a single status message string, fixed at construction.
 */
using System;

namespace RALBEVAN.Events
{
  public class StatusMessageEventArg : EventArgs
  {
    public StatusMessageEventArg(string statusMessage)
    {
      StatusMessage = statusMessage;
    }

    public string StatusMessage { get; private set; }
  }
}
