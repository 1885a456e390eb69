/*
 * Sends the device's cinta, client version and language for a sync.
 */
using raksha;

namespace com.torvinex.pangolin.commands
{
	public class SyncReq : ProtoItem
	{
		public string deviceCinta;
		public string clientVersion;
		public string language;
	}
}
