/*
 * Extension that treats a command as finished only once it has succeeded or failed; a null command
 * or null status counts as unfinished.
 */
using com.torvinex.network;
using com.torvinex.rpc;
using UnityEngine;

public static class NetworkUtil {

	public static bool IsFinished(this INetworkCommand call) {
		return call != null && call.CallStatus != null && (call.CallStatus.Status == NetworkCallStatus.Success || call.CallStatus.Status == NetworkCallStatus.Failed);
	}

}
