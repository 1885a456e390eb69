/*
 * One stat's counted amount, as kept in the profile's Stats and DayStats.
 */
using com.torvinex.pangolin.config;
using raksha;

namespace com.torvinex.pangolin.model
{
	public class StatEntryTO : ProtoItem
	{
		public StatType Stat;
		public long Amount;
	}
}
