// Stands in for the MCSharp runtime library: every object runs in this one process.
using System;

namespace MCSharp
{
    /// <summary>
    /// A handler of its owner: Get runs the owner's method that waits for and takes a message.
    /// </summary>
    [Serializable]
    public class handler
    {
        private object owner;
        private string method;

        public handler(object owner, int id, string method)
        {
            this.owner = owner;
            this.method = method;
        }

        public object Get(object[] args)
        {
            return owner.GetType().GetMethod(method).Invoke(owner, args);
        }
    }
}
