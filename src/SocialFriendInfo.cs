/*
 * Holds one friend entry, built either from a decoded JSON hashtable of an external network or
 * from the game's own Dorrenix friend data. The FriendJson setter is the parser: it copies known
 * keys into typed fields. The getter returns the stored table or, for Dorrenix entries with no
 * table, rebuilds one from the fields. Fields a source does not supply keep their defaults, with
 * -1 marking an unknown login id, level, rating, group or affiliate id.
 */
using System;
using System.Collections;
using Assets.Scripts.CommonServerData.Entries;

internal class SocialFriendInfo
{
    private string id = string.Empty;
    private string social = string.Empty;
    private string name = string.Empty;
    private string url = string.Empty;
    private int loginId = -1;
    private string loginName = string.Empty;
    private int loginLevel = -1;
    /// <summary>
    /// status, groupAvailable, gameType, guildStatus, guildName, loginRating, guildRequestStatus
    /// and isRequestForMaster are filled by no parser or constructor here, only through their
    /// setters. They start at their defaults: groupAvailable true and loginRating -1.
    /// </summary>
    private GiftStatus status;
    private int groupId = -1;
    private bool groupAvailable = true;
    private int groupCount;
    private bool isLobby;
    private GroupStatus groupStatus;
    private GameType gameType;
    private readonly bool facebookMobile;
    private string currency = string.Empty;
    private int affilateId = -1;
    private GuildStatus guildStatus;
    private string guildName = string.Empty;
    private PersonType personType;
    private bool isDorrenix;
    private string gameSid = string.Empty;
    private int loginRating = -1;
    private string gameMod = string.Empty;
    private GuildRequestStatus guildRequestStatus;
    /// <summary>
    /// The table last assigned to FriendJson. It is null for entries created by the Dorrenix
    /// constructors.
    /// </summary>
    private Hashtable friend;
    private bool online;
    private bool user;
    private bool loginOnline;
    private bool isRequestForMaster;

    /// <summary>
    /// Assigning through FriendJson rather than the field runs the parser, so all typed fields are
    /// filled before the constructor returns. facebookMobile is stored separately because the
    /// parser does not read it.
    /// </summary>
    public SocialFriendInfo(Hashtable hashtable, bool facebookMobile)
    {
        FriendJson = hashtable;
        this.facebookMobile = facebookMobile;
    }

    public SocialFriendInfo(Hashtable hashtable) : this(hashtable, false)
    {
    }

    /// <summary>
    /// Builds a Dorrenix entry without a table. The FriendJson getter then synthesizes one from
    /// loginId, name, loginLevel and personType.
    /// </summary>
    public SocialFriendInfo(int loginId, String personName, int loginLevel, PersonType personType)
    {
        this.loginId = loginId;
        name = personName;
        this.loginLevel = loginLevel;
        this.personType = personType;
        isDorrenix = true;
        social = "getthegun";
    }

    /// <summary>
    /// Maps FriendDorrenixInfo into the shared fields. loginLevel is taken from SkillId, and the
    /// group id, count, lobby flag and group status are filled only by this constructor.
    /// </summary>
    public SocialFriendInfo(FriendDorrenixInfo info)
    {
        loginId = info.LoginId;
        name = info.Name;
        loginLevel = info.SkillId;
        groupId = info.GroupId;
        groupCount = info.Count;
        isLobby = info.IsLobby;
        groupStatus = info.Status;
        personType = info.Type;
        isDorrenix = true;
        social = "getthegun";
    }

    /// <summary>
    /// Rebuilt on every read, so changes made through Name or LoginLevel appear in the next table.
    /// personType is stored as its int value, and externMod as the same literal the Dorrenix
    /// constructors put in social. Example: loginId 42 and level 7 give a table with loginId 42,
    /// loginLevel 7 and isDorrenix true.
    /// </summary>
    private Hashtable DorrenixFriendJson
    {
        get
        {
            Hashtable hashtable = new Hashtable();
            hashtable["loginId"] = loginId;
            hashtable["externName"] = name;
            hashtable["loginLevel"] = loginLevel;
            hashtable["personType"] = (int) personType;
            hashtable["isDorrenix"] = true;
            hashtable["externMod"] = "getthegun";
            return hashtable;
        }
    }

