// Stands in for the MCSharp runtime library: every object runs in this one process.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace MCSharp
{
    public static class ThreadManager
    {
        private static int nextProcessor = -1;

        [DllImport("libc")]
        private static extern int sched_setaffinity(int pid, IntPtr size, byte[] mask);

        /// <summary>
        /// Binds the calling thread to the next processor in turn. Where the system refuses, the
        /// thread stays unbound.
        /// </summary>
        public static void SetThreadAffinityMask()
        {
            int cpu = (Interlocked.Increment(ref nextProcessor) & int.MaxValue) % Environment.ProcessorCount;
            byte[] mask = new byte[Environment.ProcessorCount / 8 + 1];
            mask[cpu / 8] = (byte)(1 << (cpu % 8));
            sched_setaffinity(0, (IntPtr)mask.Length, mask);
        }
    }
}
