using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Unlocks a drone, or adds a star to it when it is already owned.
	/// </summary>
	public class DroneReward : Reward
	{
		public string Drone_id = string.Empty;

		[JsonFx.Json.JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public DroneTemplate Drone
		{
			get { return GetDb<GameConfig>().GetDroneDatabaseById(Drone_id); }
		}

		public DroneReward() {}
		public DroneReward(RakshaRoot root) : base(root) {}
	}
}
