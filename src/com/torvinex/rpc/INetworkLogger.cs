/*
 * Called by AbstractRpcService, when set, for each request built and each batch sent.
 */
using com.torvinex.network.proto;
using raksha;

namespace com.torvinex.rpc
{
	public interface INetworkLogger
	{
		void LogExecCmd(IRpcService service, IAuditCommand cmd, Request req, ProtoItem header, ProtoItem body);
		void LogFlushingBatch(IRpcService service, ClientServerMessageHeader header, BatchRequest batch);
	}
}
