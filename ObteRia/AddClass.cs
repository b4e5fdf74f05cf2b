/*
 * Adds two longs and returns the sum, which by default wraps on overflow.
 */
namespace ObteRia
{
    public class AddClass
    {
        public static long Add(long i, long j)
        {
            return i + j;
        }

    }
}
