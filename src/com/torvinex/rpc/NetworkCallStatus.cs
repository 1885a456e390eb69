namespace com.torvinex.rpc
{
	public enum NetworkCallStatus
	{
		NotStarted,
		InProgress,
		Success,
		Failed
	}

	/// <summary>Where a call stands; made when the call is queued.</summary>
	public class RpcCallStatus
	{
		public NetworkCallStatus Status { get; internal set; }

		/// <summary>Set when the call failed: the server's error, or the transport's.</summary>
		public RpcError Error { get; internal set; }

		public bool IsFinished
		{
			get { return Status == NetworkCallStatus.Success || Status == NetworkCallStatus.Failed; }
		}

		/// <summary>Gives up on the call: it fails now, and a late response is ignored.</summary>
		public void Cancel()
		{
			if (!IsFinished)
			{
				Status = NetworkCallStatus.Failed;
				Error = new RpcError { code = RpcError.Cancelled, message = "cancelled" };
			}
		}
	}
}
