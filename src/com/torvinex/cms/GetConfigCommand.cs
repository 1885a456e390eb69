using com.torvinex.rpc;
using raksha;

namespace com.torvinex.cms
{
	public class GetConfigReq : ProtoItem
	{
		/// <summary>The config's name (GameConfig, LangConfig).</summary>
		public string type = "";
		/// <summary>The version the client has; empty asks for the bytes whatever the version.</summary>
		public string knownVersion = "";
		public long registrationTimestamp;
	}

	public class GetConfigResp : ProtoItem
	{
		public string version = "";
		/// <summary>The config's raksha bytes; empty when the known version is current.</summary>
		public byte[] bytes = new byte[0];
	}

	public class GetConfigCommand : AbstractRpcCommand<GetConfigReq, GetConfigResp>
	{
		public const int RpcType = 1;

		private readonly GetConfigReq request;

		public GetConfigCommand(GetConfigReq request)
		{
			this.request = request;
		}

		public GetConfigResp Response { get; private set; }

		public override int RpcTypeCode
		{
			get { return RpcType; }
		}

		protected override void PopulateRequest(GetConfigReq request)
		{
			request.type = this.request.type;
			request.knownVersion = this.request.knownVersion;
			request.registrationTimestamp = this.request.registrationTimestamp;
		}

		protected override void HandleResponse(GetConfigResp response)
		{
			Response = response;
		}
	}
}
