/*
 * Gives each remote call type its own explicit number, with NA as zero, so reordering members
 * keeps each value.
 */
namespace com.torvinex.pangolin.commands
{
	public enum RpcType
	{
		NA	= 0,
		Ping = 1,
		Sync = 2,
		UpdateProfileAudit = 3,
		UpdateLeagueRoom = 4,
		GetLeaguePlayerInfo = 5,
		ConsumeRewards = 6,
		GetLeaderboard = 7,
		StartPurchase = 8,
		ConsumePurchase = 9,
		CompleteRestoreAudit = 10,
		StartEventMission = 11,
		CompleteEventMission = 12,
		StartEvent = 13,
	}
}
