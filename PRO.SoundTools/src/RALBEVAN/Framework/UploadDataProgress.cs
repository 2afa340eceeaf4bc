using System;

namespace RALBEVAN.Framework
{
    /// <summary>
    /// Runs an upload action the way SimpleProgress runs its action.
    /// </summary>
    public class UploadDataProgress : SimpleProgress
    {
        public UploadDataProgress(Action action) : base(action)
        {
        }
    }
}
