/*
 * Shows an on-screen overlay of network state, drawn with immediate-mode GUI as a half-transparent
 * strip along the bottom of the screen. ToggleUI creates a single persistent object carrying the
 * component, or destroys it if one exists. Each frame, OnGUI reads App.Instance.Network and adds
 * more lines when the connection is down or up.
 */
using System;
using UnityEngine;

public class NetworkDiagnostics : MonoBehaviour
{
	private static NetworkDiagnostics Instance;

	private GUIStyle BlackGUIStyle;

	/// <summary>
	/// The first call creates the overlay and keeps it across scene loads; the next call destroys
	/// it, so calls alternate between showing and hiding it.
	/// </summary>
	public static void ToggleUI()
	{
		if (Instance == null)
		{
			var gameObject = new GameObject("NetworkDiagnostics", new System.Type[] { typeof(NetworkDiagnostics) });
			Instance = gameObject.GetComponent<NetworkDiagnostics>();
			DontDestroyOnLoad(gameObject);
		}
		else
		{
			Destroy(Instance.gameObject);
			Instance = null;
		}
	}

	/// <summary>
	/// Built lazily from OnGUI because GUI.skin can only be read during GUI calls.
	/// </summary>
	private void InitStyles()
	{
		if (BlackGUIStyle == null)
		{
			BlackGUIStyle = new GUIStyle(GUI.skin.box);
			BlackGUIStyle.normal.background = MakeTex(2, 2, new Color(0f, 0f, 0f, 0.5f));
		}
	}

	/// <summary>
	/// A runtime-created Texture2D is not released with its style, so the background made by
	/// MakeTex is destroyed here.
	/// </summary>
	private void OnDestroy()
	{
		if (BlackGUIStyle != null)
		{
			Destroy(BlackGUIStyle.normal.background);
		}
	}

	/// <summary>
	/// Fills every pixel with one colour; Apply uploads the pixels so the texture can be drawn.
	/// </summary>
	private Texture2D MakeTex(int width, int height, Color col)
	{
		var pix = new Color[width * height];
		for (int i = 0; i < pix.Length; i++)
		{
			pix[i] = col;
		}

		var result = new Texture2D(width, height);
		result.SetPixels(pix);
		result.Apply();
		return result;
	}

	private void OnGUI()
	{
		InitStyles();

		NetworkManager network = App.Instance.Network;
		if (network == null)
		{
			return;
		}
		int bottomAreaHeight = 100;
		int lineHeight = 12;

		// Create the background box.
		var labelRect = new Rect(0, Screen.height - bottomAreaHeight, Screen.width, bottomAreaHeight);
		GUI.Box(labelRect, string.Empty, BlackGUIStyle);

		// Move forward for the explanation labels.
		labelRect.x += 20;

		// Display network state
		GUI.Label(labelRect, string.Format("State={0}", network.State.ToString()));

		// Advance one line.
		labelRect.y += lineHeight;
		GUI.Label(labelRect, string.Format("HaveDoneInitialSync={0}", network.HaveDoneInitialSync.ToString()));

		if (network.State == NetworkManager.NetworkState.Disconnected)
		{
			// Seconds until the wait after the last attempt ends; it goes negative once that wait
			// has already passed.
			double sec = (network.LastConnectionAttemptTime.Add(network.MininumConnectionAttemptWait) - DateTime.UtcNow).TotalSeconds;

			// Advance one line.	
			labelRect.y += lineHeight;
			GUI.Label(labelRect, string.Format("Next connection attempt {0}s", sec));

		}
		else if (network.State == NetworkManager.NetworkState.Connected)
		{
			// Advance one line.
			labelRect.y += lineHeight;
			GUI.Label(labelRect, string.Format("Connected to {0}", network.ConnectionProvider.Services.Config.NetConfig.host));

			// Advance one line.
			labelRect.y += lineHeight;
			GUI.Label(labelRect, string.Format("Requests to send {0}", network.NetworkRequests.Count));

			// Advance one line.
			labelRect.y += lineHeight;
			GUI.Label(labelRect, string.Format("Awaiting responses {0}", network.AwaitingResponses.Count));
		}
	}
}
