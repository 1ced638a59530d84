/*
 * Carries the social network setup between server and client over uLink BitStreams and hands out
 * the one-time rewards tied to social buttons. SocialNetwork and its SocialButton entries are
 * built from XML, and each network keeps its buttons keyed by FreeButtonType. GetListRewardGroup
 * turns every button into a RewardGroup with its rewards and a taken flag. GivePrize grants a
 * button's rewards once per login, using the button's UniqId as the marker. Each Serialize has a
 * DeSerialize that must read the same fields in the same order.
 */
using uLink;
using System.Collections.Generic;
using Assets.Scripts.CommonServerData.Entries;

class ClientSocialInfo
{
    public string requestUrl;
    public string requestType;
    public List<SocialNetwork> socialNetworks;

    public ClientSocialInfo()
    {
    }

    /// <summary>
    /// Wire order: request URL, request type, network count, then each network as written by
    /// SocialNetwork.Serialize. socialNetworks must be set before sending; the parameterless
    /// constructor leaves it null.
    /// </summary>
    public static void Serialize(BitStream stream, object value, params object[] codecOptions)
    {
        ClientSocialInfo info = (ClientSocialInfo)value;
        stream.Write<string>(info.requestUrl);
        stream.Write<string>(info.requestType);
        stream.Write<int>(info.socialNetworks.Count);
        foreach (SocialNetwork network in info.socialNetworks)
        {
            SocialNetwork.Serialize(stream, network, codecOptions);
        }
    }

    public static object DeSerialize(BitStream stream, params object[] codecOptions)
    {
        ClientSocialInfo info = new ClientSocialInfo();

        info.requestUrl = stream.Read<string>();
        info.requestType = stream.Read<string>();
        // The list is created here so a count of zero still yields an empty list rather than null.
        info.socialNetworks = new List<SocialNetwork>();
        int count = stream.Read<int>();
        for (int i = 0; i < count; ++i)
        {
            SocialNetwork network = (SocialNetwork)SocialNetwork.DeSerialize(stream, codecOptions);
            info.socialNetworks.Add(network);
        }

        return info;
    }
}

class SocialNetwork
{
    public string Name;
    public string Title;
    public string ExternMode;
    public string DevName;
    public int Id;
    /// <summary>
    /// Keyed by button type, so two Button nodes of the same type keep only the later one.
    /// </summary>
    public Dictionary<FreeButtonType, SocialButton> buttons = new Dictionary<FreeButtonType, SocialButton>();
    public Dictionary<string,string> networkParameters = new Dictionary<string,string>();

    public SocialNetwork()
    {
    }

