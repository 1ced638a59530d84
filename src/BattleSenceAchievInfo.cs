/// <summary>
/// Per-player timer for the battle-sense achievement. The first damage since the last OnDie records
/// damageTime. Once more than time seconds have passed with the flag still set, Check asks
/// AchievementManager to award the achievement.
/// </summary>
internal class BattleSenceAchievInfo
{
    public int time;
    public bool haveDamage;
    public float damageTime;

    //  methods
    internal void OnDie()
    {
        haveDamage = false;
    }

    internal void OnGetDamage()
    {
        if(haveDamage)
        {
            return;
        }
        haveDamage = true;
        damageTime = UnityEngine.Time.time;
    }

    internal void Check(ServerPersonBehaviour serverPersonBehaviour)
    {
        if(haveDamage && damageTime + time < UnityEngine.Time.time)
        {
            AchievementManager.CheckAndAddBattleStateAchievement(serverPersonBehaviour);
        }
    }
}
