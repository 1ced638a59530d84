/*
 * Network data receiver adding nothing to its base class.
 */
using Assets.Scripts.CommonServerData.Entries;

using UnityEngine;


internal class BoosterDataReceiver : INetworkDataReceiver
{
    public BoosterDataReceiver()
    {

    }
}
