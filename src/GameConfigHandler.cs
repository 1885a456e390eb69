using com.torvinex.pangolin.config;
using UnityEngine;

/// <summary>
/// The game config in use (see ConfigHandleBase for where it comes from), with the lookups and
/// shortcuts the game calls.
/// </summary>
public class GameConfigHandler : ConfigHandleBase<GameConfig>
{
	private static GameConfigHandler instance;

	public static GameConfigHandler Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new GameConfigHandler();
			}
			return instance;
		}
	}

	private GameConfigHandler()
	{
		// The templates look their texts up in the current LangConfig, so it is loaded along.
		_ = LangConfigHandler.Instance;
	}

	public override string Name
	{
		get { return "GameConfig"; }
	}

	public override string Version
	{
		get { return Data.GetVersion(); }
	}

	public GlobalConfig GlobalConfig
	{
		get { return Data.GlobalConfig; }
	}

	public VideoAdConstants VideoAdConstants
	{
		get { return Data.VideoAdConstants; }
	}

	public BalanceConstants BalanceConstants
	{
		get { return Data.BalanceConstants; }
	}

	/// <summary>A player, transformation or NPC vehicle; null for an unknown id.</summary>
	public VehicleTemplate GetVehicleById(string id)
	{
		return Data.GetVehicleById(id);
	}

	public DroneTemplate GetDroneById(string id)
	{
		return Data.GetDroneDatabaseById(id);
	}

	/// <summary>The league room of a tier; null when the tier has none.</summary>
	public LeagueRoomTemplate GetLeagueRoom(int tier)
	{
		return Data.GetLeagueRoom(tier);
	}

	/// <summary>The template of a player level; null past the last level.</summary>
	public PlayerLevelTemplate GetPlayerLevel(int level)
	{
		return Data.GetPlayerLevel(level);
	}

	/// <summary>The display name of a resource: the text "resource-&lt;type&gt;" (lower case).</summary>
	public string GetResourceName(ResourceType type)
	{
		return Lang.Tran("resource-" + type.ToString().ToLowerInvariant(), type.ToString());
	}

	/// <summary>The icon of a resource: Resources/ResourceIcons/&lt;type&gt;.</summary>
	public Sprite GetResourceSprite(ResourceType type)
	{
		return Resources.Load<Sprite>("ResourceIcons/" + type);
	}

	/// <summary>The blurred icon of a resource: Resources/ResourceIcons/&lt;type&gt;_blurred.</summary>
	public Sprite GetBlurredResourceSprite(ResourceType type)
	{
		return Resources.Load<Sprite>("ResourceIcons/" + type + "_blurred");
	}
}
