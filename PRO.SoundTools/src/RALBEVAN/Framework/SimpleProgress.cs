using System;
using System.ComponentModel;

namespace RALBEVAN.Framework
{
    /// <summary>
    /// Runs an action on a background worker. Complete is raised after the action has run, on the
    /// thread that called Start (the dispatcher, when a window starts it).
    /// </summary>
    public class SimpleProgress : IProgressOperation
    {
        private readonly BackgroundWorker _Worker = new BackgroundWorker { WorkerSupportsCancellation = true };

        public SimpleProgress(Action action)
        {
            _Worker.DoWork += (sender, e) => action();
            _Worker.RunWorkerCompleted += (sender, e) =>
            {
                if (Complete != null)
                {
                    Complete(this, EventArgs.Empty);
                }
            };
        }

        public event EventHandler Complete;

        public void Start()
        {
            _Worker.RunWorkerAsync();
        }

        public void CancelAsync()
        {
            _Worker.CancelAsync();
        }
    }
}
