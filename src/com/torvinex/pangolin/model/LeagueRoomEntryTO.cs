using raksha;

namespace com.torvinex.pangolin.model
{
	/// <summary>
	/// PlayerInfo may be null when the server leaves it out; it is a field because LeagueRoomModel
	/// fills it through out.
	/// </summary>
	public class LeagueRoomEntryTO : ProtoItem
	{
		public string Clide;
		public long Score;
		public LeagueRoomPlayerInfoTO PlayerInfo;
	}
}
