using System;
using com.torvinex.pangolin.commands;
using com.torvinex.rpc;

/// <summary>A request kept in the transaction log until the server has answered it.</summary>
public interface IPersistedNetworkRequest : IAuditCommand
{
	string GameConfigVersion { get; }
	string LangConfigVersion { get; }
	void SetCurrentConfig();
	void PopulateHeader(RequestHeader header);
	Type GetPersistedType();
	void Load(BaseCommsPersistence item);
	BaseCommsPersistence Save();
	NetworkRequestSupercedability IsSupercededBy(IPersistedNetworkRequest subsequent);
	bool ShouldWaitForDispatch();
	bool IsValid();
	void MarkDispatched();
}

/// <summary>What a queued request says of a newer one, walking the queue from newest to oldest.</summary>
public enum NetworkRequestSupercedability
{
	/// <summary>Stop looking further back: the newer one is queued.</summary>
	CannotGoFurtherBack,
	DoesNotSupercede,
	/// <summary>The newer one replaces this one, which is dropped.</summary>
	Supercedes,
	/// <summary>The newer one is not queued.</summary>
	NewerShouldBeDiscarded
}
