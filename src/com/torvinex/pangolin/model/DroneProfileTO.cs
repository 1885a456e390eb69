using com.torvinex.pangolin.config;
using raksha;

namespace com.torvinex.pangolin.model
{
	/// <summary>
	/// An owned drone: the drone template id, the upgrades unlocked on it and its star rank.
	/// </summary>
	public class DroneProfileTO : ProtoItem
	{
		public string Template;
		public UpgradeItem[] Upgrades = new UpgradeItem[0];
		public int Stars;
	}
}
