/*
 * Audit command with an empty ping request; its type code is the integer value of RpcType.Ping.
 */
using UnityEngine;
using com.torvinex.rpc;
using com.torvinex.pangolin.commands;
using com.torvinex.pangolin.model;

public class PingAuditCommand : AbstractAuditCommand<PingReq> {
	public PingAuditCommand () {}

	public override int RpcTypeCode {
		get { return (int)RpcType.Ping; }
	}
	
	protected override void PopulateRequest(PingReq request) {}
}
