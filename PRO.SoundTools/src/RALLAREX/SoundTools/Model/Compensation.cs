/*
 * Three distinct delegate types share identical sender, EventArgs and channel-number parameters; a
 * delegate instance of one cannot be assigned to another.
 */
using System;

namespace RALLAREX.SoundTools.Model
{
    #region Compensation
    public delegate void CompensationInstaller1ChangedEventHandler(object sender, System.EventArgs e, int channelNumber);
    public delegate void CompensationInstaller2ChangedEventHandler(object sender, System.EventArgs e, int channelNumber);
    public delegate void CompensationInstaller3ChangedEventHandler(object sender, System.EventArgs e, int channelNumber);
    #endregion
}
