using raksha;

namespace com.torvinex.pangolin.model
{
	/// <summary>
	/// A mission in progress. Progress is Current - Start, counted against the template's Amount.
	/// </summary>
	public class MissionEntryTO : ProtoItem
	{
		public string Mission;
		public bool Complete;
		public long Start;
		public long Current;
	}
}
