/*
 * Unpersisted command that fetches a page of the global leaderboard from an offset and count, and
 * can include the caller's own position. Fetch is a coroutine that keeps trying to connect until
 * the network is Connected, then runs this command on the game service. The caller reads the
 * results or the error from the properties afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using com.torvinex.rpc;
using com.torvinex.network;
using com.torvinex.pangolin.commands;
using com.torvinex.pangolin.model;

namespace com.torvinex.pangolin.network {
	public class GetLeaderboardCommand : AbstractGameServiceRpc<GetLeaderboardReq, GetLeaderboardResp> {

		public GetLeaderboardCommand(int offset, int count, bool requestMyPosition) {
			Offset = offset;
			Count = count;
			includeMyPosition = requestMyPosition;
		}

		bool includeMyPosition;

		public int Offset { get; private set; }
		public int Count { get; private set; }
		public LeagueRoomEntryTO[] Players { get; private set; }

		public RpcError Error { get; private set; }

		public int? MyPosition { get; private set; }

		public IEnumerator Fetch() {
			var network = App.Instance.Network;
			// There is no retry limit; each attempt waits through TryConnectNow with a 3-second
			// timeout.
			while (network.State != NetworkManager.NetworkState.Connected) {
				Logger.DebugCh("globLB", "GetLeaderboardCommand trying to connect");
				yield return network.TryConnectNow(3f);
			}
			Logger.DebugCh("globLB", "Sending GetLeaderboardCommand ", Offset, Count);
			yield return network.ConnectionProvider.GameService.ExecuteCoroutine(this);
		}

		public override RpcType RpcEnumType {
			get { return RpcType.GetLeaderboard; }
		}

		protected override void PopulateRequest(GetLeaderboardReq request) {
			request.leaderboardType = LeaderboardType.Global;
			request.offset = Offset;
			request.count = Count;
			request.includeMyPosition = includeMyPosition;
		}

		protected override void HandleResponse(GetLeaderboardResp response) {
			Players = response.Players;
			// A server position of -1 becomes null; any other value, 0 included, is kept.
			MyPosition = response.MyPosition == -1 ? (int?)null : response.MyPosition;
		}

		/// <summary>
		/// Stores the error for the caller and returns true to the base command.
		/// </summary>
		public override bool ReceivedError(RpcError error) {
			Error = error;
			return true;
		}
	}
}
