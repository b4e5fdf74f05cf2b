/*
 * Multiplies two longs and returns the product, which by default wraps on overflow.
 */
namespace ObteRia
{
	public class MultiplyClass
	{
		public static long Muliply(long i, long j)
		{
			return i * j;
		}
	}
}
