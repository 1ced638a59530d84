/*
 * Defines the common contract for social-network backends. A caller picks a backend, calls Start
 * once, then uses Login, GetFriends, Invite, Notice or Public. Results arrive later through the
 * OnFriendListReceived and OnInviteReceived events. Derived classes parse raw replies with
 * ParseFriends or ParseInvite and publish them through the protected Raise methods, so the events
 * are invoked only from this base class.
 */
using System;
using System.Collections.Generic;

internal abstract class ISocialNetwork
{
    public delegate void FriendListHandler(FriendCallback callback, List<SocialFriendInfo> friends);

    public delegate void InviteHandler(string inviteId);

    public event FriendListHandler OnFriendListReceived;

    public event InviteHandler OnInviteReceived;

    protected EventHandler<SocialEventArgs> onLoginSuccess;
    protected EventHandler<SocialEventArgs> onLoginFailure;

    public virtual void Start()
    {
    }

    /// <summary>
    /// Only stores the callbacks, either of which may be null. A derived backend must override this
    /// to start the real login and later invoke onLoginSuccess or onLoginFailure itself.
    /// </summary>
    public virtual void Login(EventHandler<SocialEventArgs> onSuccess, EventHandler<SocialEventArgs> onFailure)
    {
        onLoginSuccess = onSuccess;
        onLoginFailure = onFailure;
    }

    public virtual void SendFriends()
    {
    }

    /// <summary>
    /// The gift, group, guild and silent variants all fall back to an unfiltered GetFriends for the
    /// one externMod. A backend that does not override them cannot tell them apart.
    /// </summary>
    public virtual void GetGiftFriends(string externMod)
    {
        GetFriends(string.Empty, string.Empty, externMod);
    }

    public virtual void GetGroupFriends(string externMod)
    {
        GetFriends(string.Empty, string.Empty, externMod);
    }

    public virtual void GetGuildFriends(string externMod)
    {
        GetFriends(string.Empty, string.Empty, externMod);
    }

    public virtual void GetSilentFriends(string externMod)
    {
        GetFriends(string.Empty, string.Empty, externMod);
    }

    public abstract void GetFriends(string filterUrl, string filterText, string externMod);

    /// <summary>
    /// Does a linear scan with an exact, case-sensitive comparison against Id, and returns false
    /// for an empty list.
    /// </summary>
    public static bool FindFriend(List<SocialFriendInfo> friends, string externId)
    {
        for (var i = 0; i < friends.Count; i++)
        {
            if (friends[i].Id == externId)
            {
                return true;
            }
        }

        return false;
    }

    protected virtual List<SocialFriendInfo> ParseFriends(string json)
    {
        return null;
    }

    protected void RaiseOnFriendListReceived(FriendCallback callback, List<SocialFriendInfo> friends)
    {
        // The null check lets this run safely when nothing has subscribed to the event.
        if (OnFriendListReceived != null)
        {
            OnFriendListReceived(callback, friends);
        }
    }

    public abstract void Invite(string inviteParam, string externMod);

    protected virtual string ParseInvite(string json)
    {
        return null;
    }

    protected void RaiseOnInviteReceived(string inviteId)
    {
        if (OnInviteReceived != null)
        {
            OnInviteReceived(inviteId);
        }
    }

    public virtual void Notice(string notifyParam, string externMod)
    {
    }

    public abstract void Public(string publicParam, string publicText, string externMod);
}
