using raksha;

namespace com.torvinex.pangolin.model
{
	public class LeagueRoomPlayerInfoTO : ProtoItem
	{
		public string Name;
		/// <summary>Resources path of the portrait sprite.</summary>
		public string ProfileImage;
		public int Level;
	}
}
