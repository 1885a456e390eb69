/*
 * Holds the station and track lists loaded from the Resources path "RadioTracks/StereoStations";
 * each Track's Event string is what PlayTrack hands to the music player.
 */
using System;
using UnityEngine;


namespace MelvaRa
{
	public class AppMusicScriptableObject : ScriptableObject
	{

		public Station[] Stations;
		public Radio Radio;

		public static AppMusicScriptableObject LoadAppMusic()
		{
			return Resources.Load<AppMusicScriptableObject>("RadioTracks/StereoStations");
		}
	}

	[Serializable]
	public class Station
	{
		public string Name;
		public Sprite Icon;
		public Track[] Tracks;
	}

	[Serializable]
	public class Track
	{
		public string Name;
		public string Artist;
		public string Event;
	}

}
