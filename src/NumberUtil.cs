using System;

public static class NumberUtil
{
    /// <summary>
    /// A translated bonus such as "+25%" (lang key "bonus-percent", parameter Percent).
    /// </summary>
    public static string TranBonusPercent(int percent)
    {
        return Lang.Tran("bonus-percent", "Percent", percent.ToString(), "+[Percent]%");
    }

    /// <summary>
    /// A multiplier shown as its bonus: 1.5 gives "+50%". Null when the multiplier gives no bonus
    /// (1 or less, or under half a percent above 1).
    /// </summary>
    public static string TranMultiplierAsBonusPercent(float multiplier)
    {
        int percent = (int)Math.Round((multiplier - 1f) * 100f, MidpointRounding.AwayFromZero);
        return percent > 0 ? TranBonusPercent(percent) : null;
    }
}
