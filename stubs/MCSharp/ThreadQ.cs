// Stands in for the MCSharp runtime library: every object runs in this one process.
using System.Threading;

namespace MCSharp
{
    /// <summary>
    /// The threads parked on one handler, woken first in, first out. Callers hold the Monitor of
    /// the lock given to yield whenever they call yield or wakeup.
    /// </summary>
    public class ThreadQ
    {
        private long next;    // tickets handed to parked threads
        private long served;  // tickets that wakeup has picked
        private object monitor;

        public bool empty
        {
            get { return served == next; }
        }

        public void yield(object monitor)
        {
            long ticket = next++;
            this.monitor = monitor;
            while (ticket >= served)
                Monitor.Wait(monitor);
        }

        public void wakeup()
        {
            if (empty)
                return;
            served++;
            Monitor.PulseAll(monitor);
        }
    }
}
