using System;
using System.Collections.Generic;
using System.Threading;
using RALBEVAN.Framework;

namespace RALBEVAN.Devices
{
    /// <summary>
    /// One step of an update: the action sends the packet and returns the reply header, null when
    /// none came. A WriteSuccess reply is a success and runs OnSuccess; anything else runs OnError.
    /// </summary>
    public class UpdateTask
    {
        private readonly RennedorWorkPacket _packet;
        private readonly Func<RennedorWorkPacket, RennedorPacketHeader> _action;

        public UpdateTask(string name, string description, RennedorWorkPacket packet,
                          Func<RennedorWorkPacket, RennedorPacketHeader> action)
        {
            Name = name;
            Description = description;
            _packet = packet;
            _action = action;
        }

        public string Name { get; private set; }

        public string Description { get; private set; }

        public Action OnSuccess { get; set; }

        public Action OnError { get; set; }

        internal bool Run()
        {
            var header = _action(_packet);
            var succeeded = header != null && header.Command == DeviceCommand.WriteSuccess;
            var then = succeeded ? OnSuccess : OnError;
            if (then != null)
            {
                then();
            }
            return succeeded;
        }
    }

    /// <summary>
    /// Holds tasks in the order they were added; UpdateTaskGroupProgress runs them.
    /// </summary>
    public class UpdateTaskGroup
    {
        internal readonly List<UpdateTask> Tasks = new List<UpdateTask>();

        public UpdateTaskGroup(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public void Add(UpdateTask task)
        {
            Tasks.Add(task);
        }
    }

    /// <summary>
    /// Start runs the group's tasks in order on a worker thread and stops after the first failure
    /// or once CancelAsync was called. Complete is then raised, through the synchronization
    /// context of the thread that called Start when it has one (a window's dispatcher).
    /// </summary>
    public class UpdateTaskGroupProgress : IProgressOperation
    {
        private readonly UpdateTaskGroup _group;
        private volatile bool _cancelled;

        public UpdateTaskGroupProgress(UpdateTaskGroup group)
        {
            _group = group;
        }

        public event EventHandler Complete = delegate { };

        public void Start()
        {
            var context = SynchronizationContext.Current;
            new Thread(() =>
            {
                foreach (var task in _group.Tasks)
                {
                    if (_cancelled || !task.Run())
                    {
                        break;
                    }
                }
                if (context != null)
                {
                    context.Post(s => Complete(this, EventArgs.Empty), null);
                }
                else
                {
                    Complete(this, EventArgs.Empty);
                }
            }) { IsBackground = true }.Start();
        }

        public void CancelAsync()
        {
            _cancelled = true;
        }
    }
}
