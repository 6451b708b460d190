// Stands in for the MCSharp runtime library: every object runs in this one process.
using System;
using System.Collections;

namespace MCSharp
{
    /// <summary>
    /// A channel of its owner: the queue holds its messages, and Send runs the owner's method that
    /// queues one.
    /// </summary>
    [Serializable]
    public class channel : Queue
    {
        private object owner;
        private string method;

        public channel(object owner, int id, string method)
        {
            this.owner = owner;
            this.method = method;
        }

        public void Send(object[] args)
        {
            owner.GetType().GetMethod(method).Invoke(owner, args);
        }
    }
}
