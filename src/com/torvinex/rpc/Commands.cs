/*
 * Commands that AbstractRpcService batches and sends. A command gets a fresh RpcCallStatus when
 * queued, builds its request body through PopulateRequest when the batch is flushed, and finishes
 * through ReceivedResponse or Failed. AbstractRpcCommand decodes the body into Resp for
 * HandleResponse before marking success, and on failure records the error, then lets ReceivedError
 * decide whether a warning is logged.
 */
using System;
using raksha;

namespace com.torvinex.rpc
{
	/// <summary>A call that is sent in a batch; the server answers only whether it succeeded.</summary>
	public interface IAuditCommand
	{
		int RpcTypeCode { get; }
		RpcCallStatus CallStatus { get; }
		ProtoItem CreateRequest();
		void Queued();
		void ReceivedResponse(byte[] body);
		void Failed(RpcError error);
	}

	public interface INetworkCommand
	{
		RpcCallStatus CallStatus { get; }
	}

	/// <summary>A call whose response the command handles.</summary>
	public interface IRpcCommand : IAuditCommand, INetworkCommand
	{
		new RpcCallStatus CallStatus { get; }

		bool ReceivedError(RpcError error);
	}

	public abstract class AbstractAuditCommand<Req> : IAuditCommand where Req : ProtoItem, new()
	{
		public abstract int RpcTypeCode { get; }

		public RpcCallStatus CallStatus { get; private set; }

		protected abstract void PopulateRequest(Req request);

		public ProtoItem CreateRequest()
		{
			var request = new Req();
			PopulateRequest(request);
			return request;
		}

		public void Queued()
		{
			// A new status on every Queue, so re-queuing a finished command starts it at
			// NotStarted instead of having Flush drop it as finished.
			CallStatus = new RpcCallStatus();
		}

		public virtual void ReceivedResponse(byte[] body)
		{
			CallStatus.Status = NetworkCallStatus.Success;
		}

		public virtual void Failed(RpcError error)
		{
			CallStatus.Error = error;
			CallStatus.Status = NetworkCallStatus.Failed;
		}

		public override string ToString()
		{
			return GetType().Name + "(" + RpcTypeCode + ", " + (CallStatus != null ? CallStatus.Status.ToString() : "not queued") + ")";
		}
	}

	public abstract class AbstractRpcCommand<Req, Resp> : AbstractAuditCommand<Req>, IRpcCommand
		where Req : ProtoItem, new()
		where Resp : ProtoItem
	{
		protected abstract void HandleResponse(Resp response);

		/// <summary>Returns whether the error was consumed; the call fails either way.</summary>
		public virtual bool ReceivedError(RpcError error)
		{
			return false;
		}

		public override void ReceivedResponse(byte[] body)
		{
			// HandleResponse runs before Success is set, so if it throws, the service's catch can
			// still mark the call Failed.
			HandleResponse(ProtoInput.FromBytes<Resp>(body));
			base.ReceivedResponse(body);
		}

		public override void Failed(RpcError error)
		{
			base.Failed(error);
			if (!ReceivedError(error))
			{
				Logger.WarnCh("rpc", this, "failed", error);
			}
		}
	}
}
