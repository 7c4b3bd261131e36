using System;
using System.Collections.Generic;

namespace DraviBex.SharedLogicBase
{
    /// <summary>
    /// Holds the actions scheduled during a command; the core points every module's caller at one
    /// list and runs it once the command has returned.
    /// </summary>
    public class ScheduledActionCaller
    {
        internal List<Action> Scheduled = new List<Action>();
    }

    public class ScheduledAction
    {
        private readonly ScheduledActionCaller _caller;

        public event Action Action;

        public ScheduledAction(ScheduledActionCaller caller)
        {
            _caller = caller;
        }

        public void Schedule()
        {
            _caller.Scheduled.Add(() => Action?.Invoke());
        }
    }

    public class ScheduledAction<T>
    {
        private readonly ScheduledActionCaller _caller;

        public event Action<T> Action;

        public ScheduledAction(ScheduledActionCaller caller)
        {
            _caller = caller;
        }

        public void Schedule(T value)
        {
            _caller.Scheduled.Add(() => Action?.Invoke(value));
        }
    }
}
