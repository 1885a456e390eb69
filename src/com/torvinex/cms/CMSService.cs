using com.torvinex.rpc;

namespace com.torvinex.cms
{
	/// <summary>The CMS service: config versions and bytes.</summary>
	public class CMSService : AbstractRpcService<BatchRequestHeader, BatchResponseHeader, RequestHeader, ResponseHeader>
	{
		public override string ServiceName
		{
			get { return "cmsservice"; }
		}
	}
}
