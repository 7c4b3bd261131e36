using System;
using MessagePack;

namespace DraviBex.SharedLogicBase
{
    [AttributeUsage(AttributeTargets.Method)]
    public class SharedCommandAttribute : Attribute
    {
    }

    public static class SharedLogicSettings
    {
        /// <summary>
        /// Set by the host; the Debug* commands do nothing without it.
        /// </summary>
        public static bool IsDebug;
    }

    public abstract class SharedLogicModule
    {
        protected internal ScheduledActionCaller ScheduledActionCaller = new ScheduledActionCaller();

        /// <summary>
        /// The timestamp of the command being processed, set by the core before each command.
        /// </summary>
        public DateTime CommandTimestamp { get; internal set; }

        public virtual void MakeDefaultState()
        {
        }

        /// <summary>
        /// Modules with a higher priority get their state first.
        /// </summary>
        public virtual int MakeDefaultStatePriority => 0;

        /// <summary>
        /// The state as MessagePack bytes; null for a module without state.
        /// </summary>
        internal virtual byte[] SerializedState
        {
            get { return null; }
            set { }
        }

        /// <summary>
        /// Called by the core once the module's state is set.
        /// </summary>
        internal virtual void Migrate()
        {
        }
    }

    public abstract class SharedLogicModule<TState> : SharedLogicModule where TState : new()
    {
        public TState State { get; protected set; }

        public override void MakeDefaultState()
        {
            State = new TState();
        }

        internal override byte[] SerializedState
        {
            get { return MessagePackSerializer.Serialize(State); }
            set { State = MessagePackSerializer.Deserialize<TState>(value); }
        }
    }
}
