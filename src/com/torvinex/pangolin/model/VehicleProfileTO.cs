using com.torvinex.pangolin.config;
using raksha;

namespace com.torvinex.pangolin.model
{
	/// <summary>
	/// An owned vehicle: the vehicle template id and the upgrades unlocked on it.
	/// </summary>
	public class VehicleProfileTO : ProtoItem
	{
		public string Template;
		public UpgradeItem[] Upgrades = new UpgradeItem[0];
	}
}
