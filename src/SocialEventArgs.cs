/*
 * Carries the outcome of a social login: the login id handed to the lobby and the network it came
 * from.
 */
using System;

internal class SocialEventArgs : EventArgs
{
    public string LoginId;
    public SocialNetworkType Type;
}
