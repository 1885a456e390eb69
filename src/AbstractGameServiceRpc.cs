/*
 * Base for game-service RPC commands: each subclass names an RpcType, and its integer cast becomes
 * the command's RpcTypeCode.
 */
using com.torvinex.rpc;
using com.torvinex.pangolin.commands;
using JetBrains.Annotations;
using raksha;

public abstract class AbstractGameServiceRpc<ReqType, RespType> : AbstractRpcCommand<ReqType, RespType>
        where ReqType : ProtoItem, new()
        where RespType : ProtoItem {
	protected AbstractGameServiceRpc() {}

	public abstract RpcType RpcEnumType { get; }

	public override int RpcTypeCode {
		get { return (int)RpcEnumType; }
	}
}
