namespace com.torvinex.rpc
{
	/// <summary>
	/// There are no explicit values, so OK is 0 and NOT_AUTHORISED is 1.
	/// </summary>
	public enum AuthResponseStatus
	{
		OK,
		NOT_AUTHORISED		// wrong version (server not backward compatible)
	};
}

namespace com.torvinex.rpc.userservice
{
	public enum ReqRepStatus
	{
		UnknownReqRepStatus = 0,
		/// <summary>
		/// The numbers follow HTTP codes, but 405, 406, 409 and 501 carry their own meanings here.
		/// </summary>
		OK					= 200,
		FORBIDDEN			= 403,
		NOT_FOUND			= 404,
		TIMEOUT				= 405,
		WRONG_LOGIN_VERSION	= 406,
		RELOAD              = 409,
		ERROR				= 500,
		OUT_OF_SYNC         = 501,
	};

	public enum ReqRepType
	{
		UnknownReqRepType		= 0,
		Login					= 2,
		AllInOneLogin			= 7,
		GetClidesByFacebook		= 36,
		AttachFacebook			= 200,
		AttachGameCenter		= 201,
		AttachDeviceCintaToken	= 204,
		AttachGooglePlay		= 205,
		GetIdentity				= 210,
		AddTempLoginCode		= 211,
		RecoverLogin			= 212,
		ValidateAuthToken		= 213,
	}
}

namespace com.torvinex.rpc.userservice
{
	public enum LookupKeyType
	{
		UnknownLookupKey		= 0,
		Facebook				= 1,
		GameCenter				= 2,
		Username				= 3,
		DeviceToken				= 4,
		DeviceCintaToken		= 5,
		GooglePlay				= 6,
	}

	public enum LoginBy
	{
		/// <summary>
		/// UNKNOWN starts at 1, so CINTA is 2 through FACEBOOK at 6, and zero matches no member.
		/// </summary>
		UNKNOWN = 1,
		CINTA,
		GAME_CENTER,
		GOOGLE_PLAY,
		USERNAME,
		FACEBOOK, // this should NOT be enum of the CLIDE version - as it relates to the RPC only and might change for maintenance reasons
	}
}
