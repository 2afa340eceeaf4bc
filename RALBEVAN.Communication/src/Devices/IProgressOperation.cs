using System;

namespace RALBEVAN.Framework
{
    /// <summary>
    /// A long operation shown by a progress window: Start begins it, Complete is raised once it has
    /// ended, and CancelAsync only requests that it stop.
    /// </summary>
    public interface IProgressOperation
    {
        event EventHandler Complete;
        void Start();
        void CancelAsync();
    }
}
