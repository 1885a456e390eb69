/*
 * Supplies a monotonic time and a boot time, both as long.
 */
namespace com.torvinex.pangolin.time
{
	public interface ISystemTimeProvider
	{
		long GetMonotonicTime();
		long GetBootTime();
	}
}
