namespace Saxon.Hej.s9api
{
    using System.Collections.Generic;
    using Saxon.Hej.@event;
    using Saxon.Hej.serialize;

    /// <summary>A Destination that keeps the list of actions to run when it is closed.</summary>
    public abstract class AbstractDestination : Destination
    {
        private readonly List<Action> closeListeners = new List<Action>();
        private bool closed;

        public abstract Receiver getReceiver(PipelineConfiguration pipe, SerializationProperties @params);

        public abstract void close();

        public void onClose(Action listener)
        {
            closeListeners.Add(listener);
        }

        /// <summary>Closes the destination, then runs the registered actions in order; a second call does nothing.</summary>
        public void closeAndNotify()
        {
            if (closed)
            {
                return;
            }
            closed = true;
            close();
            foreach (Action listener in closeListeners)
            {
                listener();
            }
        }
    }
}
