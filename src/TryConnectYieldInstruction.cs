/*
 * Coroutine yield instruction that waits on a NetworkManager's state, and stops once connected or
 * once the deadline for the current state has passed.
 */
using System;
using UnityEngine;

public class TryConnectYieldInstruction : CustomYieldInstruction {

	NetworkManager networkManager;
	DateTime disconnectedTimeoutAt;
	DateTime connectingTimeoutAt;

	public TryConnectYieldInstruction(NetworkManager networkManager, float disconnectedTimeout, float timeoutSeconds) {
		this.networkManager = networkManager;
		disconnectedTimeoutAt = DateTime.UtcNow.AddSeconds(disconnectedTimeout);
		connectingTimeoutAt = DateTime.UtcNow.AddSeconds(timeoutSeconds);
	}

	/// <summary>
	/// Both deadlines start at construction: with timeouts of 2 and 10 it gives up after 2 seconds
	/// while Disconnected but waits up to 10 while Connecting; any other state throws.
	/// </summary>
	public override bool keepWaiting {
		get {
			switch (networkManager.State) {
				case NetworkManager.NetworkState.Disconnected:
					return DateTime.UtcNow < disconnectedTimeoutAt;
				case NetworkManager.NetworkState.Connecting:
					return DateTime.UtcNow < connectingTimeoutAt;
				case NetworkManager.NetworkState.Connected:
					return false;
				default:
					throw new InvalidOperationException("Unhandled state " + networkManager.State);
			}
		}
	}
}
