/// <summary>
/// The reward dialog of gacha chests (UIPrefabs/GatchaRewardDialog): the same reveal as the
/// currency dialog, with the gacha prefab's own art.
/// </summary>
public class GachaRewardDialog : CurrencyRewardDialog
{
}
