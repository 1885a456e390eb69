/*
 * Tracks two time-based recharge meters, one for jobs and one for keys, each as a progress value
 * tied to an anchor timestamp, where one whole unit of progress equals one charge. Progress grows
 * linearly with elapsed seconds, scaled by a multiplier and divided by a configured recharge
 * period. The Get method projects progress to a given moment without changing state, while the
 * Advance method commits that projection and moves the anchor. Reset anchors at server time with
 * zero progress, and Set restores both values from a Unix-millisecond timestamp.
 */
using System;
using UnityEngine;

public class JobCharger {
    public DateTime JobChargeTime { get; private set; }
    public float JobChargeProgress { get; private set; }

    public JobCharger() {
        Reset();
    }

    /// <summary>
    /// Copies both anchor and progress, so the new instance advances independently of the source.
    /// </summary>
    public JobCharger(JobCharger jobCharger) {
        JobChargeTime = jobCharger.JobChargeTime;
        JobChargeProgress = jobCharger.JobChargeProgress;
    }

    public float GetJobChargeProgress(DateTime now, float multiplier) {
        int chargeTime = GameConfigHandler.Instance.Data.GlobalConfig.JobRechargeSeconds;
        // Example: with JobRechargeSeconds 600, 300 seconds elapsed and multiplier 2, this adds
        // 300*2/600 = 1.0 charge to the stored progress.
        return JobChargeProgress + ((float)(now - JobChargeTime).TotalSeconds * multiplier)/((float)chargeTime);
    }

    public void Reset() {
        JobChargeTime = ServerTime.Instance.GetCurrentTime();
        JobChargeProgress = 0;
    }

    public void Set(long jobChargeTsMs, float jobChargeProgress) {
        JobChargeTime = DateUtils.UnixMsToDateTime(jobChargeTsMs);
        JobChargeProgress = jobChargeProgress;
    }

    public void AdvanceJobChargeTime(DateTime targetTime, float multiplier) {
        TimeSpan timeSpan = targetTime - JobChargeTime;
        string debugMessage = "AdvanceJobChargeTime was at " + JobChargeProgress + "@" + JobChargeTime + " using " + multiplier + "x multipler ";

        int chargeTime = GameConfigHandler.Instance.Data.GlobalConfig.JobRechargeSeconds;
        // Moving the anchor to targetTime means later projections or advances count only time
        // after this point, so the same interval is not added twice.
        JobChargeTime = targetTime;
        float advanceProgress = (float) timeSpan.TotalSeconds / chargeTime;
        JobChargeProgress += advanceProgress*multiplier;

        debugMessage += " advanced to " + JobChargeProgress + "@" + JobChargeTime;
        Logger.InfoCh("res", debugMessage);
    }

    public void ConsumeOneCharge() {
        JobChargeProgress--;
    }
}

public class KeyCharger {
    public DateTime KeyChargeTime { get; private set; }
    public float KeyChargeProgress { get; private set; }

    public KeyCharger() {
        Reset();
    }

    public KeyCharger(KeyCharger keyCharger) {
        KeyChargeTime = keyCharger.KeyChargeTime;
        KeyChargeProgress = keyCharger.KeyChargeProgress;
    }

    /// <summary>
    /// Same formula as the job meter, but the period comes from KeyRechargeSeconds.
    /// </summary>
    public float GetKeyChargeProgress(DateTime now, float multiplier) {
        int chargeTime = GameConfigHandler.Instance.Data.GlobalConfig.KeyRechargeSeconds;
        return KeyChargeProgress + ((float)(now - KeyChargeTime).TotalSeconds * multiplier) / ((float)chargeTime);
    }

    public void Reset() {
        KeyChargeTime = ServerTime.Instance.GetCurrentTime();
        KeyChargeProgress = 0;
    }

    public void Set(long keyChargeTsMs, float keyChargeProgress) {
        KeyChargeTime = DateUtils.UnixMsToDateTime(keyChargeTsMs);
        KeyChargeProgress = keyChargeProgress;
    }

    public void AdvanceKeyChargeTime(DateTime targetTime, float multiplier) {
        TimeSpan timeSpan = targetTime - KeyChargeTime;
        string debugMessage = "AdvanceKeyChargeTime was at " + KeyChargeProgress + "@" + KeyChargeTime + " using " + multiplier + "x multipler ";

        int chargeTime = GameConfigHandler.Instance.Data.GlobalConfig.KeyRechargeSeconds;
        KeyChargeTime = targetTime;
        float advanceProgress = (float) timeSpan.TotalSeconds / chargeTime;
        KeyChargeProgress += advanceProgress*multiplier;

        debugMessage += " advanced to " + KeyChargeProgress + "@" + KeyChargeTime;
        Logger.DebugCh("res", debugMessage);
    }

    public void ConsumeOneCharge() {
        KeyChargeProgress--;
    }
}