    public SocialNetwork(System.Xml.XmlNode node)
    {
        Name = Assets.Scripts.Utils.Common.XmlUtils.getString(node, "Name", string.Empty);
        // DevName falls back to Name when absent; it is not part of the wire format, so a
        // deserialized network has DevName null.
        DevName = Assets.Scripts.Utils.Common.XmlUtils.getString(node, "DevName", Name);
        Title = Assets.Scripts.Utils.Common.XmlUtils.getString(node, "Title", string.Empty);
        ExternMode = Assets.Scripts.Utils.Common.XmlUtils.getString(node, "ExternMode", string.Empty);
        Id = Assets.Scripts.Utils.Common.XmlUtils.getInt(node, "Id", 0);
        
        foreach (System.Xml.XmlNode buttonNode in node)
        {
            if (buttonNode.Name == "Button")
            {
                // The type string is lowercased before EntryHelper maps it to FreeButtonType.
                FreeButtonType btnType = EntryHelper.GetFreeButtonType(Assets.Scripts.Utils.Common.XmlUtils.getString(buttonNode, "FreeButtonType", string.Empty).ToLower());
                SocialButton button = new SocialButton(buttonNode);
                buttons[btnType] = button;
            
                // Params are children of the network node, not the button node. They are rebuilt
                // for every button, so the last pass wins. With no Button child, networkParameters
                // stays empty.
                networkParameters = new Dictionary<string,string>();
                foreach (System.Xml.XmlNode subNode in node)
                {
                    if (subNode.Name == "Param")
                    {
                        string key = Assets.Scripts.Utils.Common.XmlUtils.getString(subNode, "Key", string.Empty);
                        string value = Assets.Scripts.Utils.Common.XmlUtils.getString(subNode, "Value", string.Empty);
                        networkParameters[key] = value;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds one RewardGroup per button, with the button type as its Id and the rewards
    /// GamePrize.GetRewards returns for this login and its person. It reads each button's prizes,
    /// which only the XML constructor of SocialButton sets; a deserialized button has prizes null.
    /// The groups' parameters stay empty.
    /// </summary>
    internal List<RewardGroup> GetListRewardGroup(LobbyLogin login, Assets.Scripts.CommonServerData.ServerDataCollections sdc)
    {
        List<RewardGroup> groups = new List<RewardGroup>();

        foreach (KeyValuePair<FreeButtonType, SocialButton> button in buttons)
        {
            List<Reward> rewards = GamePrize.GetRewards(button.Value.prizes, sdc, login, login.Person);
            FreeButtonType id = button.Key;

            // Taken tells whether the login already got this button's reward (GivePrize).
            RewardGroup rwdGroup = new RewardGroup((int)id, rewards, login.HaveUniqBonus(button.Value.UniqId), button.Value.UniqId);
            groups.Add(rwdGroup);
        }
        return groups;
    }

    /// <summary>
    /// A type with no button throws KeyNotFoundException from the dictionary lookup. Each reward is
    /// granted with FriendGift as the currency source, and only afterwards is UniqId recorded on
    /// the login, so a later call for the same button grants nothing.
    /// </summary>
    internal void GivePrize(FreeButtonType type, LobbyLogin login, Assets.Scripts.CommonServerData.ServerDataCollections sdc)
    {
        SocialButton btn = buttons[type];
        if (login.HaveUniqBonus(btn.UniqId) == false)
        {
            List<Reward> rewards = GamePrize.GetRewards(btn.prizes, sdc, login, login.Person);
            foreach (Reward r in rewards)
            {
                sdc.AddGameBonus(login, r, GetCurrencySource.FriendGift);
            }
            login.AddUniqBonus(btn.UniqId);
        }
    }

    /// <summary>
    /// Wire order: Id, Name, Title, ExternMode, parameter count and key/value pairs, button count,
    /// then for each button its type as an int followed by the button body.
    /// </summary>
    public static void Serialize(BitStream stream, object value, params object[] codecOptions)
    {
        SocialNetwork network = (SocialNetwork)value;
        stream.Write<int>(network.Id);
        stream.Write<string>(network.Name);
        stream.Write<string>(network.Title);
        stream.Write<string>(network.ExternMode);
        stream.Write<int>(network.networkParameters.Count);
        foreach (KeyValuePair<string, string> kvpParam in network.networkParameters)
        {
            stream.Write<string>(kvpParam.Key);
            stream.Write<string>(kvpParam.Value);
        }

        stream.Write<int>(network.buttons.Count);
        foreach (KeyValuePair<FreeButtonType, SocialButton> kvp in network.buttons)
        {
            stream.Write<int>((int)kvp.Key);
            SocialButton.Serialize(stream, kvp.Value, codecOptions);
        }
    }

    public static object DeSerialize(BitStream stream, params object[] codecOptions)
    {
        SocialNetwork network = new SocialNetwork();
        network.Id = stream.Read<int>();
        network.Name = stream.Read<string>();
        network.Title = stream.Read<string>();
        network.ExternMode = stream.Read<string>();

        int parCount = stream.Read<int>();
        network.networkParameters = new Dictionary<string, string>();
        for (int i = 0; i < parCount; i++)
        {
            string key = stream.Read<string>();
            string val = stream.Read<string>();
            network.networkParameters[key] = val;
        }

        int count = stream.Read<int>();
        network.buttons = new Dictionary<FreeButtonType, SocialButton>();

        for (int iBtn = 0; iBtn < count; ++iBtn)
        {
            FreeButtonType type = (FreeButtonType)stream.Read<int>();
            // The type read just before mirrors Serialize, which writes the key ahead of each
            // SocialButton.
            SocialButton but = (SocialButton)SocialButton.DeSerialize(stream, null);
            network.buttons[type] = but;
        }
        return network;
    }

    /// <summary>
    /// One free-reward button: its prizes, the UniqId that marks it as claimed on a login, an
    /// enabled flag and its own Param key/value pairs.
    /// </summary>
    public class SocialButton
    {
        public List<GamePrize> prizes;
        public int UniqId;
        public bool Enabled;
        public Dictionary<string, string> buttonParameters;

        public SocialButton()
        {
        }

        public SocialButton(System.Xml.XmlNode node)
        {
            FreeButtonType btnType = EntryHelper.GetFreeButtonType(Assets.Scripts.Utils.Common.XmlUtils.getString(node, "FreeButtonType", string.Empty).ToLower());
            // UniqId defaults to -1 and Enabled to true when absent.
            UniqId = Assets.Scripts.Utils.Common.XmlUtils.getInt(node, "UniqId", -1);
            Enabled = Assets.Scripts.Utils.Common.XmlUtils.GetBoolean(node, "Enabled", true);

            prizes = GamePrize.GetGamePrizeList(node);
            buttonParameters = new Dictionary<string, string>();
            foreach (System.Xml.XmlNode subNode in node)
            {
                if (subNode.Name == "Param")
                {
                    string key = Assets.Scripts.Utils.Common.XmlUtils.getString(subNode, "Key", string.Empty);
                    string value = Assets.Scripts.Utils.Common.XmlUtils.getString(subNode, "Value", string.Empty);
                    buttonParameters[key] = value;
                }
            }
        }

        /// <summary>
        /// Sends only Enabled and the button parameters; prizes and UniqId are not written, so
        /// DeSerialize leaves prizes null and UniqId 0.
        /// </summary>
        public static void Serialize(BitStream stream, object value, params object[] codecOptions)
        {
            SocialNetwork.SocialButton btn = (SocialNetwork.SocialButton)value;
            stream.Write<bool>(btn.Enabled);
            stream.Write<int>(btn.buttonParameters.Count);
            foreach (KeyValuePair<string, string> kvpParam in btn.buttonParameters)
            {
                stream.Write<string>(kvpParam.Key);
                stream.Write<string>(kvpParam.Value);
            }
        }

        public static object DeSerialize(BitStream stream, params object[] codecOptions)
        {
            SocialNetwork.SocialButton button = new SocialNetwork.SocialButton();
            button.Enabled = stream.Read<bool>();
            int count = stream.Read<int>();
            button.buttonParameters = new Dictionary<string, string>();
            for (int i = 0; i < count; i++)
            {
                string key = stream.Read<string>();
                string val = stream.Read<string>();
                button.buttonParameters[key] = val;
            }
            return button;
        }
    }
}

/// <summary>
/// Wire form of one button's rewards as offered to a login: its Id, UniqId, the reward list,
/// whether it was already taken, and extra parameters.
/// </summary>
class RewardGroup
{
    public int UniqId;
    public int Id;
    public List<Reward> RewardList = new List<Reward>();
    public bool Taken;
    public Dictionary<string, string> parameters = new Dictionary<string, string>();

    /// <summary>
    /// Used by DeSerialize; RewardList and parameters come from their field initializers, so the
    /// loops there can Add straight away.
    /// </summary>
    private RewardGroup()
    {
    }

    public RewardGroup(int Id, List<Reward> rewardList, bool taken, int UniqId)
    {
        this.Id = Id;
        // The caller's list is stored as is, replacing the empty default; parameters stays empty
        // for groups built this way.
        this.RewardList = rewardList;
        this.Taken = taken;
        this.UniqId = UniqId;
    }

    public static void Serialize(BitStream stream, object value, params object[] codecOptions)
    {
        RewardGroup group = (RewardGroup)value;
        
        // Wire order: Id, UniqId, reward count and each Reward, Taken, then parameter count and
        // pairs; DeSerialize reads them back in this order.
        stream.Write<int>(group.Id);
        stream.Write<int>(group.UniqId);

        stream.Write<int>(group.RewardList.Count);
        foreach (Reward r in group.RewardList)
        {
            r.Serialize(stream);
        }
        stream.Write<bool>(group.Taken);

        stream.Write<int>(group.parameters.Count);
        foreach (KeyValuePair<string, string> kvpParam in group.parameters)
        {
            stream.Write<string>(kvpParam.Key);
            stream.Write<string>(kvpParam.Value);
        }
    }

    public static object DeSerialize(BitStream stream, params object[] codecOptions)
    {
        RewardGroup group = new RewardGroup();
        group.Id = stream.Read<int>();
        group.UniqId = stream.Read<int>();

        int count = stream.Read<int>();
        for (int i = 0; i < count; ++i)
        {
            group.RewardList.Add(new Reward(stream));
        }
        group.Taken = stream.Read<bool>();

        int parameterCount = stream.Read<int>();
        for (int i = 0; i < parameterCount; i++)
        {
            string key = stream.Read<string>();
            string value = stream.Read<string>();
            // Add throws on a repeated key; keys written from a dictionary are unique.
            group.parameters.Add(key, value);
        }

        return group;
    }
}
