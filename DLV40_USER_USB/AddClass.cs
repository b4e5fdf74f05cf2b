/*
 * Returns the sum of two 64-bit integers; overflow follows the build's checked setting.
 */
namespace DLV40_USER_USB
{
    public class AddClass
    {
        public static long Add(long i, long j)
        {
            return i + j;
        } 
    }
}
