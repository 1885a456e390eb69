/*
 * Lets a game-service RPC be saved to and restored from a BaseCommsPersistence record. The record
 * carries the config versions, analytics data and client time stamped when the command was made.
 * SetCurrentConfig captures those values and PopulateHeader copies them into the request header.
 * Save asks the subclass for its record through SaveImpl and then adds the shared fields. Load
 * restores the shared fields and hands the cast record to the subclass's own Load.
 */
using System;
using com.torvinex.rpc;
using com.torvinex.pangolin.commands;
using JetBrains.Annotations;
using raksha;

public abstract class AbstractPersistedGameServiceRpc<ReqType, RespType, PersistedType> : AbstractGameServiceRpc<ReqType, RespType>, IPersistedNetworkRequest
		where ReqType : ProtoItem, new()
		where RespType : ProtoItem
		where PersistedType : BaseCommsPersistence {

	private AnalyticsDataTO analyticsData;
	private long clientUtcTimeMs;

	public string GameConfigVersion { get; private set; }
	public string LangConfigVersion { get; private set; }

	public void SetCurrentConfig() {
		GameConfigVersion = GameConfigHandler.Instance.Data.GetVersion();
		LangConfigVersion = LangConfigHandler.Instance.Data.GetVersion();
		analyticsData = GameService.CreateAnalyticsData();
		clientUtcTimeMs = DateUtils.DateTimeToUnixMs(DateTime.UtcNow);
	}

	public void PopulateHeader(RequestHeader header) {
		header.gameConfigVersion = GameConfigVersion;
		header.langConfigVersion = LangConfigVersion;
		header.analyticsData = analyticsData;
		header.clientUtcTimeMs = clientUtcTimeMs;
	}

	protected AbstractPersistedGameServiceRpc() {}

	protected abstract void Load(PersistedType item);

	public Type GetPersistedType() {
		return typeof(PersistedType);
	}

	/// <summary>
	/// An empty or null stored version falls back to the current one, so a record saved without
	/// langConfigVersion reloads with whatever LangConfigHandler holds now.
	/// </summary>
	public void Load(BaseCommsPersistence item) {
		if (!String.IsNullOrEmpty(item.gameConfigVersion)) {
			GameConfigVersion = item.gameConfigVersion;
		} else {
			GameConfigVersion = GameConfigHandler.Instance.Data.GetVersion();
		}
		if (!String.IsNullOrEmpty(item.langConfigVersion)) {
			LangConfigVersion = item.langConfigVersion;
		} else {
			LangConfigVersion = LangConfigHandler.Instance.Data.GetVersion();
		}
		analyticsData = item.analyticsData;
		clientUtcTimeMs = item.clientUtcTimeMs;
		// The cast throws InvalidCastException unless the record really is this command's
		// PersistedType.
		Load((PersistedType)item);
	}

	public BaseCommsPersistence Save() {
		PersistedType item = SaveImpl();
		item.gameConfigVersion = GameConfigVersion;
		item.langConfigVersion = LangConfigVersion;
		item.analyticsData = analyticsData;
		item.clientUtcTimeMs = clientUtcTimeMs;
		return item;
	}

	public abstract NetworkRequestSupercedability IsSupercededBy(IPersistedNetworkRequest subsequent);

	public abstract PersistedType SaveImpl();

	public virtual bool ShouldWaitForDispatch() {
		return false;
	}

	public abstract bool DoesSendProfile();

	public virtual bool IsValid()
	{
		return true;
	}

	public virtual void MarkDispatched()
	{
		// Only commands that report sending the profile update the network's last profile send
		// time.
		if (DoesSendProfile()) {
			App.Instance.Network.MarkLastProfileSendTime();
		}
	}
}
