namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Override type for event, if they need to use a different prefab than normal for themselved.
	/// </summary>
	public enum EventPrefabOverrideType
	{
		/// <summary>
		/// Normal vehicle, based on distance.
		/// </summary>
		NormalVehicle = 0,
		/// <summary>
		/// The big vehicle, same as vans but twice as big.
		/// </summary>
		BigVehicle = 1,
		/// <summary>
		/// Special types of obstacles or gates.
		/// </summary>
		None = 2,
	}
}
