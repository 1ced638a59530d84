/*
 * Draws a name label and a small health bar for a player in the location scene, colored by team
 * relation. SetData stores playerTeamId and colors the name, its outline, the bar and the bar
 * background through three parallel color lookups that follow the same team rules. SetHealth
 * updates the bar fill and records whether it changed, a flag that callers read and reset.
 * StartShowHealthbar shows the bar for a given number of seconds by subscribing OnTimerUpdate to
 * the root control's OnUpdate event, and StopTimer unsubscribes and hides the bar again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

internal class PlayerTitleFrame : GuiFrame
{
    private GuiControl enemyNameText; //нодка в инспекторе
    private Text txtEnemy; //сам текст с ником врага
    private Image health;

    /// <summary>
    /// Задний фон полоски здоровья (нужен для контура по цвету)
    /// </summary>
    private Image healthBase;
    /// <summary>
    /// IsHealthBarVisible shows and hides healthGui and healthGuiBg together.
    /// </summary>
    private GuiControl healthGui;
    private GuiControl healthGuiBg;

    /// <summary>
    /// This is the playerTeamId passed to the last SetData. A value of 0 or less makes every color
    /// lookup return the enemy colors.
    /// </summary>
    private int playerTeamId;

    // признак изменения отображаемого здоровья
    private bool isHealthChanged;

    /// <summary>
    /// Both times are -1 while no timer runs. StartShowHealthbar sets them and StopTimer resets
    /// them.
    /// </summary>
    private bool isTimerStarted;
    private float startInitGameTime = -1;
    private float finishInitGameTime = -1;



    public PlayerTitleFrame(FormManager formManager, LocalizationManager localizationManager)
        : base(formManager)
    {
        this.localizationManager = localizationManager;
    }

    public override GuiSceneType Scene
    {
        get
        {
            return GuiSceneType.Location;
        }
    }
    public override string PrefabName
    {
        get
        {
            return "PlayerTitleFrame";
        }
    }
    public Transform RootTransform
    {
        get
        {
            if (RootControl != null)
            {
                return RootControl.Transform;
            }
            return null;
        }
    }
    protected override void InitFormControls()
    {
        base.InitFormControls();

        // txtEnemy is not fetched here; SetData fetches it on each call.
        enemyNameText = RootControl.Find("EnemyNameText");

        healthGui = RootControl.Find("SmallHealth");
        if (healthGui != null)
        {
            health = healthGui.GetComponent<Image>();
        }

        healthGuiBg = RootControl.Find("SmallHealthBar");
        if (healthGuiBg != null)
        {
            healthBase = healthGuiBg.GetComponent<Image>();
        }


    }

    public override void Dispose()
    {
        enemyNameText = null;
        txtEnemy = null;
        healthGui = null;
        health = null;
        healthGuiBg = null;
        healthBase = null;
        base.Dispose();
    }

    /// <summary>
    /// Цвет врагов
    /// </summary>
    private static Color ENEMY_COLOR_BRIGHT = new Color(229, 41, 56, 255) / 255;
    /// <summary>
    /// The colors are given as 0 to 255 byte values and divided by 255 into Unity's 0 to 1 range,
    /// so 229 becomes about 0.898. Each side has a bright color for the name and bar, a dark color
    /// for the outlines and bar background, and a hex string for guild tags.
    /// </summary>
    private static Color ENEMY_COLOR_DARK = new Color(132, 0, 11, 255) / 255;
    private static String ENEMY_GUILD_COLOR = "#980D18FF";

    /// <summary>
    /// Цвет для красных
    /// </summary>
    private static Color RED_TEAM_COLOR_BRIGHT = new Color(229, 41, 56, 255) / 255;
    /// <summary>
    /// The red team uses the same values as the enemy colors.
    /// </summary>
    private static Color RED_TEAM_COLOR_DARK = new Color(132, 0, 11, 255) / 255;
    private static String RED_TEAM_GUILD_COLOR = "#980D18FF";

    /// <summary>
    /// Цвет для синих
    /// </summary>
    private static Color BLUE_TEAM_COLOR_BRIGHT = new Color(30, 144, 255, 255) / 255;
    private static Color BLUE_TEAM_COLOR_DARK = new Color(10, 36, 85, 255) / 255;
    private static String BLUE_TEAM_GUILD_COLOR = "#0D60B0FF";

    /// <summary>
    /// Цвет для своих игроков
    /// </summary>
    private static Color FRIEND_COLOR_BRIGHT = new Color(0, 204, 0, 255) / 255;
    private static Color FRIEND_COLOR_DARK = new Color(0, 67, 0, 255) / 255;
    private static String FRIEND_GUILD_COLOR = "#007000FF";

    /// <summary>
    /// Выводит ник и полоску с хп игрока
    /// </summary>
    /// <param name="nickname">ник текущего игрока на которого наведена прицельная марка</param>
    public void SetData(string nickname, int teamId, int playerTeamId, bool isFriend)
    {
        // playerTeamId must be stored first, because every color lookup below reads the field and
        // not the parameter.
        this.playerTeamId = playerTeamId;
        if (enemyNameText != null)
        {
            enemyNameText.gameObject.SetActive(true);
        }

        if (enemyNameText != null)
        {

            // txtEnemy is fetched again on each call and kept, so EnemyText can return it later.
            txtEnemy = enemyNameText.GetComponent<Text>();
            if (txtEnemy != null)
            {
                // Если гильдия, то изменим цвет названия гильдии:
                nickname = SetGuildColor(nickname, teamId, isFriend);
                // The guild tag is recolored before the text is assigned, so the tag follows the
                // same team rules as the name color.
                txtEnemy.text = nickname;
                txtEnemy.color = GetTeamColor(teamId, isFriend);
                // Изменяем Контур Полоски:
                Outline healthOutLine = txtEnemy.GetComponent<Outline>();
                if (healthOutLine != null)
                {
                    healthOutLine.effectColor = GetOutlineColor(teamId, isFriend);
                }
            }
        }

        // Устанавливаем цвет полоски:
        if (health != null)
        {
            health.color = GetTeamColor(teamId, isFriend);
        }

        // Устанавливаем цвет контура полосочки:
        if (healthBase != null)
        {
            healthBase.color = GetOutlineColor(teamId, isFriend);
        }
    }

    /// <summary>
    /// Only names that carry color markup are changed. The nine characters starting at the first
    /// '#' (the length of a #RRGGBBAA code) are taken as the current color, and every occurrence of
    /// them is replaced. For a friend on the same team with playerTeamId above 0,
    /// "&lt;color=#CAF0FFFF&gt;[AB]&lt;/color&gt; Player" becomes
    /// "&lt;color=#007000FF&gt;[AB]&lt;/color&gt; Player", which is the markup form PersonFrame
    /// writes.
    /// </summary>
    private String SetGuildColor(string nickname, int teamId, bool isFriend)
    {
        if (nickname.Contains("<color=#"))
        {
            // Устанавливаем цвет гильдии      
            string currentColor = nickname.Substring(nickname.IndexOf("#"), "#ff0033ff".Length);
            string newColor = GetGuildColor(teamId, isFriend);
            return nickname.Replace(currentColor, newColor);
        }
        return nickname;
    }

    private String GetGuildColor(int teamId, bool isFriend)
    {
        // This decision order is shared with GetTeamColor and GetOutlineColor. A playerTeamId of 0
        // or less gives the enemy color. Otherwise another team is blue if teamId is 1 and red for
        // any other id, and the same team is green for a friend, else blue or red by teamId. For
        // example, playerTeamId 2 with teamId 1 gives blue, and playerTeamId 1 with teamId 1 and
        // isFriend false also gives blue.
        if (this.playerTeamId <= 0)
        {
            return ENEMY_GUILD_COLOR;
        }
        else
        {
            if (playerTeamId != teamId)
            {
                if (teamId == 1)
                {
                    return BLUE_TEAM_GUILD_COLOR;
                }
                else
                {
                    return RED_TEAM_GUILD_COLOR;
                }
            }
            else
            {
                if (isFriend)
                {
                    return FRIEND_GUILD_COLOR;
                }
                else
                {
                    if (teamId == 1)
                    {
                        return BLUE_TEAM_GUILD_COLOR;
                    }
                    else
                    {
                        return RED_TEAM_GUILD_COLOR;
                    }
                }
            }
        }
    }

    private Color GetTeamColor(int teamId, bool isFriend)
    {
        // This bright variant is used for the name text and the bar fill.
        if (playerTeamId <= 0)
        {
            // Цвет врага
            return ENEMY_COLOR_BRIGHT;
        }
        else
        {
            if (playerTeamId != teamId)
            {
                if (teamId == 1)
                {
                    return BLUE_TEAM_COLOR_BRIGHT;
                }
                else
                {
                    return RED_TEAM_COLOR_BRIGHT;
                }
            }
            else
            {
                if (isFriend)
                {
                    // Друг!!!
                    return FRIEND_COLOR_BRIGHT;
                }
                else
                {
                    if (teamId == 1)
                    {
                        return BLUE_TEAM_COLOR_BRIGHT;
                    }
                    else
                    {
                        return RED_TEAM_COLOR_BRIGHT;
                    }
                }
            }
        }
    }

    private Color GetOutlineColor(int teamId, bool isFriend)
    {
        // This dark variant is used for the name outline and the bar background.
        if (playerTeamId <= 0)
        {
            // Цвет врага
            return ENEMY_COLOR_DARK;
        }
        else
        {
            if (playerTeamId != teamId)
            {
                if (teamId == 1)
                {
                    return BLUE_TEAM_COLOR_DARK;
                }
                else
                {
                    return RED_TEAM_COLOR_DARK;
                }
            }
            else
            {
                if (isFriend)
                {
                    // Друг!!!
                    return FRIEND_COLOR_DARK;
                }
                else
                {
                    if (teamId == 1)
                    {
                        return BLUE_TEAM_COLOR_DARK;
                    }
                    else
                    {
                        return RED_TEAM_COLOR_DARK;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Является ли сейчас видимым hp бар
    /// </summary>
    private bool IsHealthBarVisible
    {
        // The setter calls SetActive only when the active state must change, and it applies the
        // same value to the bar and its background. The getter reads only the bar.
        set
        {
            if (healthGui != null)
            {
                if (healthGui.gameObject.activeSelf && !value)
                {
                    healthGui.gameObject.SetActive(false);
                }
                else if (!healthGui.gameObject.activeSelf && value)
                {
                    healthGui.gameObject.SetActive(true);
                }
            }

            // Также отображение заднего фона полоски хп:
            if (healthGuiBg != null)
            {
                if (healthGuiBg.gameObject.activeSelf && !value)
                {
                    healthGuiBg.gameObject.SetActive(false);
                }
                else if (!healthGuiBg.gameObject.activeSelf && value)
                {
                    healthGuiBg.gameObject.SetActive(true);
                }
            }
        }
        get
        {
            if (healthGui != null)
            {
                return healthGui.gameObject.activeSelf;
            }
            return false;
        }
    }

    public string EnemyText
    {
        get
        {
            if (txtEnemy != null)
                return txtEnemy.text;
            return String.Empty;
        }
    }

    /// <summary>
    /// This returns the bar fill in the 0 to 1 range, or 0 when there is no bar image.
    /// </summary>
    public float GetHealth()
    {
        if (health != null)
        {
            return health.fillAmount;
        }
        return 0;
    }

    public void SetHealth(float hp)
    {
        if (health != null)
        {
            // Only a real change sets isHealthChanged, and an equal value clears it, so the flag
            // reflects just the latest call. The image is disabled at 0 or below, so an empty bar
            // draws nothing.
            if (health.fillAmount != hp)
            {
                health.fillAmount = hp;
                health.enabled = hp > 0;
                isHealthChanged = true;
            }
            else
            {
                isHealthChanged = false;
            }

        }
    }

    /// <summary>
    /// обнулеине признака изменения здоровья для установки таймера
    /// </summary>
    public void HealthChangedReset()
    {
        isHealthChanged = false;
    }

    /// <summary>
    /// Проверка на установленнный признак изменения здоровья, используется для установки таймера
    /// </summary>
    /// <returns></returns>
    public bool IsHealthChanged()
    {
        // This is true only if the latest SetHealth changed the fill and HealthChangedReset has
        // not run since.
        return isHealthChanged;
    }
    /// <summary>
    /// Запущен ли таймер или нет
    /// </summary>
    public bool IsTimerStarted
    {
        get
        {
            return isTimerStarted;
        }
    }

    /// <summary>
    /// Запускает таймер для первоначально отображения индикатора здоровья
    /// </summary>
    /// <param name="timer">Время через которое скроется индикатор</param>
    public void StartShowHealthbar(float timer)
    {
        // A running timer is stopped first, which also hides the bar, so OnTimerUpdate is never
        // subscribed twice; with no timer running, the bar is simply hidden. A timer of 0 or less
        // leaves the bar hidden with no timer running.
        if (RootControl == null)
        {
            return;
        }

        // таймер уже запущен - надо закрыть старый
        if (isTimerStarted)
        {
            StopTimer();
        }
        else
        {
            IsHealthBarVisible = false;
        }

        if ( timer > 0 )
        {
            RootControl.OnUpdate += OnTimerUpdate;
            // Example: a timer of 3 started at Time.time 10 sets the finish to 13. OnTimerUpdate
            // then adds each frame's deltaTime to the start value until it reaches 13, about three
            // seconds later.
            startInitGameTime = Time.time;
            finishInitGameTime =  startInitGameTime + timer;
            isTimerStarted = true;
            // показываем новое состояние
            IsHealthBarVisible = true;
        }
    }

    private void StopTimer()
    {
        if (RootControl != null)
        {
            // Unsubscribing, resetting both times to -1 and hiding the bar restore the idle state
            // that StartShowHealthbar checks through isTimerStarted.
            RootControl.OnUpdate -= OnTimerUpdate;
            isTimerStarted = false;
            startInitGameTime = -1;
            finishInitGameTime = -1;
            IsHealthBarVisible = false;
            
        }
    }
    private void OnTimerUpdate(object sender, System.EventArgs args)
    {
        // The start value is advanced by the frame time instead of reading Time.time again. Once
        // it reaches the finish value, StopTimer unsubscribes and hides the bar.
        startInitGameTime += Time.deltaTime;
        if ( startInitGameTime >= finishInitGameTime)
        {
            // выключаем этот таймер
            StopTimer();
        }
    }
}
