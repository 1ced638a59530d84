/*
 * Animates the fill amount of the Image on the same object from 0 toward 1 as a cooldown runs.
 * StartCooldown records the start and finish times. Update advances the elapsed time each frame
 * and refreshes the fill, and calls StopTimer when time runs out, which resets the fields and
 * leaves the image full. OnDisable pauses the timer and OnEnable resumes it.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

[Obfuscation(Exclude = true, ApplyToMembers = false)]
class CooldownController : MonoBehaviour
{
    private bool isTimerStarted;
    private bool isTimerPaused;

    private float initialGameTime = -1.0f;
    private float startInitGameTime = -1.0f;
    private float finishInitGameTime = -1.0f;

    private Image image = null;

    public void SetProgressVisible(bool visible)
    {
        if (image != null)
        {
            if (image.enabled && !visible)
                image.enabled = false;
            else if (!image.enabled && visible)
                image.enabled = true;
        }
    }

    public bool Manual { get; set; }

    public float GetProgress()
    {
        if (image != null)
            return image.fillAmount;
        return 0f;
    }

    public void SetProgress(float val)
    {
        if (image != null)
            image.fillAmount = val;
    }

    public bool IsInCooldown
    {
        // True while a timer runs or after a pause; both flags are cleared together only in
        // StopTimer.
        get { return isTimerStarted || isTimerPaused; }
    }

    // Use this for initialization
    void Start()
    {
        image = gameObject.GetComponent<Image>();
    }

    private void OnEnable()
    {
        ResumeTimer();
    }

    private void OnDisable()
    {
        PauseTimer();
    }

    // Update is called once per frame
    void Update()
    {
        // Retries the lookup every frame until an Image exists; without one the timer does not
        // advance.
        if (image == null)
        {
            image = gameObject.GetComponent<Image>();
            if (image == null)
                return;
        }

        if (isTimerStarted == false)
            return;

        // startInitGameTime starts at Time.time and grows by frame time, so it reaches
        // finishInitGameTime after about timer seconds of frames.
        startInitGameTime += Time.deltaTime;

        if (startInitGameTime >= finishInitGameTime)
        {
            StopTimer();
        }
        else
        {
            SetCooldown();
        }
    }

    public void StartCooldown(float timer)
    {
        // A zero duration starts nothing and leaves any running cooldown untouched.
        if (timer == 0f)
            return;

        initialGameTime = Time.time;
        startInitGameTime = initialGameTime;
        finishInitGameTime = startInitGameTime + timer;

        SetCooldown();

        isTimerStarted = true;
    }

    private void SetCooldown()
    {
        if (image != null)
        {
            // Fill is elapsed time over total time: with a 4 second timer, 1 second in gives 1 / 4
            // = 0.25.
            image.fillAmount = (startInitGameTime - initialGameTime) / (finishInitGameTime - initialGameTime);
        }
    }
    public void StopTimer()
    {
        if (isTimerStarted == true)
        {
            isTimerStarted = false;
            isTimerPaused = false;

            initialGameTime = -1;
            startInitGameTime = -1;
            finishInitGameTime = -1;

            // Hiding effect at the end of the cooldown
            image.fillAmount = 1.0f;
        }
    }

    public void PauseTimer()
    {
        if (isTimerStarted == true)
        {
            startInitGameTime = -1; // remove current time
            isTimerPaused = true;
        }
    }

    public void ResumeTimer()
    {
        if (isTimerPaused == false)
            return;

        // initialGameTime is unchanged here, so the fill becomes the time since the original
        // start, and the time spent paused counts as elapsed.
        startInitGameTime = Time.time;
        SetCooldown();
    }

}
