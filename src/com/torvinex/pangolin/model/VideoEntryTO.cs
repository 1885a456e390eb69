using com.torvinex.pangolin.config;
using raksha;

namespace com.torvinex.pangolin.model
{
	/// <summary>
	/// The offer state of one video event type. ActiveEvent is the id of the VideoEventTemplate on
	/// offer, null when none; times are Unix seconds (UTC), days Unix days.
	/// </summary>
	public class VideoEntryTO : ProtoItem
	{
		public VideoEventType Event;
		public string ActiveEvent;
		public bool HasTimer;
		public int UnixEventEndSecs;
		public int UnixDayCount;
		public int DailyCount;
		public int Cooldown;
	}
}
