namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Conditions a mission can be tagged with.
	/// </summary>
	public enum MissionTagType
	{
		/// <summary>
		/// Groups start at 1, 20, 50, 100 and 150, so a new tag can join its group without shifting
		/// others.
		/// </summary>
		NA = 0,
		//Health
		LowHealth = 1,
		HighHealth = 2,
		//Pickups and drones
		UsingBoost = 20,
		UsingMagnet = 21,
		UsingDoubleFire = 22,
		NoDroneActive = 23,
		OneDroneActive = 24,
		TwoDroneActive = 25,
		//Transformations
		InTransformation = 50,
		InTransformation01 = 51,
		InTransformation02 = 52,
		InTransformation03 = 53,
		InTransformation04 = 54,
		InTransformation05 = 55,
		InTransformation06 = 56,
		InTransformation07 = 57,
		InTransformation08 = 58,
		InTransformation09 = 59,
		InTransformation10 = 60,
		//Zones
		InDesertZone = 100,
		InSuburbsZone = 101,
		InHighwayZone = 102,
		//Lanes
		InLane01 = 150,
		InLane02 = 151,
		InLane03 = 152,
		InLane04 = 153,
		InLane05 = 154,
	}
}
