/*
 * Continue screen, active only in the Continue state. On activation it wires the continue button,
 * shows the continue cost, starts a countdown and fills either a boss layout or a
 * player-versus-rival layout from the session's rival tracker. Update marks the session Finished
 * when the countdown runs out, and skipping does the same after a short grace period.
 */
using com.torvinex.pangolin.cms.logic;
using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;
using UnityEngine;
using UnityEngine.UI;

public class ContinueHUD : BaseHUD
{
	public LeaderboardPlayer Player;
	public LeaderboardPlayer Rival;
	public LeaderboardPlayer Boss;

	public ButtonSymbol ButtonSymbol;
	public ResourceSymbol ResourceSymbol;
	public Text Countdown;
	public Text TempterLabel;
	public Text BossTempterLabel;

	public GameObject RegularRoot;
	public GameObject BossRoot;

	/// <summary>
	/// Countdown length in seconds, also used to turn timer completion into the number shown.
	/// </summary>
	public const float kContinueCountdown = 5.0f;

	private Timer Timer = new Timer();

	public override bool IsRequiredState(GameSessionModel.GameState state)
	{
		return (state == GameSessionModel.GameState.Continue);
	}

	public override void OnActivated()
	{
		RivalTracker tracker = this.GameSession.RivalTracking;

		this.ButtonSymbol.SetOnClick(OnContinueClicked);

		com.torvinex.pangolin.config.Resource continueCost = GameSession.GetCurrentContinueCost();
		ResourceSymbol.Set(continueCost.type, continueCost.amount, false);

		this.Timer.Start(kContinueCountdown);
		LeagueRoomEntryModel rival = tracker.CurrentRival;

		string bossTempt = string.Empty;

		// Three cases: the tracked rival is the player's own entry and still ahead (a personal
		// best to beat), another player is ahead, or the player already leads.
		if (tracker.PlayerLeagueEntry == tracker.CurrentRival && tracker.PlayerScore < tracker.RivalScore)
		{
			bossTempt = Lang.Tran("continue-tempt-personalbest", "Rep needed to beat your personal best:");
		}
		else if (tracker.PlayerScore < tracker.RivalScore)
		{
			bossTempt = Lang.Tran("continue-tempt-rival2", "NextPlayer", string.Format("<size=70><color=#fa9c00>{0}</color></size>", tracker.CurrentRival.Name), "Rep needed to defeat [NextPlayer]:");
		}
		else
		{
			bossTempt = Lang.Tran("continue-tempt-extendlead", "Top score holder, extend your lead!");
		}

		if (rival.Clide == "BOSS")
		{
			RegularRoot.gameObject.SetActive(false);
			BossRoot.gameObject.SetActive(true);

			Boss.Set(tracker.CurrentRival, tracker.RivalScore - tracker.PlayerScore);
			BossTempterLabel.text = bossTempt;
		}
		else
		{
			RegularRoot.gameObject.SetActive(true);
			BossRoot.gameObject.SetActive(false);

			Player.Popper.gameObject.SetActive(tracker.PlayerLeagueEntry == tracker.CurrentRival);
			// Shows the gap while the rival is ahead, otherwise the player's own score: rival 1200
			// and player 1000 gives 200, while player 1500 and rival 1200 gives 1500.
			long rivalScore = tracker.RivalScore - tracker.PlayerScore > 0 ? tracker.RivalScore - tracker.PlayerScore : tracker.PlayerScore;

			Player.Set(tracker.PlayerLeagueEntry, rivalScore);
			Rival.Popper.gameObject.SetActive(tracker.PlayerLeagueEntry != tracker.CurrentRival);

			Rival.Set(tracker.CurrentRival, tracker.RivalScore - tracker.PlayerScore);

			TempterLabel.text = bossTempt;
		}

		// The resources view stays visible while this screen is active and is hidden again in
		// OnDeactivated.
		App.Instance.ResourcesView.SetActive(true);
	}

	protected override void Update()
	{
		base.Update();

		if (Timer.Finished)
		{
			this.GameSession.State = GameSessionModel.GameState.Finished;
			return;
		}

		// Remaining whole seconds, rounded up: at 50 percent completion, (1 - 0.5) × 5 = 2.5 shows
		// 3.
		Countdown.text = Mathf.CeilToInt((1f - Timer.GetCompletionPercentage()) * kContinueCountdown).ToString();
	}

	public override void OnDeactivated()
	{
		base.OnDeactivated();

		App.Instance.ResourcesView.SetActive(false);
	}

	public void OnContinueClicked()
	{
		this.GameSession.ContinueRace(OpTypes.Real);
	}

	public void OnSkipContinueClicked()
	{
		// Skipping is ignored during the first 10 percent of the countdown, which is the first 0.5
		// seconds.
		if (Timer.GetCompletionPercentage() > 0.1f)
		{
			this.GameSession.State = GameSessionModel.GameState.Finished;
		}
	}
}
