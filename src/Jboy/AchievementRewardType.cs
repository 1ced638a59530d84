namespace Jboy
{
	/// <summary>
	/// How an achievement reward panel shows a reward. AchievementFrame casts a Reward's
	/// RewardType number to it, so each member has the number of the RewardType of the same name.
	/// </summary>
	public enum AchievementRewardType
	{
		None = (int)RewardType.None,
		Gold = (int)RewardType.Gold,
		Diamonds = (int)RewardType.Diamonds,
		Item = (int)RewardType.Item,
	}
}
