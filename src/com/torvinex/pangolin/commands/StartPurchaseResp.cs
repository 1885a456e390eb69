/*
 * Reply carrying the StartPurchaseResult of a purchase start.
 */
using raksha;

namespace com.torvinex.pangolin.commands
{
	public class StartPurchaseResp : ProtoItem
	{
		public StartPurchaseResult result;
	}
}
