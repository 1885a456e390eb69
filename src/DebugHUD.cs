/*
 * Debug overlay shown only while playing; each frame it writes the elapsed session time, the
 * active vehicle's DPS and an estimated NPC rate built from the first NPC's health, vehicle power
 * and spawn intervals.
 */
using UnityEngine;
using com.torvinex.pangolin.cms.logic;
using com.torvinex.pangolin.model;
using UnityEngine.UI;

public class DebugHUD : BaseHUD {

    public override bool IsRequiredState( GameSessionModel.GameState state ) {
        return state == GameSessionModel.GameState.Playing;
    }

    public override void OnActivated() {
    }

    public Text DebugHpDpsText;

    protected override void Update() {
        base.Update();

        float myDps = GameSession.ActiveVehicle.DPS;
        float npcHP = GameConfigHandler.Instance.Data.NpcVehicleDatabase[0].health * GameSession.ActiveVehicle.Power * GameSession.EnemyPowerMultiplier;
        // Midpoint of the spawn interval range, divided by the vehicle's move speed and scaled by
        // the NPC health.
        float npcDps = Mathf.Lerp(GameSession.ActiveZoneFauna.MinVehicleSpawnInterval, GameSession.ActiveZoneFauna.MaxVehicleSpawnInterval, 0.5f) / GameSession.ActiveVehicle.FinalMoveSpeed * npcHP;

        // With myDps 12 and npcDps 8.5 the second line reads "12.0dp/s > 8.5hp/s".
        DebugHpDpsText.text = string.Format("{0:0.0}secs\n{1:0.0}dp/s {2} {3:0.0}hp/s",
                                            Time.time - GameSession.StartTime,
                                            myDps,
                                            myDps < npcDps ? "<" : ">",
                                            npcDps);
    }
}
