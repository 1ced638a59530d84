/*
 * Receives player-status RPCs on a networked object and passes them to the FormRpcListener held by
 * INetworkManager.Instance.Form. The isPlayer flag set by Init decides where health changes go: to
 * the form for the player object, or to the PersonDataReceiver on the view named in the message
 * otherwise. The public non-RPC methods let local code raise the same form notifications directly.
 */
using UnityEngine;
using System.Text;
using uLink;

class FormEventListener : uLink.MonoBehaviour
{

    /// <summary>
    /// Fetched in Start; the RPC handlers do not use it.
    /// </summary>
    uLink.NetworkView view;
    private bool isPlayer; // Значит этот метод на объекте, который является Player'ом. Пока уникален для OnChangeHealth

    public void Init(bool isPlayer)
    {
        this.isPlayer = isPlayer;
    }

    private void Start()
    {
        view = GetComponent<uLink.NetworkView>();
    }

    /// <summary>
    /// bHeal is inverted into the form's bHit flag; only the numeric id of the attacker view is
    /// passed on.
    /// </summary>
    [RPC]
    void OnChangeHealth(uLink.NetworkViewID viewId, float health, bool bHeal, uLink.NetworkViewID attackerViewId, DamageReason reason)
    {
        LogCommand("OnChangeHealth", viewId, health, bHeal);

        if (isPlayer)
        {
            INetworkManager.Instance.Form.OnChangeHealthRecieved(health, !bHeal, attackerViewId.id);
        }
        else
        {
            // For other objects, a missing view or a missing PersonDataReceiver makes the message
            // a no-op.
            uLink.NetworkView view = uLink.NetworkView.Find(viewId);
            if (view != null)
            {
                PersonDataReceiver receiver = view.GetComponent<PersonDataReceiver>();
                if (receiver != null)
                    receiver.SetHealth(health, bHeal, attackerViewId.id, reason);
            }
        }
    }

    [RPC]
    void OnBottleChangeCount(PotionType type, int count, int cooldown)
    {
        // Bottle counts are dropped unless this object is the player.
        if (isPlayer)
        {
            INetworkManager.Instance.Form.OnChangeBottleCountRecieved(type, count, cooldown);
        }
    }

    public void OnHealthBottle()
    {
        // Reports health 1 with no hit and attacker id -1.
        INetworkManager.Instance.Form.OnChangeHealthRecieved(1f, false, -1);
    }

    /// <summary>
    /// Sends both starting potion counts with a cooldown of zero.
    /// </summary>
    public void OnBottleInitCount(int health, int energy)
    {
        INetworkManager.Instance.Form.OnChangeBottleCountRecieved(PotionType.Health, health, 0);
        INetworkManager.Instance.Form.OnChangeBottleCountRecieved(PotionType.Energy, energy, 0);
    }

    public void OnDeath(string killer, int killerClass, int ammoType)
    {
        INetworkManager.Instance.Form.OnDeathRecieved(killer, killerClass, ammoType);
    }

    public void OnRessurect()
    {
        INetworkManager.Instance.Form.OnRessurectRecieved();
    }

    public void OnKill()
    {
        INetworkManager.Instance.Form.OnKillEnemyReceived();
    }

    [RPC]
    private void OnAchievementComplete(int id, bool achievePublic, bool achieveAgain)
    {
        INetworkManager.Instance.Form.OnAchievementCompleteRecieved(id, achievePublic, achieveAgain);
    }

    /// <summary>
    /// Joins the parameters with ", ". For example, (3, 0.5f, true) gives "[-&gt;] Name: 3, 0.5,
    /// True". The pooled StringBuilder is returned after use.
    /// </summary>
    private void LogCommand(string name, params object[] param)
    {
        if (param.Length > 0)
        {
            StringBuilder sb = ObjectPoolSB.GetObject();
            for (int i = 0; i < param.Length; i++)
            {
                if (i < param.Length - 1)
                {
                    sb.AppendFormat("{0}, ", param[i].ToString());
                }
                else
                {
                    sb.Append(param[i].ToString());
                }
            }
            ILogger.Instance.Send("[->] " + name + ": " + sb.ToString(), ErrorLevel.info);
            ObjectPoolSB.Back(sb);
        }
        else
        {
            ILogger.Instance.Send("[->] " + name, ErrorLevel.info);
        }
    }
}
