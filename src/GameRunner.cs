using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Builds a race and drives it to its end. App creates it on a blank scene, waits for CreateGame
/// behind the transition, then starts RunGame without waiting for it.
/// </summary>
public class GameRunner : MonoBehaviour
{
	public IEnumerator CreateGame(PlayerProfile profile, IPangolinCoroutineRunner coroutineRunner, App.RaceSettingOverrides raceSettingOverrides)
	{
		throw new NotImplementedException("issue 6: build the race session (player vehicle, drones, HUDs, road) from the profile and the zone");
	}

	public IEnumerator RunGame()
	{
		throw new NotImplementedException("issue 6: run the race to its end (spawning, hits, pickups, continue) and fire GameStartedEvent and GameEndedEvent");
	}
}
