/*
 * Progress event arguments that compute a completion fraction and a byte-count text from the
 * current and maximum values.
 */
using System;

namespace RALBEVAN.Events
{
  public class ProgressEventArg : EventArgs
  {
    private readonly string mTextFormat = "{0} of {1} bytes";

    public ProgressEventArg(double currentValue, double maxValue)
    {
      // For 512 of 1024 this gives 0.5, while a zero maxValue gives infinity or NaN rather than an
      // exception.
      double c = currentValue / maxValue;
      CurrentProgress = c;
      ProgressText = string.Format( mTextFormat, currentValue, maxValue );
    }

    public double CurrentProgress { get; private set; }
    public string ProgressText { get; private set; }
  }
}
