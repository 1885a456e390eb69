/*
 * The wire messages of a batch. Each Request carries its command's rpc type and encoded header and
 * body under an id that its Response echoes, which is how AbstractRpcService matches answers to
 * calls.
 */
using raksha;

namespace com.torvinex.rpc
{
	public class Request : ProtoItem
	{
		public long id;
		public int rpcType;
		public byte[] header = new byte[0];
		public byte[] body = new byte[0];
	}

	public class BatchRequest : ProtoItem
	{
		public long id;
		public byte[] header = new byte[0];
		public Request[] requests = new Request[0];
	}

	/// <summary>The answer to one request: its header and body, or an error.</summary>
	public class Response : ProtoItem
	{
		public long id;
		public byte[] header = new byte[0];
		public byte[] body = new byte[0];
		public RpcError error;
	}

	public class BatchResponse : ProtoItem
	{
		public long id;
		public byte[] header = new byte[0];
		public Response[] responses = new Response[0];
	}
}
