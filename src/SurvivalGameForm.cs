/*
 * Survival variant of the team game lobby form. It shares the team form's layout and timer but
 * reacts to survival queue-size answers by switching between the timer panel and a panel showing
 * how many people are queued. It pulses the counter with an animation at most once per half-second
 * window.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

class SurvivalGameForm : TeamModeGameForm
{
    private const float ANIM_TIME = 0.5f;
    private bool personQueueAnimActive = false;
    private float personQueueAnimationTime;

    public SurvivalGameForm(FormManager formManager, PlayerPersistentData playerData, NetworkManager networkManager, AppConfig config, EntityManager entityManager) : base(formManager, playerData, networkManager, config, entityManager) { }
    public override FormType Type { get { return FormType.SurvivalGame; } }
    protected override string TitleText { get { return "lobby_survival"; } }

    /// <summary>
    /// A count of zero brings back the timer panel; any other count is shown on the survival panel
    /// instead.
    /// </summary>
    protected override void onSurvivalPersonQueueAnswer (int personCount)
    {
        if (personCount == 0)
        {
            if (timerPanel != null) { timerPanel.gameObject.SetActive(true); }
            if (survivalPanel != null) { survivalPanel.gameObject.SetActive(false); }
        }
        else
        {
            if (timerPanel != null) { timerPanel.gameObject.SetActive(false); }
            if (survivalPanel != null) { survivalPanel.gameObject.SetActive(true); }
            if (personQueueCounter != null)
            {
                personQueueCounter.text = personCount.ToString();
            }
            // While a pulse window is open, further answers only update the text. For example,
            // answers at 10.0 s and 10.3 s give one pulse. The window closes on the first frame at
            // or after 10.5 s, and a later answer pulses again.
            if (!personQueueAnimActive)
            {
                if (queueCounterAnimator != null)
                {
                    // Resetting the trigger first drops any pending trigger before it is set
                    // again.
                    queueCounterAnimator.ResetTrigger("counterTick");
                    queueCounterAnimator.SetTrigger("counterTick");
                }
                personQueueAnimActive = true;
                RootControl.OnUpdate += OnQueueCounterAnimUpdate;
                personQueueAnimationTime = Time.time + ANIM_TIME;
            }
        }
    }

    void OnQueueCounterAnimUpdate(object sender, EventArgs args)
    {
        if (personQueueAnimActive && Time.time >= personQueueAnimationTime)
        {
            RootControl.OnUpdate -= OnQueueCounterAnimUpdate;
            personQueueAnimActive = false;            
        }
    }
}
