// Stands in for the MCSharp runtime library: every object runs in this one process.
using System.Collections.Generic;

namespace MCSharp
{
    public static class CommExec
    {
        // The session's objects by id; callers take the lock on it themselves.
        public static readonly Dictionary<int, object> Objects = new Dictionary<int, object>();
    }
}
