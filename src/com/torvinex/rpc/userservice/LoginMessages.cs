using raksha;

namespace com.torvinex.rpc.userservice
{
	/// <summary>A login by device cinta; an empty cinta asks for a new account.</summary>
	public class LoginReq : ProtoItem
	{
		public LoginBy loginBy = LoginBy.CINTA;
		public string cinta = "";
	}

	public class LoginResp : ProtoItem
	{
		public ReqRepStatus status;
		public string clide = "";
		public string cinta = "";
	}

	public class RecoverLoginReq : ProtoItem
	{
		public string code = "";
		public bool consume;
	}

	public class RecoverLoginResp : ProtoItem
	{
		public ReqRepStatus status;
		public string cinta = "";
	}
}
