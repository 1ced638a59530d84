/*
 * Lets a player play without a social account: login reports success with the device's unique
 * identifier as the login id, and the friend, invite and post calls only write a debug message.
 */
using System;
using UnityEngine;
class GuestSocialNetwork : ISocialNetwork
{

  public override void Login(EventHandler<SocialEventArgs> onSuccess, EventHandler<SocialEventArgs> onFailure)
  {
    // No failure handler is ever called, and a null success handler makes Login do nothing.
    if (onSuccess != null)
      onSuccess(this, new SocialEventArgs() { LoginId = SystemInfo.deviceUniqueIdentifier });
  }

  public override void GetFriends(string filterUrl, string filterText, string externMod)
  {
    Sos.Debug("You're guest. Please log in some actual social network");
  }

  public override void Invite(string inviteParam, string externMod)
  {
    Sos.Debug("You're guest. Please log in some actual social network");
  }

  public override void Public(string publicParam, string publicText, string externMod)
  {
    Sos.Debug("You're guest. Please log in some actual social network");
  }
}
