using System.Collections;
using System.Collections.Generic;
using com.torvinex.network.proto;
using raksha;

namespace com.torvinex.rpc
{
	public interface IRpcService
	{
		string ServiceName { get; }
	}

	/// <summary>
	/// Batches queued calls to one service of the server. Whatever is queued is sent at the end of
	/// the frame it was queued in (or at once by Flush), once the connection may carry it; each
	/// response reaches its call by id.
	/// </summary>
	public abstract class AbstractRpcService<BatchReqHeader, BatchRespHeader, ReqHeader, RespHeader> : IRpcService
		where BatchReqHeader : ProtoItem, new()
		where BatchRespHeader : ProtoItem
		where ReqHeader : ProtoItem, new()
		where RespHeader : ProtoItem
	{
		public static INetworkLogger NetworkLogger;

		private readonly List<IAuditCommand> queued = new List<IAuditCommand>();
		private long nextId;

		public abstract string ServiceName { get; }

		/// <summary>The connection the calls go over; set by the ConnectionProvider.</summary>
		public Connection Connection { get; set; }

		/// <summary>Whether calls may be sent before the login: only the service that logs in.</summary>
		protected virtual bool SendsBeforeLogin
		{
			get { return false; }
		}

		protected virtual void PopulateBatchRequestHeader(BatchReqHeader header) {}

		protected virtual bool ReceivedBatchResponseHeader(BatchRespHeader header)
		{
			return true;
		}

		protected virtual void PopulatePreRequestHeader(ReqHeader header, IAuditCommand cmd) {}

		protected virtual void PopulatePostRequestHeader(ReqHeader header, IAuditCommand cmd) {}

		protected virtual bool ReceivedResponseHeader(RespHeader header)
		{
			return true;
		}

		public virtual void Queue(IAuditCommand cmd)
		{
			cmd.Queued();
			queued.Add(cmd);
			if (Connection != null)
			{
				Connection.FlushAtEndOfFrame(Flush);
			}
		}

		public virtual void Execute(IRpcCommand cmd)
		{
			Queue(cmd);
		}

		/// <summary>Runs the call and ends when it has finished.</summary>
		public IEnumerator ExecuteCoroutine(IRpcCommand cmd)
		{
			Execute(cmd);
			while (!cmd.CallStatus.IsFinished)
			{
				yield return null;
			}
		}

		/// <summary>Sends what is queued now; nothing while the connection cannot carry it yet.</summary>
		public void Flush()
		{
			queued.RemoveAll(c => c.CallStatus.IsFinished);
			if (queued.Count == 0 || Connection == null || !(SendsBeforeLogin || Connection.IsAuthenticated))
			{
				return;
			}
			var calls = new Dictionary<long, IAuditCommand>();
			var requests = new List<Request>();
			foreach (IAuditCommand cmd in queued)
			{
				var header = new ReqHeader();
				PopulatePreRequestHeader(header, cmd);
				ProtoItem body = cmd.CreateRequest();
				PopulatePostRequestHeader(header, cmd);
				var request = new Request { id = ++nextId, rpcType = cmd.RpcTypeCode, header = header.ToBytes(), body = body.ToBytes() };
				if (NetworkLogger != null)
				{
					NetworkLogger.LogExecCmd(this, cmd, request, header, body);
				}
				cmd.CallStatus.Status = NetworkCallStatus.InProgress;
				calls[request.id] = cmd;
				requests.Add(request);
			}
			queued.Clear();
			var batchHeader = new BatchReqHeader();
			PopulateBatchRequestHeader(batchHeader);
			var batch = new BatchRequest { id = ++nextId, header = batchHeader.ToBytes(), requests = requests.ToArray() };
			ClientServerMessageHeader messageHeader = Connection.CreateHeader(ServiceName);
			if (NetworkLogger != null)
			{
				NetworkLogger.LogFlushingBatch(this, messageHeader, batch);
			}
			Connection.Send(messageHeader, batch.ToBytes(), payload => Received(calls, payload), error => Failed(calls, error));
		}

		private void Received(Dictionary<long, IAuditCommand> calls, byte[] payload)
		{
			var batch = ProtoInput.FromBytes<BatchResponse>(payload);
			if (!ReceivedBatchResponseHeader(ProtoInput.FromBytes<BatchRespHeader>(batch.header)))
			{
				Failed(calls, new RpcError { code = RpcError.ConnectionFailed, message = "batch refused" });
				return;
			}
			foreach (Response response in batch.responses)
			{
				IAuditCommand cmd;
				if (!calls.TryGetValue(response.id, out cmd) || cmd.CallStatus.IsFinished)
				{
					continue;
				}
				calls.Remove(response.id);
				if (response.error != null || !ReceivedResponseHeader(ProtoInput.FromBytes<RespHeader>(response.header)))
				{
					cmd.Failed(response.error ?? new RpcError { message = "response header refused" });
					continue;
				}
				try
				{
					cmd.ReceivedResponse(response.body);
				}
				catch (System.Exception e)
				{
					UnityEngine.Debug.LogException(e);
					cmd.Failed(new RpcError { message = e.Message });
				}
			}
			Failed(calls, new RpcError { message = "no response" });
		}

		private static void Failed(Dictionary<long, IAuditCommand> calls, RpcError error)
		{
			foreach (IAuditCommand cmd in calls.Values)
			{
				if (!cmd.CallStatus.IsFinished)
				{
					cmd.Failed(error);
				}
			}
		}
	}
}
