using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// A test of a stat in a scope against Amount (PlayerStats.CheckCondition).
	/// </summary>
	public class StatCondition : RakshaItem
	{
		public StatType Stat = StatType.None;

		public StatScopeType Scope;

		public EqualityType Test;

		public long Amount;

		public StatCondition() {}
		public StatCondition(RakshaRoot root) : base(root) {}
	}
}
