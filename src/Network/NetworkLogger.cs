/*
 * Writes one-line records of RPC traffic to the "rpc" log channel. LogExecCmd reports a single
 * command with its header and body byte lengths. LogFlushingBatch reports every request in a batch
 * being flushed.
 */
using System.Text;

using com.torvinex.rpc;
using raksha;

namespace Network {
    public class NetworkLogger : INetworkLogger {
        private static StringBuilder sb = new StringBuilder();

        public virtual void LogExecCmd(IRpcService service, IAuditCommand cmd, Request req, ProtoItem header, ProtoItem body) {
            Logger.InfoCh("rpc",
                        "Exec", service.GetType().Name,
                        "command", cmd.GetType().Name, "id", req.id, "type", cmd.RpcTypeCode,
                        "header length", req.header.Length, "body length", req.body.Length);
        }
        public virtual void LogFlushingBatch(IRpcService service, com.torvinex.network.proto.ClientServerMessageHeader header, BatchRequest batch) {
            var reqs = batch.requests;
            // The builder is static, so every instance shares it and it is emptied before each
            // use. For two requests, ids 3 and 4 with types 5 and 7, it yields "id 3 type 5, id 4
            // type 7".
            sb.Length = 0;
            for (var x = 0; x < reqs.Length; x++) {
                if (x > 0)
                    sb.Append(", ");
                sb.Append("id ");
                sb.Append(reqs[x].id);
                sb.Append(" type ");
                sb.Append(reqs[x].rpcType);
            }
            Logger.InfoCh("rpc",
                        "Flushing", service.GetType().Name,
                        "batch", batch.id, "reqs:", sb.ToString());
        }
    }
}
