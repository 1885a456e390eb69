namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Types of upgrades that can exist.
	/// </summary>
	public enum UpgradeType
	{
		//Vehicle Upgrade Slots
		MainWeapon1 = 0,
		MainWeapon2 = 1,
		Buff = 2,
		Armor = 3,
		SideWeapon1 = 4,
		SideWeapon2 = 5,
		SideWeapon3 = 6,
		//Pickup Upgrade Slots
		Pickup1 = 7,
		Pickup2 = 8,
		Pickup3 = 9,
		Pickup4 = 10,
		Pickup5 = 11,
		Pickup6 = 12,
		Pickup7 = 13,
		Pickup8 = 14,
		Pickup9 = 15,
		Pickup10 = 16,
		Pickup11 = 17,
		Pickup12 = 18,
		Pickup13 = 19,
		Pickup14 = 20,
		Pickup15 = 21,
		//Transformation Upgrade Slots
		Transformation1 = 30,
		Transformation2 = 31,
		Transformation3 = 32,
		Transformation4 = 33,
		Transformation5 = 34,
		Transformation6 = 35,
		Transformation7 = 36,
		Transformation8 = 37,
		Transformation9 = 38,
		//Undefined
		None = 1000
	}
}
