/*
 * Shows a countdown inside a root control's Text, using the text's content at start as a format
 * string for the remaining time from Utils.getDateTime. StartTimer shows the control and
 * subscribes OnTimerUpdate to its OnUpdate event. Each update moves an elapsed clock toward the
 * finish time. When the clock reaches it, StopTimer restores the text and hides the control, and
 * the form manager opens shop filter 0.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

internal class InfoSaleHelper
{
	private GuiControl RootControl;

	private FormManager formManager;

	private Text text;

	private string template = string.Empty;

	private bool isTimerStarted;

	private float startInitGameTime = -1f;

	private float finishInitGameTime = -1f;

	public InfoSaleHelper(GuiControl rt, FormManager formManager)
	{
		if (!(rt == null))
		{
			RootControl = rt;
			this.formManager = formManager;
			GuiControl guiControl = RootControl.Find("Text");
			if (guiControl != null)
			{
				text = guiControl.GetComponent<Text>();
			}
		}
	}

	public void StartTimer(float timer)
	{
		// Negative timers are ignored; a zero timer only marks the text unlocalizable and starts
		// nothing.
		if (!(RootControl == null) && formManager != null && !(timer < 0f))
		{
			if (isTimerStarted)
			{
				// Stopping first restores the original format text, so the template captured below
				// is never an already formatted string.
				StopTimer();
			}
			if (text != null)
			{
				TextControl component = text.gameObject.GetComponent<TextControl>();
				if (component != null)
				{
					component.Unlocalizable = true;
				}
			}
			if (timer != 0f)
			{
				RootControl.gameObject.SetActive(value: true);
				RootControl.OnUpdate += OnTimerUpdate;
				startInitGameTime = Time.time;
				// For timer 90, finish is start plus 90, so the count runs down from 90.
				finishInitGameTime = startInitGameTime + timer;
				if (text != null)
				{
					template = text.text;
					text.text = string.Format(template, Utils.getDateTime((int)timer, true, true, true, true, false));
				}
				isTimerStarted = true;
			}
		}
	}

	public void StopTimer()
	{
		if (!(RootControl == null) && isTimerStarted)
		{
			RootControl.OnUpdate -= OnTimerUpdate;
			isTimerStarted = false;
			startInitGameTime = -1f;
			finishInitGameTime = -1f;
			if (text != null)
			{
				text.text = template;
			}
			RootControl.gameObject.SetActive(value: false);
		}
	}

	private void OnTimerUpdate(object sender, EventArgs args)
	{
		// startInitGameTime serves as the running clock here, not a fixed start value.
		startInitGameTime += Time.deltaTime;
		// The cast truncates, so 59.7 seconds left shows as 59.
		int num = (int)(finishInitGameTime - startInitGameTime);
		if (text != null)
		{
			text.text = string.Format(template, Utils.getDateTime(num, true, true, true, true, false));
		}
		if (startInitGameTime >= finishInitGameTime)
		{
			StopTimer();
			formManager.OpenShopFilter(0);
		}
	}
}
