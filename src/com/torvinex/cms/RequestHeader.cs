using raksha;

namespace com.torvinex.cms
{
	/// <summary>
	/// Sent with each CMS request.
	/// </summary>
	public class RequestHeader : ProtoItem
	{
		/// <summary>The client build version.</summary>
		public string clientVersion;
	}
}
