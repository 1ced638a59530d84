/// <summary>
/// Free award ids, in the numbering of FreeButtonType: a RewardGroup's Id is the
/// (int)FreeButtonType of its button (ClientSocialInfo.GetListRewardGroup). GameAccouns is the
/// award for joining the game's group (FreeButtonType.GameGroup).
/// </summary>
public enum PrizeType
{
    GameAccouns = 3,
}