    public Hashtable FriendJson
    {
        // A stored table always wins. The synthesized table is used only while friend is null and
        // the entry is Dorrenix; otherwise the getter returns null.
        get { return (friend == null && isDorrenix) ? DorrenixFriendJson : friend; }
        set
        {
            friend = value;
            // Each key is optional and is read only when its value has the expected runtime type.
            // A wrong type leaves the previous field value in place.
            if (friend != null)
            {
                // externId and externMod accept any value type through ToString, unlike the other
                // string keys, which must already be strings.
                if (friend.ContainsKey("externId"))
                {
                    object obj = friend["externId"];
                    id = obj.ToString();
                }

                if (friend.ContainsKey("externMod"))
                {
                    object obj = friend["externMod"];
                    social = obj.ToString();
                }

                if (friend.ContainsKey("externName"))
                {
                    object obj = friend["externName"];
                    if (obj is string)
                    {
                        name = obj.ToString();
                    }
                }

                // Numbers are expected as double, as the JSON decoder yields them. The value is
                // truncated to int and only exactly 1 counts as true: 1.0 gives true, while 0.0,
                // 2.0 or 0.5 give false.
                if (friend.ContainsKey("externOnline"))
                {
                    object obj = friend["externOnline"];
                    if (obj is double)
                    {
                        online = ((int) (double) obj == 1) ? true : false;
                    }
                }

                if (friend.ContainsKey("externPhoto"))
                {
                    object obj = friend["externPhoto"];
                    if (obj is string)
                    {
                        url = obj.ToString();
                    }
                }

                if (friend.ContainsKey("externUser"))
                {
                    object obj = friend["externUser"];
                    if (obj is double)
                    {
                        user = ((int) (double) obj == 1) ? true : false;
                    }
                }

                if (friend.ContainsKey("externCurrency"))
                {
                    object obj = friend["externCurrency"];
                    if (obj is string)
                    {
                        currency = obj.ToString();
                    }
                }

                // loginId, loginLevel, affiliateId and personType are truncated the same way, so
                // 12.9 becomes 12. A boxed int instead of a double is ignored.
                if (friend.ContainsKey("loginId"))
                {
                    object obj = friend["loginId"];
                    if (obj is double)
                    {
                        loginId = (int) (double) obj;
                    }
                }

                if (friend.ContainsKey("loginName"))
                {
                    object obj = friend["loginName"];
                    if (obj is string)
                    {
                        loginName = obj.ToString();
                    }
                }

                if (friend.ContainsKey("loginLevel"))
                {
                    object obj = friend["loginLevel"];
                    if (obj is double)
                    {
                        loginLevel = (int) (double) obj;
                    }
                }

                // loginOnline and isDorrenix expect real booleans, while externOnline and
                // externUser expect the numeric 0/1 form.
                if (friend.ContainsKey("loginOnline"))
                {
                    object obj = friend["loginOnline"];
                    if (obj is bool)
                    {
                        loginOnline = (bool) obj;
                    }
                }

                if (friend.ContainsKey("loginRefer"))
                {
                    object obj = friend["loginRefer"];
                    if (obj is string)
                    {
                        string loginRefer = obj.ToString();
                    }
                }

                if (friend.ContainsKey("referBonus"))
                {
                    object obj = friend["referBonus"];
                    if (obj is string)
                    {
                        string referBonus = obj.ToString();
                    }
                }

                if (friend.ContainsKey("loginExtend"))
                {
                    object obj = friend["loginExtend"];
                    if (obj is string)
                    {
                        string loginExtend = obj.ToString();
                    }
                }

                if (friend.ContainsKey("extendInvite"))
                {
                    object obj = friend["extendInvite"];
                    if (obj is string)
                    {
                        string extendInvite = obj.ToString();
                    }
                }

                if (friend.ContainsKey("affiliateId"))
                {
                    object obj = friend["affiliateId"];
                    if (obj is double)
                    {
                        affilateId = (int) (double) obj;
                    }
                }

                if (friend.ContainsKey("personType"))
                {
                    object obj = friend["personType"];
                    // The int is cast to PersonType without a range check, so an unknown number is
                    // kept as an undefined enum value.
                    if (obj is double)
                    {
                        personType = (PersonType) (int) (double) obj;
                    }
                }

                // A table can mark itself as Dorrenix. Even then the getter returns this stored
                // table, not a synthesized one.
                if (friend.ContainsKey("isDorrenix"))
                {
                    object obj = friend["isDorrenix"];
                    if (obj is bool)
                    {
                        isDorrenix = (bool) obj;
                    }
                }

                if (friend.ContainsKey("gameSid"))
                {
                    object obj = friend["gameSid"];
                    if (obj is string)
                    {
                        gameSid = obj.ToString();
                    }
                }

                if (friend.ContainsKey("gameMod"))
                {
                    object obj = friend["gameMod"];
                    if (obj is string)
                    {
                        gameMod = obj.ToString();
                    }
                }

                // The early return limits the reset below to the null case.
                return;
            }

            // Assigning null clears only the identity, presence and login fields listed here.
            // social, currency, affiliate id, person type, the Dorrenix flag, gameSid and gameMod
            // keep their earlier values.
            id = string.Empty;
            name = string.Empty;
            online = false;
            url = string.Empty;
            user = false;
            loginId = -1;
            loginLevel = -1;
            loginOnline = false;
        }
    }

