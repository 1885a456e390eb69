/*
 * Persisted command whose request is empty and whose response is ignored; its persisted record
 * holds only the shared config versions, analytics data and client time.
 */
using UnityEngine;
using com.torvinex.rpc;
using com.torvinex.pangolin.commands;
using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;
using JetBrains.Annotations;
using raksha;

public class CompleteRestoreAuditCommand
        : AbstractPersistedGameServiceRpc<CompleteRestoreAudit, ProtoItem, PersistedCompleteRestoreAudit> {

	/// <summary>
	/// Stamps the config versions, analytics and time at creation; when the log rebuilds this
	/// command, Load then overwrites them with the stored values.
	/// </summary>
	public CompleteRestoreAuditCommand() {
		SetCurrentConfig();
	}

	public override RpcType RpcEnumType {
		get { return RpcType.CompleteRestoreAudit; }
	}

	protected override void PopulateRequest(CompleteRestoreAudit request) {}
	protected override void HandleResponse(ProtoItem response) {}

	public override NetworkRequestSupercedability IsSupercededBy(IPersistedNetworkRequest subsequent)
	{
		return NetworkRequestSupercedability.CannotGoFurtherBack;
	}

	protected override void Load(PersistedCompleteRestoreAudit item) {}
	public override PersistedCompleteRestoreAudit SaveImpl() {
		return new PersistedCompleteRestoreAudit();
	}

	public override bool DoesSendProfile() {
		return false;
	}
}
