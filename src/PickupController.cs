using com.torvinex.pangolin.config;

/// <summary>
/// The player's vehicle collects the pickup: its reward goes to the race's resources and it leaves
/// the road. Anything else passes through.
/// </summary>
public class PickupController : IPickupController, IController
{
	public readonly PickupModel Model;
	private readonly GameSessionModel gameSession;

	public PickupController(PickupModel model, GameSessionModel gameSession)
	{
		Model = model;
		this.gameSession = gameSession;
	}

	public void HandleCollision(ICollidable other)
	{
		VehicleModel vehicle = other as VehicleModel;
		if (vehicle == null || !vehicle.IsPlayer || !gameSession.Pickups.Remove(Model))
		{
			return;
		}

		gameSession.SessionResources.Add(Model.Definition.reward);
		gameSession.Profile.Stats.Add(StatType.PickupsCollected, 1);
		Model.CleanUp();
	}

	public void CleanUp()
	{
	}
}
