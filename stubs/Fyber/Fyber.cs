// Stand-in for the Fyber ad SDK (FyberPlugin) and the ad network behind it: every request finds an
// ad, and a started ad reports itself finished, watched to the end, half a second later on a
// later frame, through FyberCallback as the SDK's native side would. On Android the app is paused
// while the ad shows (no frames run) and resumed as it closes, as Android does with the game's
// activity behind a full-screen ad.
using System;
using System.Collections;
using UnityEngine;

namespace FyberPlugin
{
	public enum AdFormat
	{
		REWARDED_VIDEO,
		INTERSTITIAL
	}

	public enum AdStatus
	{
		OK,
		Error
	}

	public class AdResult
	{
		public AdFormat AdFormat { get; internal set; }
		public AdStatus Status { get; internal set; }
		/// <summary>"CLOSE_FINISHED" when watched to the end, "CLOSE_ABORTED" when closed early.</summary>
		public string Message { get; internal set; }
	}

	public static class FyberCallback
	{
		public static event Action<Ad> AdAvailable;
		public static event Action<Ad> AdStarted;
		public static event Action<AdResult> AdFinished;

		internal static void OnAdAvailable(Ad ad) { if (AdAvailable != null) AdAvailable(ad); }
		internal static void OnAdStarted(Ad ad) { if (AdStarted != null) AdStarted(ad); }
		internal static void OnAdFinished(AdResult result) { if (AdFinished != null) AdFinished(result); }
	}

	public class Ad
	{
		private const float ShowSeconds = 0.5f;

		public AdFormat AdFormat { get; private set; }

		internal Ad(AdFormat format)
		{
			AdFormat = format;
		}

		/// <summary>
		/// On Android the full-screen ad puts the game's activity behind it: the app is paused, runs
		/// no frames while the ad shows and is resumed when it closes, before the result arrives.
		/// </summary>
		public void Start()
		{
			FyberCallback.OnAdStarted(this);
			if (Application.platform != RuntimePlatform.Android)
			{
				Fyber.Runner.StartCoroutine(Finish());
				return;
			}
			EngineLoop.Pause(true);
			float shown = 0f;
			EngineLoop.WhilePaused = () =>
			{
				shown += EngineLoop.FrameSeconds;
				if (shown >= ShowSeconds)
				{
					EngineLoop.WhilePaused = null;
					EngineLoop.Pause(false);
					Finished();
				}
			};
		}

		private IEnumerator Finish()
		{
			yield return new WaitForSeconds(ShowSeconds);
			Finished();
		}

		private void Finished()
		{
			FyberCallback.OnAdFinished(new AdResult { AdFormat = AdFormat, Status = AdStatus.OK, Message = "CLOSE_FINISHED" });
		}
	}

	public class RewardedVideoRequester
	{
		public static RewardedVideoRequester Create() { return new RewardedVideoRequester(); }

		public void Request() { Fyber.Deliver(AdFormat.REWARDED_VIDEO); }
	}

	public class InterstitialRequester
	{
		public static InterstitialRequester Create() { return new InterstitialRequester(); }

		public void Request() { Fyber.Deliver(AdFormat.INTERSTITIAL); }
	}

	public class Fyber
	{
		private class CallbackRunner : MonoBehaviour
		{
		}

		private static CallbackRunner runner;

		internal static MonoBehaviour Runner
		{
			get
			{
				if (runner == null)
				{
					GameObject go = new GameObject("FyberCallbacks");
					UnityEngine.Object.DontDestroyOnLoad(go);
					runner = go.AddComponent<CallbackRunner>();
				}
				return runner;
			}
		}

		private readonly string appId;

		private Fyber(string appId)
		{
			this.appId = appId;
		}

		public static Fyber With(string appId)
		{
			return new Fyber(appId);
		}

		public void Start()
		{
			Debug.Log("Fyber started for app " + appId);
		}

		/// <summary>The network always has an ad: it arrives on the next frame.</summary>
		internal static void Deliver(AdFormat format)
		{
			Runner.StartCoroutine(DeliverNextFrame(format));
		}

		private static IEnumerator DeliverNextFrame(AdFormat format)
		{
			yield return null;
			FyberCallback.OnAdAvailable(new Ad(format));
		}
	}
}
