using com.torvinex.pangolin.config;

/// <summary>
/// A dialog that reveals a chest's rewards. The amounts scale by the player's level at the time of
/// the reward; with useConfirmButton the player confirms each reward.
/// </summary>
public interface IChestRewardDialog
{
    void Show(ChestTemplate chest, Reward[] rewards, int playerLevelAtTimeOfReward, bool useConfirmButton);
}
