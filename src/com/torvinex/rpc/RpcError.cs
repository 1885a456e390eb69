using raksha;

namespace com.torvinex.rpc
{
	/// <summary>An error answered for a call, or raised by the transport (negative codes).</summary>
	public class RpcError : ProtoItem
	{
		public const int ConnectionFailed = -1;
		public const int Cancelled = -2;

		public int code;
		public string message = "";

		public override string ToString()
		{
			return "RpcError " + code + ": " + message;
		}
	}
}
