/*
 * Keeps an in-memory list of invitations between pairs of login ids and reports their status to
 * clients. CanInvite rejects self-invites and any pair already recorded in either direction.
 * CreateInvite appends an Invited record without checking, so callers run CanInvite first to keep
 * one record per pair. HaveInvite finds a record by inviter and invitee and marks it Friends as a
 * side effect. UpdateStatuses then pushes each record involving a given person to that person's
 * owner over RPC.
 */
using System.Collections.Generic;
using Assets.Scripts.CommonServerData;
using Assets.Scripts.CommonServerData.Entries;
using Assets.Scripts.InstanceServer;
using Jboy;
using UnityEngine;
using uLink;
using Component = UnityEngine.Component;
using NetworkView = uLink.NetworkView;
using Network = uLink.Network;
using NetworkStatus = uLink.NetworkStatus;

namespace Assets.Scripts.InstanceServer
{
    internal class LocationFriends
    {
        /// <summary>
        /// One invitation: loginId sent it and inviteloginId received it. The status is held from
        /// the sender's point of view, and UpdateStatuses translates it for the receiver.
        /// </summary>
        class LocationFriendInfos
        {
            public int loginId;
            public int inviteloginId;
            public LocationFriendStatus status;
        }
        /// <summary>
        /// Every method searches this list linearly, and nothing in this class removes entries.
        /// </summary>
        List<LocationFriendInfos> locationFriendInfos = new List<LocationFriendInfos>();

        internal bool CanInvite(int loginId, int invitedLoginId)
        {
            if (loginId == invitedLoginId)
            {
                return false;
            }
            foreach (var item in locationFriendInfos)
            {
                // Both directions are checked, so once A has invited B, B cannot also invite A.
                if (item.loginId == loginId && item.inviteloginId == invitedLoginId)
                {
                    return false;
                }
                if (item.inviteloginId == loginId && item.loginId == invitedLoginId)
                {
                    return false;
                }
            }
            return true;
        }

        internal void CreateInvite(int loginId, int invitedLoginId)
        {
            LocationFriendInfos info = new LocationFriendInfos();
            info.loginId = loginId;
            info.inviteloginId = invitedLoginId;
            info.status = LocationFriendStatus.Invited;
            locationFriendInfos.Add(info);
        }

        /// <summary>
        /// For every record that includes the person, sends the other login id and a status to the
        /// owner of the person's NetworkView, raising the RPC on listener. Example: record (A
        /// invited B, Invited) sends B with Invited to A, and A with Recieved to B; after
        /// HaveInvite(A, B), both sides get Friends.
        /// </summary>
        internal void UpdateStatuses(ServerPersonBehaviour serverPersonBehaviour, NetworkView listener)
        {
            foreach (var item in locationFriendInfos)
            {
                if (item.loginId == serverPersonBehaviour.LoginId)
                {
                    NetworkView myView = serverPersonBehaviour.GetComponent<NetworkView>();
                    if (myView != null)
                    {
                        SendRpc("LocationFriendStatusChange", listener, myView, item.inviteloginId, item.status);
                    }
                }
                else
                    if (item.inviteloginId == serverPersonBehaviour.LoginId)
                    {
                        NetworkView myView = serverPersonBehaviour.GetComponent<NetworkView>();
                        if (myView != null)
                        {
                            LocationFriendStatus otherStatus = LocationFriendStatus.Friends;
                            if (item.status == LocationFriendStatus.Invited)
                            {
                                otherStatus = LocationFriendStatus.Recieved;
                            }
                            SendRpc("LocationFriendStatusChange", listener, myView, item.loginId, otherStatus);
                        }
                    }
            }
        }

        /// <summary>
        /// Silently drops the call unless the network is connected and both views exist; nothing is
        /// queued for later.
        /// </summary>
        private void SendRpc(string name, NetworkView listener, NetworkView view, params object[] param)
        {
            if (Network.status == NetworkStatus.Connected && view != null && listener != null)
            {
                listener.RPC(name, view.owner, param);
            }
        }

        internal bool HaveInvite(int loginId, int invitedLoginId, bool receive)
        {
            if (loginId == invitedLoginId)
            {
                return false;
            }
            for (int i = 0; i < locationFriendInfos.Count; i++)
            {
                var item = locationFriendInfos[i];
                // Only the inviter-to-invitee direction matches, so HaveInvite(B, A) returns false
                // and leaves A's invite to B unchanged.
                if (item.loginId == loginId && item.inviteloginId == invitedLoginId)
                {
                    item.status = LocationFriendStatus.Friends;
                    return true;
                }
            }
            return false;
        }
    }
}
