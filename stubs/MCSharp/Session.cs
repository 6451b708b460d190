// Stands in for the MCSharp runtime library: every object runs in this one process.
namespace MCSharp
{
    public static class Session
    {
        /// <summary>
        /// A session in one process has no cluster to join, so it starts at once.
        /// </summary>
        public static bool Init(string[] args)
        {
            return true;
        }

        /// <summary>
        /// Nothing is left to release when the session's objects all lived in this process.
        /// </summary>
        public static void FinalizeIt()
        {
        }
    }
}
