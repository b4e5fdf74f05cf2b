/*
 * Returns the product of two 64-bit integers; overflow follows the build's checked setting.
 */
namespace DLV40_USER_USB
{
    public class MultiplyClass
    {
        public static long Muliply(long i, long j)
        {
            return i * j;
        }
    }
}
