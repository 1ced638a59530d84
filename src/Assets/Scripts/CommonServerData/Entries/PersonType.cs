namespace Assets.Scripts.CommonServerData.Entries
{
    /// <summary>
    /// Person classes. The six playable classes are 1 to 6 in the order of the rating arrays
    /// (PlayerPersistentData.SetRating, SystemAuthServer ratings, ServerLobbyManager ratings[i] =
    /// persons[i + 1]) and of the loops "for i = 1..6". The number crosses the network and the
    /// saved login data. None, Any and General are all 0: a requireClass of 0 (or an empty
    /// RequireClass, which EntryHelper.GetPersonType reads as Any) means every class.
    /// </summary>
    public enum PersonType
    {
        None = 0,
        Any = 0,
        General = 0,
        Machinegunner = 1,
        Rocketeer = 2,
        Flamethrower = 3,
        Plasmagun = 4,
        Shotgun = 5,
        Sniper = 6,
        Riflemen = 7,
        Healer = 8,
        Grenadier = 9,
        Engineer = 10,
    }
}