    public string Id
    {
        get { return id; }
    }

    public string Social
    {
        // Entries flagged facebookMobile report facebook here even when their table held another
        // externMod. The raw social field itself is left unchanged.
        get { return facebookMobile ? "facebook" : social; }
    }

    /// <summary>
    /// Setting Name, LoginId or LoginLevel never writes back into a stored table. Only the table
    /// synthesized for Dorrenix entries reflects the new values.
    /// </summary>
    public string Name
    {
        get { return name; }
        set { name = value; }
    }

    public bool Online
    {
        get { return online; }
    }

    public string AvatarUrl
    {
        get { return url; }
        set { url = value; }
    }

    public bool IsUser
    {
        get { return user; }
        set { user = value; }
    }

    public int LoginId
    {
        get { return loginId; }
        set { loginId = value; }
    }

    public string LoginName
    {
        get { return loginName; }
    }

    public int LoginLevel
    {
        get { return loginLevel; }
        set { loginLevel = value; }
    }

    public bool LoginOnline
    {
        get { return loginOnline; }
        set { loginOnline = value; }
    }

    public GiftStatus Status
    {
        get { return status; }
        set { status = value; }
    }

    public int GroupId
    {
        get { return groupId; }
        set { groupId = value; }
    }

    public int GroupCount
    {
        get { return groupCount; }
        set { groupCount = value; }
    }

    public bool IsLobby
    {
        get { return isLobby; }
        set { isLobby = value; }
    }

    public GroupStatus GroupStatus
    {
        get { return groupStatus; }
        set { groupStatus = value; }
    }

    public bool GroupAvailable
    {
        get { return groupAvailable; }
        set { groupAvailable = value; }
    }

    public GameType GameType
    {
        get { return gameType; }
        set { gameType = value; }
    }

    public string Currency
    {
        get { return currency; }
    }

    public int AffilateId
    {
        get { return affilateId; }
    }

    public GuildStatus GuildStatus
    {
        get { return guildStatus; }
        set { guildStatus = value; }
    }

    public string GuildName
    {
        get { return guildName; }
        set { guildName = value; }
    }

    public PersonType PersonType
    {
        get { return personType; }
    }

    public bool IsDorrenix
    {
        get { return isDorrenix; }
    }

    public string GameSid
    {
        get { return gameSid; }
    }

    public int LoginRating
    {
        get { return loginRating; }
        set { loginRating = value; }
    }

    public string GameMod
    {
        get { return gameMod; }
    }

    public GuildRequestStatus GuildRequestStatus
    {
        get { return guildRequestStatus; }
        set { guildRequestStatus = value; }
    }

    public bool IsRequestForMaster
    {
        get { return isRequestForMaster; }
        set { isRequestForMaster = value; }
    }
}
