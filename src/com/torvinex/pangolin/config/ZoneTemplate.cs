using System.Linq;
using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// A zone of the road (desert, suburbs, highway).
	/// </summary>
	public class ZoneTemplate : RakshaItem
	{
		public string id = string.Empty;

		/// <summary>
		/// The NPC traffic: seconds between vehicle spawns.
		/// </summary>
		public ZoneFaunaTemplate fauna;

		/// <summary>
		/// The NPC vehicles of the zone, one picked at random for each spawn.
		/// </summary>
		public string[] npcVehicles_id = new string[0];

		[JsonFx.Json.JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public VehicleTemplate[] npcVehicles
		{
			get
			{
				GameConfig config = GetDb<GameConfig>();
				return npcVehicles_id.Select(id => config.GetVehicleById(id)).ToArray();
			}
		}

		public ObstacleTemplate[] obstacles = new ObstacleTemplate[0];

		/// <summary>
		/// Seconds between obstacle spawns; 0 for none.
		/// </summary>
		public float obstacleSpawnInterval;

		public PickupTemplate[] pickups = new PickupTemplate[0];

		/// <summary>
		/// Seconds between pickup spawns; 0 for none.
		/// </summary>
		public float pickupSpawnInterval;

		/// <summary>
		/// The road pieces, laid one after the other and again from the first.
		/// </summary>
		public RoadChunkTemplate[] roadChunks = new RoadChunkTemplate[0];

		/// <summary>
		/// Added to the enemy power multiplier (1 at the start) per unit of distance driven.
		/// </summary>
		public float enemyPowerPerDistance;

		/// <summary>
		/// Earned for each enemy vehicle destroyed; null for nothing.
		/// </summary>
		public Resource killReward;

		/// <summary>
		/// The NPC vehicle that comes as the race boss when DistanceToBoss runs out.
		/// </summary>
		public string boss_id = string.Empty;

		[JsonFx.Json.JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public VehicleTemplate boss
		{
			get { return GetDb<GameConfig>().GetVehicleById(boss_id); }
		}

		public ZoneTemplate() {}
		public ZoneTemplate(RakshaRoot root) : base(root) {}
	}
}
