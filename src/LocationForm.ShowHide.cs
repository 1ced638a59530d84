/*
 * Runs part of the in-location HUD form: a timed queue of daily-quest pop-ups, the steps taken
 * when the form is shown, hidden or disposed, kill and medal messages, and buy pads for spent
 * items. UpdateQuestNotification takes one queued quest at a time and drives it through show, hide
 * and idle using Time.time deadlines and PlayDailyNotoficationAnimation. Show and Hide are paired:
 * Show resumes the form timer and the cooldowns that Hide paused. CheckItemCount shows a priced
 * purchase pad when a consumable count reaches zero and can start a low-ammo alert with its own
 * deadline.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Jboy;
using System.Linq;
using UnityEngine.Events;

internal partial class LocationForm : GuiForm
{
	#region Player and gold panel method
	/// <summary>
	/// Three-phase state machine that only advances when called again, so it must be polled.
	/// Example: a quest shown at t=10 sets the deadline to 14. The first call after 14 starts the
	/// hide animation and moves the deadline to 15. The first call after 15 clears both flags, so
	/// the next queued quest can be shown on a later call.
	/// </summary>
	private void UpdateQuestNotification()
	{
		if (notificationActive)
		{
			if (Time.time > dailyQuestShowTime)
			{
				if (notificationHiding)
				{
					notificationHiding = false;
					notificationActive = false;
				}
				else
				{
					PlayDailyNotoficationAnimation(false);
					notificationHiding = true;
					dailyQuestShowTime = Time.time + 1;
				}
			}
		}
		else
		{
			// The queue is consumed from the front, one notification per idle cycle, so quests
			// appear in the order they were added.
			if (dailyQuestNotifications.Count > 0)
			{
				if (dailyQuestTitle != null)
					dailyQuestTitle.text = localizationManager.Translate("daily_quest_button") + ":";

				if (dailyQuestDescription != null)
				{
					// The quest id selects both the localized description template and the
					// parameter set used to fill its bracketed placeholders.
					int questID = dailyQuestNotifications[0].QuestId;
					dailyQuestDescription.text = localizationManager.MessageTemplatesStorage.getDailyQuest((uint)questID);

					if (dailyQuestDataList.ContainsKey(questID))
					{
						if (dailyQuestDataList[questID].parameters != null && dailyQuestDataList[questID].parameters.Count > 0)
						{
							string s = dailyQuestDescription.text;
							// Each bracketed key found in the template is replaced with its
							// parameter value. Example: "Win [n] matches" with parameters {n:"3"}
							// becomes "Win 3 matches". A key with no matching parameter keeps its
							// brackets in the final text.
							string[] parameterKeys = ExtractFromString(s, "[", "]");
							for (int i = 0; i < parameterKeys.Length; i++)
							{
								if (dailyQuestDataList[questID].parameters.ContainsKey(parameterKeys[i]))
								{
									s = s.Replace("[" + parameterKeys[i] + "]", dailyQuestDataList[questID].parameters[parameterKeys[i]]);
								}
							}
							dailyQuestDescription.text = s;
						}
					}
				}

				// All three widgets must be present, otherwise neither the progress text nor the
				// background colour is updated. Progress of 100 or more selects the green
				// background; anything lower selects the red one.
				if (dailyQuestProgress != null && dailyBgGreenImage != null && dailyBgRedImage != null)
				{
					dailyQuestProgress.text = localizationManager.Translate("daily_quest_complete") + " " + dailyQuestNotifications[0].Progress + "%";

					if (dailyQuestNotifications[0].Progress >= 100)
					{
						dailyBgGreenImage.gameObject.SetActive(true);
						dailyBgRedImage.gameObject.SetActive(false);
					}
					else
					{
						dailyBgGreenImage.gameObject.SetActive(false);
						dailyBgRedImage.gameObject.SetActive(true);
					}
				}

				// The entry is removed even if some widgets are missing, so a notification without
				// UI still counts as shown and cannot block the queue.
				dailyQuestNotifications.RemoveAt(0);
				notificationActive = true;
				PlayDailyNotoficationAnimation(true);
				// Keeps the pop-up visible for four seconds before the hide phase begins.
				dailyQuestShowTime = Time.time + 4;
			}
		}
	}

	/// <summary>
	/// Scans the string repeatedly. Each pass takes the text between the first start marker and the
	/// first end marker, then continues after that end marker. Example: "a [x] b [y] c" yields "x"
	/// and then "y". The loop stops when either marker is no longer found, so a start marker with
	/// no end marker adds nothing.
	/// </summary>
	private string[] ExtractFromString(string text, string start, string end)
	{
		List<string> result = new List<string>();

		int iStart = 0, iEnd = 0;
		bool done = false;

		while (!done)
		{
			iStart = text.IndexOf(start);
			iEnd = text.IndexOf(end);

			if (iStart != -1 && iEnd != -1)
			{
				result.Add(text.Substring(iStart + start.Length, iEnd - iStart - start.Length));
				text = text.Substring(iEnd + end.Length);
			}
			else
			{
				done = true;
			}
		}
		return result.ToArray();
	}

	/// <summary>
	/// State 1 requests the show animation and state 2 the hide animation; Show resets the state to
	/// 0. If layer 0 is mid-transition, the request is dropped without retrying, while
	/// UpdateQuestNotification still advances its flags and deadline.
	/// </summary>
	public void PlayDailyNotoficationAnimation(bool showNotification)
	{
		if (dailyQuestAnimator != null)
		{
			AnimatorStateInfo currentState = dailyQuestAnimator.GetCurrentAnimatorStateInfo(0);
			bool anmTransition = dailyQuestAnimator.IsInTransition(0);

			if (anmTransition)
			{
				return;
			}

			if (showNotification)
			{
				dailyQuestAnimator.SetInteger("State", 1);
			}
			else
			{
				dailyQuestAnimator.SetInteger("State", 2);
			}
		}
	}
	#endregion

	#region Methods

	/// <summary>
	/// Selects on-screen controls from the GraphicInterface setting: the left joystick when it is
	/// true, otherwise the move touch pad, with only one of the two active.
	/// </summary>
	public override void Show()
	{
		if (inputManager != null)
			inputManager.SetJoystickEnabled(true);

		if (config.Settings.GraphicInterface)
		{
			if (ljoystickPad != null)
				ljoystickPad.gameObject.SetActive(true);

			if (moveTouchPad != null)
				moveTouchPad.gameObject.SetActive(false);
		}
		else
		{
			if (ljoystickPad != null)
				ljoystickPad.gameObject.SetActive(false);

			if (moveTouchPad != null)
				moveTouchPad.gameObject.SetActive(true);
		}

		// Resumes the form timer and each cooldown that Hide paused while the hero was alive.
		ResumeTimer();

		if (healthCooldown != null)
		{
			healthCooldown.ResumeTimer();
		}
		if (energyCooldown != null)
		{
			energyCooldown.ResumeTimer();
		}
		if (ammoCooldown != null)
		{
			ammoCooldown.ResumeTimer();
		}
		if (birdCooldown != null)
		{
			birdCooldown.ResumeTimer();
		}

		damageArrow.gameObject.SetActive(false);
		crosshairHit.gameObject.SetActive(false);

		// Returns the quest animator to state 0 so the pop-up does not stay in a show or hide
		// state from before.
		if (dailyQuestAnimator != null)
		{
			dailyQuestAnimator.SetInteger("State", 0);
		}

		base.Show();

		isTimerAnimationStarted = false;
		
		InitTutorial();

		// Reads IsFirstGameSession before the next block clears it, which latches the flag used by
		// Dispose to report tutorial completion. Reversing the two blocks would always read false.
		if (!needToSendFinishTutorial && config != null)
			needToSendFinishTutorial = config.Settings.IsFirstGameSession;

		if (config != null && config.Settings.IsFirstGameSession)
		{
			isFirstGameSession = true;
			config.Settings.IsFirstGameSession = false;

			// deferredSaveSettings records a failed save so it can be retried later; the save
			// below runs again and overwrites this value.
			if (networkManager != null)
				deferredSaveSettings = !networkManager.SaveSettings();
		}

		if (config != null)
		{
			// Counts at most one session per tutorial run, because IsTutorialActiveInGameSession
			// is cleared here, and stops counting at MaxAdvancedTutorialCounter.
			if (config.Settings != null && config.Settings.TutorialGameSessionCounter < config.MaxAdvancedTutorialCounter && tutorialManager != null && tutorialManager.IsTutorialActiveInGameSession)
			{
				config.Settings.TutorialGameSessionCounter++;
				tutorialManager.IsTutorialActiveInGameSession = false;
			}

			if (networkManager != null)
				deferredSaveSettings = !networkManager.SaveSettings();
		}

		// Restarts the looping timer sound only when the alarm state was on, matching the pause in
		// Hide.
		if (isTimerAlarm)
		{
			if (formManager != null) formManager.PlayLoop("timer");
		}

		if (entityManager != null)
			mainHero = entityManager.Hero;

		if (formManager != null && formManager.levelManager != null)
		{
			formManager.levelManager.SetAmbientVolume(config.Settings.SoundValue);
		}

		if (health != null && healthAnimator != null)
		{
			healthAnimator.ResetTrigger("damage");
			healthAnimator.SetTrigger("Normal");
		}

		RefreshIndicators();

		// Clears the UI selection so no button stays highlighted or receives submit input after
		// the form opens.
		EventSystem.current.SetSelectedGameObject(null, null);
	}

	/// <summary>
	/// Mirrors Show: input is disabled and the timer paused. Cooldowns are paused while the hero is
	/// alive, so Show can resume them, but stopped if the hero is dead. The cooldowns are left
	/// untouched when the hero or its RPG data is missing.
	/// </summary>
	public override void Hide()
	{
		if (inputManager != null)
			inputManager.SetJoystickEnabled(false);

		PauseTimer();

		// Resetting "start" first prevents a pending start trigger from firing after the hide
		// trigger.
		if (targetPanelAnimator != null)
		{
			targetPanelAnimator.ResetTrigger("start");
			targetPanelAnimator.SetTrigger("hide");
		}

		if (entityManager != null && entityManager.Hero != null && entityManager.Hero.RpgData != null)
		{
			if (healthCooldown != null)
			{
				if (!entityManager.Hero.RpgData.IsDead)
				{
					healthCooldown.PauseTimer();
				}
				else
				{
					healthCooldown.StopTimer();
				}
			}
			if (energyCooldown != null)
			{
				if (!entityManager.Hero.RpgData.IsDead)
				{
					energyCooldown.PauseTimer();
				}
				else
				{
					energyCooldown.StopTimer();
				}
			}
			if (ammoCooldown != null)
			{
				if (!entityManager.Hero.RpgData.IsDead)
				{
					ammoCooldown.PauseTimer();
				}
				else
				{
					ammoCooldown.StopTimer();
				}
			}
			if (birdCooldown != null)
			{
				if (!entityManager.Hero.RpgData.IsDead)
				{
					birdCooldown.PauseTimer();
				}
				else
				{
					birdCooldown.StopTimer();
				}
			}
		}

		if (isTimerAlarm)
		{
			if (formManager != null) formManager.PauseLoop("timer");
		}

		if (killText != null) killText.text = string.Empty;
		if (comboText != null) comboText.text = string.Empty;

		// Sets the hit end time to zero and calls the handler directly, so the crosshair-hit logic
		// runs at once with an already expired time instead of waiting for the next update.
		endCrosshaitHitTime = 0;
		OnCrossHairHitUpdate(null, EventArgs.Empty);
		DeactivateChat();

		base.Hide();
	}

	/// <summary>
	/// Tutorial analytics fire only when this match had a tutorial and the first-session latch from
	/// Show is set. The latch is then cleared, so one match reports at most once.
	/// </summary>
	public override void Dispose()
	{
		if (haveTutorial && needToSendFinishTutorial)
		{
			if (gameAnalytics != null) gameAnalytics.SendEvent("TutorialMatchFinished", new Dictionary<string, string>
			{
				{ "eventStage", ((int)TutorialStage.Location).ToString() },
				{ "eventGroup", "Tutorial" }
			});

			if (metrica != null) metrica.ReportEvent("Tutorial Match Finished");

			needToSendFinishTutorial = false;
		}

		if (networkManager != null)
		{
			networkManager.SaveSettings();
		}

		// Used title frames are returned to the frames stack first, so the loop below disposes
		// every frame, whether in use or pooled.
		for (int i = 0; i < usedTitles.Count; i++)
		{
			frames.Push(usedTitles[i]);
		}
		usedTitles.Clear();

		while (frames.Count > 0)
		{
			PlayerTitleFrame frame = frames.Pop();
			frame.Dispose();
		}
		frames.Clear();

		if (RootControl != null) RootControl.OnUpdate -= OnUpdate;

		// Detaches every network and client handler registered for this form, so events arriving
		// after disposal do not reach a torn-down form whose widgets are null.
		if (networkManager != null)
		{
			networkManager.Form.OnChangeHealth -= OnChangeHealth;
			networkManager.Form.OnChangeStatistic -= OnChangeStatistic;
			networkManager.Form.OnChangeBottleCount -= OnChangeBottleCount;
			networkManager.Form.OnAchievementComplete -= OnAchievementComplete;
			networkManager.Form.OnChangeRating -= OnChangeRating;
			networkManager.Form.OnChangeMedal -= OnChangeMedal;
			networkManager.Form.OnKillEnemy -= OnKillEnemy;
			networkManager.Form.OnChatMessageAnswer -= OnChatMessageAnswer;
			networkManager.Form.OnDeath -= OnDeath;
			networkManager.Form.OnLocationShopItemAnswer -= OnLocationShopItemAnswer;
			networkManager.Client.OnDailyQuestAnswer -= OnDailyQuestAnswer;
			networkManager.Client.OnLongJump -= OnLongJump;
			networkManager.Client.OnShopItemsAnswer -= OnShopItemsAnswer;
			networkManager.Client.OnSurvivalGameTimerAnswer -= OnSurvivalGameTimerAnswer;
			networkManager.Client.OnSendIndicatorAnswer -= OnChangeIndicator;
		}

		if (formManager != null)
			formManager.OnFullScreen -= OnFullScreen;

		// Stops the timer after handlers are removed and before the button listeners and widget
		// references are cleared.
		StopTimer();

		if (ammoPad != null) ammoPad.onClick.RemoveAllListeners();
		if (birdPad != null) birdPad.onClick.RemoveAllListeners();
		if (healthPad != null) healthPad.onClick.RemoveAllListeners();
		if (energyPad != null) energyPad.onClick.RemoveAllListeners();
		if (pauseButton != null && pauseButton.onClick != null) pauseButton.onClick.RemoveAllListeners();

		if (firstScore != null) firstScore.text = string.Empty;
		if (yourScore != null) yourScore.text = string.Empty;

		if (firstScoreVal != null) firstScoreVal.text = string.Empty;
		if (yourScoreVal != null) yourScoreVal.text = string.Empty;

		if (chateMessageFrameList != null) chateMessageFrameList.Clear();

		if (dailyQuestNotifications != null) dailyQuestNotifications.Clear();

		// These flags are set back to true here as part of the teardown.
		needShowDailyForm = true;
		needIncrementGameSessionCounter = true;

		chatMessagePanel = null;
		chatInputFrame = null;

		nicknameVerificator = null;

		textHealthCount = null;
		textEnergyCount = null;
		guiBulletsPadCount = null;

		ljoystick = null;
		ljoystickPad = null;
		rjoystick = null;
		touchPad = null;
		moveTouchPad = null;

		ammoPad = null;
		birdPad = null;
		healthPad = null;
		energyPad = null;

		ammoPadEmerald = null;
		birdPadEmerald = null;
		healthPadEmerald = null;
		energyPadEmerald = null;

		pauseButton = null;

		crosshairRed = null;
		crosshairWhite = null;
		crosshairHit = null;
		damageArrow = null;

		firstScore = null;
		yourScore = null;

		firstScoreVal = null;
		yourScoreVal = null;

		textAmmoCount = null;

		birdPadCount = null;
		textBirdCount = null;

		textAmmoCountEmerald = null;
		textBirdCountEmerald = null;
		textHealthCountEmerald = null;
		textEnergyCountEmerald = null;

		birdsPadAnimator = null;
		attackJoystickAnimator = null;
		healthBottleAnimator = null;

		ratingText = null;
		ratingValue = null;
		ratingGuildValue = null;
		ratingArrowAnimator = null;
		ratingGuildArrowAnimator = null;
		ratingInfoText = null;
		ratingInfoAnimator = null;

		dailyQuestTitle = null;
		dailyQuestDescription = null;
		dailyQuestProgress = null;
		dailyQuestAnimator = null;
		dailyBgGreenImage = null;
		dailyBgRedImage = null;

		timerAnimator = null;
		healthAnimator = null;
		birdsPadAnimator = null;
		attackJoystickAnimator = null;
		moveJoystickAnimator = null;
		tutorialInfoAnimator = null;
		achievementInfoAnimator = null;
		bloodScreenAnimator = null;
		healthBottleAnimator = null;
		energyBottleAnimator = null;
		damageMarkerAnimator = null;
		crosshairHitAnimator = null;

		currentInfoPanel = null;
		currentMessage = null;
		currentText = null;
		currentImage = null;

		ammoGoldIcon = null;
		ammoEmeraldIcon = null;
		birdGoldIcon = null;
		birdEmeraldIcon = null;
		healthGoldIcon = null;
		healthEmeraldIcon = null;
		energyGoldIcon = null;
		energyEmeraldIcon = null;

		numPanel = null;
		goldPanel = null;
		goldText = null;

		goldTextAnimator = null;

		ratingBar = null;
		ratingGuildBar = null;

		mainHero = null;

		base.Dispose();
	}

	/// <summary>
	/// Lays out a one-line message horizontally: the label, a gap of spaceSize, then the medal
	/// image, each centred in its slot. The whole message is then shifted left by half its width.
	/// Example: label width 100 gives size 101 and label x 51; spaceSize 10 gives 111; image width
	/// 40 gives 152 and image x 132; the message is placed at x -76.
	/// </summary>
	private void StartMedalMessage()
	{
		if (localizationManager == null || currentText == null || currentImage == null || currentMessage == null)
			return;

		int size = 0;

		Text elementText = currentText.GetComponent<Text>();
		if (elementText != null)
		{
			elementText.text = localizationManager.Translate("location_polucheno");
			// The extra pixel per element adds a 1-unit margin; the int casts keep positions on
			// whole units.
			size += (int)elementText.preferredWidth + 1;
			elementText.transform.localPosition = new Vector3((int)(size - elementText.preferredWidth / 2), 0, 0);
		}

		size += spaceSize;

		Image elementImage = currentImage.GetComponent<Image>();
		if (elementImage != null)
		{
			size += (int)elementImage.preferredWidth + 1;
			elementImage.transform.localPosition = new Vector3((int)(size - elementImage.preferredWidth / 2), 0, 0);
		}

		currentMessage.transform.localPosition = new Vector3(-size / 2, 0, 0);

		Animator animator = currentInfoPanel.GetComponent<Animator>();
		if (animator != null)
		{
			animator.SetTrigger("start");
		}
	}

	private void OnChangeMedal()
	{
		StartMedalMessage();
	}

	/// <summary>
	/// Pushes a long-jump behaviour onto the hero, passing the input manager along with the
	/// server-given destination.
	/// </summary>
	private void OnLongJump(Vector3 destination)
	{
		if (entityManager != null)
		{
			Entity target = entityManager.Hero;
			if (target != null)
			{
				target.PushBehaviour(new LongJumpBehaviour(inputManager, destination));
			}
		}
	}

	public bool IsFisrtGameSession()
	{
		return isFirstGameSession;
	}

	/// <summary>
	/// Runs only while the form is open. The kill or assist template receives xp as its format
	/// argument. Combo values 2 to 5 choose a named streak text; any other value clears it.
	/// </summary>
	private void OnKillNotification(bool isKill, int xp, int combo)
	{
		if (killText != null && comboText != null && localizationManager != null && IsOpen)
		{
			killText.text = string.Format(localizationManager.Translate(isKill ? "location_kill_text" : "location_assist_text"), xp);

			if (killTextAnimator != null)
			{
				killTextAnimator.ResetTrigger("FadeIn");
				killTextAnimator.SetTrigger("FadeIn");
			}

			switch (combo)
			{
				case 2:
					comboText.text = localizationManager.Translate("location_double_kill");
					break;
				case 3:
					comboText.text = localizationManager.Translate("location_triple_kill");
					break;
				case 4:
					comboText.text = localizationManager.Translate("location_ultra_kill");
					break;
				case 5:
					comboText.text = localizationManager.Translate("location_rampage");
					break;
				default:
					comboText.text = string.Empty;
					break;
			}

			// An assist still updates the combo text but does not animate it; only a kill fades it
			// in. Each trigger is reset before being set, so back-to-back notifications restart
			// the fade.
			if (comboTextAnimator != null && isKill)
			{
				comboTextAnimator.ResetTrigger("FadeIn");
				comboTextAnimator.SetTrigger("FadeIn");
			}
		}
	}

	/// <summary>
	/// For one item type, shows a buy pad with its price when the count is zero or less and the
	/// item has a price. A diamond price takes precedence over a gold price. Premium players see
	/// the price multiplied by PremiumDiscount and truncated: 7 with a discount of 0.8 gives 5.6,
	/// shown as 5.
	/// </summary>
	private void CheckItemCount(LocationItem itemType, int itemCount)
	{
		if (entityManager == null || entityManager.Hero == null || entityManager.Hero.RpgData == null) return;

		bool isCountZero = itemCount <= 0;
		bool lowAmmoPadActive = false;

		switch (itemType)
		{
			case LocationItem.Ammo:
				// The item id comes from the hero's RPG data, so the price shown is that of the
				// hero's current ammo item.
				int ammoItemId = entityManager.Hero.RpgData.AmmoId;
				if (textAmmoCountEmerald != null && locationItems.ContainsKey(ammoItemId) && isCountZero)
				{
					Color currentPriceColor = Color.white;
					if (locationItems[ammoItemId].DiamondPrice > 0)
					{
						textAmmoCountEmerald.color = Utils.HexToColor(PRICE_COLOR_EMERALD);
						int ammoPrice = formManager.IsPremium ? (int)((float)locationItems[ammoItemId].DiamondPrice * formManager.PremiumDiscount) : locationItems[ammoItemId].DiamondPrice;
						textAmmoCountEmerald.text = ammoPrice.ToString();
						ammoGoldIcon.gameObject.SetActive(false);
						ammoEmeraldIcon.gameObject.SetActive(true);
					}
					else if (locationItems[ammoItemId].GoldPrice > 0)
					{
						textAmmoCountEmerald.color = Color.yellow;
						int ammoPrice = formManager.IsPremium ? (int)((float)locationItems[ammoItemId].GoldPrice * formManager.PremiumDiscount) : locationItems[ammoItemId].GoldPrice;
						textAmmoCountEmerald.text = ammoPrice.ToString();
						ammoGoldIcon.gameObject.SetActive(true);
						ammoEmeraldIcon.gameObject.SetActive(false);
					}

					// The pad is shown only if some price is set; an item priced at zero in both
					// currencies leaves it hidden.
					bool isAmmoPadActive = isCountZero && ((locationItems[ammoItemId].DiamondPrice > 0) || (locationItems[ammoItemId].GoldPrice > 0));
					if (ammoPadEmerald != null && ammoPadEmerald.gameObject.activeSelf != isAmmoPadActive)
					{
						ammoPadEmerald.gameObject.SetActive(isAmmoPadActive);
					}

					// A first-time flag per item type makes the alert fire at most once for each
					// type, and only before the low-ammo tutorial has started.
					if (isAmmoPadActive && (!firstCheckedZeroAmmo && !lowAmmoTutorialInited))
					{
						firstCheckedZeroAmmo = true;
						showAlert = true;
					}
					if (ammoPadEmerald != null && ammoPadEmerald.gameObject.activeSelf && (!lowAmmoTutorialInited && showAlert))
					{
						CurrentEmptyItem = itemType;
						showAlert = false;
					}
				}
				else
				{
					if (ammoPadEmerald != null && ammoPadEmerald.gameObject.activeSelf)
						ammoPadEmerald.gameObject.SetActive(false);
				}
				break;
			case LocationItem.Bird:
				// Same flow as ammo, keyed by the hero's bird item id and the
				// firstCheckedZeroBirds flag.
				int birdItemId = entityManager.Hero.RpgData.BirdId;
				if (textBirdCountEmerald != null && locationItems.ContainsKey(birdItemId) && isCountZero)
				{
					Color currentPriceColor = Color.white;
					if (locationItems[birdItemId].DiamondPrice > 0)
					{
						textBirdCountEmerald.color = Utils.HexToColor(PRICE_COLOR_EMERALD);
						int birdPrice = formManager.IsPremium ? (int)((float)locationItems[birdItemId].DiamondPrice * formManager.PremiumDiscount) : locationItems[birdItemId].DiamondPrice;
						textBirdCountEmerald.text = birdPrice.ToString();
						birdGoldIcon.gameObject.SetActive(false);
						birdEmeraldIcon.gameObject.SetActive(true);
					}
					else if (locationItems[birdItemId].GoldPrice > 0)
					{
						textBirdCountEmerald.color = Color.yellow;
						int birdPrice = formManager.IsPremium ? (int)((float)locationItems[birdItemId].GoldPrice * formManager.PremiumDiscount) : locationItems[birdItemId].GoldPrice;
						textBirdCountEmerald.text = birdPrice.ToString();
						birdGoldIcon.gameObject.SetActive(true);
						birdEmeraldIcon.gameObject.SetActive(false);
					}

					bool isBirdPadActive = isCountZero && ((locationItems[birdItemId].DiamondPrice > 0) || (locationItems[birdItemId].GoldPrice > 0));
					if (birdPadEmerald != null && birdPadEmerald.gameObject.activeSelf != isBirdPadActive)
					{
						birdPadEmerald.gameObject.SetActive(isBirdPadActive);
					}

					if (isBirdPadActive && (!firstCheckedZeroBirds && !lowAmmoTutorialInited))
					{
						firstCheckedZeroBirds = true;
						showAlert = true;
					}
					if (birdPadEmerald != null && birdPadEmerald.gameObject.activeSelf && (!lowAmmoTutorialInited && showAlert))
					{
						CurrentEmptyItem = itemType;
						showAlert = false;
					}
				}
				else
				{
					if (birdPadEmerald != null && birdPadEmerald.gameObject.activeSelf)
						birdPadEmerald.gameObject.SetActive(false);
				}
				break;
			case LocationItem.HealthBottle:
				// Same flow for the health elixir, with its own first-time flag.
				int healthItemId = entityManager.Hero.RpgData.ElixirHealthId;
				if (textHealthCountEmerald != null && locationItems.ContainsKey(healthItemId) && isCountZero)
				{
					Color currentPriceColor = Color.white;
					if (locationItems[healthItemId].DiamondPrice > 0)
					{
						textHealthCountEmerald.color = Utils.HexToColor(PRICE_COLOR_EMERALD);
						int healthPrice = formManager.IsPremium ? (int)((float)locationItems[healthItemId].DiamondPrice * formManager.PremiumDiscount) : locationItems[healthItemId].DiamondPrice;
						textHealthCountEmerald.text = healthPrice.ToString();
						healthGoldIcon.gameObject.SetActive(false);
						healthEmeraldIcon.gameObject.SetActive(true);
					}
					else if (locationItems[healthItemId].GoldPrice > 0)
					{
						textHealthCountEmerald.color = Color.yellow;
						int healthPrice = formManager.IsPremium ? (int)((float)locationItems[healthItemId].GoldPrice * formManager.PremiumDiscount) : locationItems[healthItemId].GoldPrice;
						textHealthCountEmerald.text = healthPrice.ToString();
						healthGoldIcon.gameObject.SetActive(true);
						healthEmeraldIcon.gameObject.SetActive(false);
					}

					bool isHealthPadActive = isCountZero && ((locationItems[healthItemId].DiamondPrice > 0) || (locationItems[healthItemId].GoldPrice > 0));
					if (healthPadEmerald != null && healthPadEmerald.gameObject.activeSelf != isHealthPadActive)
					{
						healthPadEmerald.gameObject.SetActive(isHealthPadActive);
					}

					if (isHealthPadActive && (!firstCheckedZeroHealthBottle && !lowAmmoTutorialInited))
					{
						firstCheckedZeroHealthBottle = true;
						showAlert = true;
					}
					if (healthPadEmerald != null && healthPadEmerald.gameObject.activeSelf && (!lowAmmoTutorialInited && showAlert))
					{
						CurrentEmptyItem = itemType;
						showAlert = false;
					}
				}
				else
				{
					if (healthPadEmerald != null && healthPadEmerald.gameObject.activeSelf)
						healthPadEmerald.gameObject.SetActive(false);
				}
				break;
			case LocationItem.EnergyBottle:
				// Same flow for the energy elixir; the shared showAlert flag is cleared by
				// whichever item type consumes it first.
				int energyItemId = entityManager.Hero.RpgData.ElixirEnergyId;
				if (textEnergyCountEmerald != null && locationItems.ContainsKey(energyItemId) && isCountZero)
				{
					Color currentPriceColor = Color.white;
					if (locationItems[energyItemId].DiamondPrice > 0)
					{
						textEnergyCountEmerald.color = Utils.HexToColor(PRICE_COLOR_EMERALD);
						int energyPrice = formManager.IsPremium ? (int)((float)locationItems[energyItemId].DiamondPrice * formManager.PremiumDiscount) : locationItems[energyItemId].DiamondPrice;
						textEnergyCountEmerald.text = energyPrice.ToString();
						energyGoldIcon.gameObject.SetActive(false);
						energyEmeraldIcon.gameObject.SetActive(true);
					}
					else if (locationItems[energyItemId].GoldPrice > 0)
					{
						textEnergyCountEmerald.color = Color.yellow;
						int energyPrice = formManager.IsPremium ? (int)((float)locationItems[energyItemId].GoldPrice * formManager.PremiumDiscount) : locationItems[energyItemId].GoldPrice;
						textEnergyCountEmerald.text = energyPrice.ToString();
						energyGoldIcon.gameObject.SetActive(true);
						energyEmeraldIcon.gameObject.SetActive(false);
					}

					bool isEnergyPadActive = isCountZero && ((locationItems[energyItemId].DiamondPrice > 0) || (locationItems[energyItemId].GoldPrice > 0));
					if (energyPadEmerald != null && energyPadEmerald.gameObject.activeSelf != isEnergyPadActive)
					{
						energyPadEmerald.gameObject.SetActive(isEnergyPadActive);
					}

					if (isEnergyPadActive && (!firstCheckedZeroEnergyBottle && !lowAmmoTutorialInited))
					{
						firstCheckedZeroEnergyBottle = true;
						showAlert = true;
					}
					if (energyPadEmerald != null && energyPadEmerald.gameObject.activeSelf && (!lowAmmoTutorialInited && showAlert))
					{
						CurrentEmptyItem = itemType;
						showAlert = false;
					}
				}
				else
				{
					if (energyPadEmerald != null && energyPadEmerald.gameObject.activeSelf)
						energyPadEmerald.gameObject.SetActive(false);
				}
				break;
		}

		// CurrentEmptyItem persists between calls, so once it is set this branch runs on each
		// later call while the tutorial is not started, pushing the five-second deadline forward
		// each time.
		if (CurrentEmptyItem != LocationItem.None && !lowAmmoTutorialInited)
		{
			showLowAmmoAlertTime = Time.time + 5;
			ShowLowAmmoAlertMessage(CurrentEmptyItem, true);
		}
		else if (lowAmmoTutorialInited && Time.time > showLowAmmoAlertTime)
		{
			HideLowAmmoAlertMessage();
		}
	}
	#endregion
}
