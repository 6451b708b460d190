// Stands in for the MCSharp runtime library: every object runs in this one process.
namespace MCSharp
{
    public class BitMask
    {
        private int bits;

        public bool match(int mask)
        {
            return (bits & mask) == mask;
        }

        public void set(int mask)
        {
            bits |= mask;
        }

        public void clear(int mask)
        {
            bits &= ~mask;
        }
    }
}
