using com.torvinex.rpc;
using com.torvinex.rpc.userservice;
using raksha;

namespace com.torvinex.network
{
	/// <summary>The user service: logins and account recovery. It is the one service used before a login.</summary>
	public class UserService : AbstractRpcService<ProtoItem, ProtoItem, ProtoItem, ProtoItem>
	{
		public override string ServiceName
		{
			get { return "userservice"; }
		}

		protected override bool SendsBeforeLogin
		{
			get { return true; }
		}
	}

	public class LoginCommand : AbstractRpcCommand<LoginReq, LoginResp>
	{
		private readonly string cinta;

		public LoginCommand(string cinta)
		{
			this.cinta = cinta;
		}

		public LoginResp Response { get; private set; }

		public override int RpcTypeCode
		{
			get { return (int)ReqRepType.Login; }
		}

		protected override void PopulateRequest(LoginReq request)
		{
			request.cinta = cinta ?? "";
		}

		protected override void HandleResponse(LoginResp response)
		{
			Response = response;
		}
	}

	/// <summary>Trades a recovery code for the cinta of the account it was issued for.</summary>
	public class RecoverLoginCommand : AbstractRpcCommand<RecoverLoginReq, RecoverLoginResp>
	{
		private readonly string code;
		private readonly bool consume;

		public RecoverLoginCommand(string code, bool consume)
		{
			this.code = code;
			this.consume = consume;
		}

		/// <summary>The recovered cinta; empty when the code was refused, null when the call failed.</summary>
		public string RecoveredCinta { get; private set; }

		public override int RpcTypeCode
		{
			get { return (int)ReqRepType.RecoverLogin; }
		}

		protected override void PopulateRequest(RecoverLoginReq request)
		{
			request.code = code;
			request.consume = consume;
		}

		protected override void HandleResponse(RecoverLoginResp response)
		{
			RecoveredCinta = response.status == ReqRepStatus.OK ? response.cinta : string.Empty;
		}

		/// <summary>A call lost in transit tells the player, as a Recover tap that cannot connect does.</summary>
		public override bool ReceivedError(RpcError error)
		{
			if (error.code == RpcError.ConnectionFailed)
			{
				BasicDialog.AppendSequence(Lang.Tran("help-recoverynoconnect", "Cannot connect to server."), true);
			}
			return base.ReceivedError(error);
		}
	}
}
