/*
 * Drives the in-location HUD each frame. OnUpdate advances tutorial timing, then UpdatePersonInfo
 * refreshes the hero's item icons, ammo and bird counters, crosshair and ability pads, and the
 * remaining calls update the rating, target, chat and quest panels. OnLateUpdate handles the
 * floating name titles over other players, moving PlayerTitleFrame objects between the frames pool
 * and usedTitles. Pad states come from availability checks combined with cooldown objects, and
 * each is written to an Animator trigger pair where the opposite trigger is reset. Several fields
 * cache the last shown value so text and icons are rewritten only on change.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.CommonServerData;
using Assets.Scripts.CommonServerData.Entries;
using JetBrains.Annotations;
using Object = UnityEngine.Object;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using Debug=UnityEngine.Debug;

internal partial class LocationForm : GuiForm
{
	/// <summary>
	/// Polled on every RootControl.OnUpdate until layer 0 of the achievement animator reaches the
	/// "FadeFinish" state; it then unsubscribes itself and clears isAchievementActive, so it runs
	/// at most until that state is first seen.
	/// </summary>
	private void FadeInAchUpdate(object sender, EventArgs e)
	{
		if (achievementInfoAnimator.GetCurrentAnimatorStateInfo(0).IsName("FadeFinish"))
		{
			RootControl.OnUpdate -= FadeInAchUpdate;
			isAchievementActive = false;
		}
	}

	/// <summary>
	/// Only records the event in achievementsQueue; no UI is touched in this method.
	/// </summary>
	private void OnAchievementComplete(int id, bool achievePublic, bool achieveAgain)
	{
		achievementsQueue.Enqueue(new AchievementData { id = id, achievePublic = achievePublic, achieveAgain = achieveAgain });
	}

	/// <summary>
	/// Shows the red crosshair when the weapon can hit and the white one otherwise; SetActive is
	/// called only when the state actually differs, so unchanged frames make no calls.
	/// </summary>
	private void UpdateCrosshair(WeaponBehaviour weapon)
	{
		if (weapon.CanHit())
		{
			if (crosshairRed != null && !crosshairRed.gameObject.activeSelf)
			{
				crosshairRed.gameObject.SetActive(true);
			}
			if (crosshairWhite != null && crosshairWhite.gameObject.activeSelf)
			{
				crosshairWhite.gameObject.SetActive(false);
			}
		}
		else
		{
			if (crosshairWhite != null && !crosshairWhite.gameObject.activeSelf)
			{
				crosshairWhite.gameObject.SetActive(true);
			}
			if (crosshairRed != null && crosshairRed.gameObject.activeSelf)
			{
				crosshairRed.gameObject.SetActive(false);
			}
		}
		// The previous position is passed in and the result stored back, so crosshairPosition
		// carries over from frame to frame; all three markers share it, including the hit marker,
		// which is not toggled here.
		crosshairPosition = weapon.ComputeCrosshairPosition(crosshairPosition);
		if (crosshairRed != null)
		{
			crosshairRed.anchoredPosition = crosshairPosition;
		}
		if (crosshairWhite != null)
		{
			crosshairWhite.anchoredPosition = crosshairPosition;
		}
		if (crosshairHit != null)
		{
			crosshairHit.anchoredPosition = crosshairPosition;
		}
	}

	/// <summary>
	/// Nothing is available without at least one bird. Flamethrower needs a target or ground point
	/// that is not under a roof within 100 units and a clear parabolic path from the head. Shotgun
	/// is blocked by three or more non-lobby birds, Plasmagun by any turret, and every other type
	/// is allowed.
	/// </summary>
	private bool CheckIfSecondaryAttackAvailableGUI(WeaponBehaviour weapon, Entity hero)
	{
		if (hero.RpgData.BirdCount > 0)
		{
			if (hero.RpgData.PersonType == PersonType.Flamethrower)
			{
				if (weapon.MainTarget != null && weapon.LookTarget != null)
				{
					if (!Utils3D.IsUnderRoof(weapon.MainTarget, 100f) && Utils3D.CheckParabolicPath(hero.Head, weapon.LookTarget))
					{
						return true;
					}
				}
				else if (weapon.MainTarget == null && weapon.IsGroundTargeted)
				{
					// The ground point is raised 0.2 units on y before both the roof test and the
					// path test use it.
					Vector3 vector = weapon.GroundTarget + new Vector3(0f, 0.2f, 0f);
					if (!Utils3D.IsUnderRoof(vector, 100f) && Utils3D.CheckParabolicPath(hero.Head.position, vector))
					{
						return true;
					}
				}
				// Any flamethrower case not matched above, such as a target without a look target,
				// ends here as unavailable.
				return false;
			}
			if (hero.RpgData.PersonType == PersonType.Shotgun)
			{
				// Lobby birds are not counted: two lobby birds plus two others give num = 2, so
				// the attack stays available.
				Dictionary<int, EntityLoader> list = entityManager.GetList(EntityType.Bird);
				int num = 0;
				foreach (EntityLoader value in list.Values)
				{
					if (value.RpgData.BirdType != BirdType.Lobby)
					{
						num++;
					}
				}
				if (num >= 3)
				{
					return false;
				}
			}
			else if (hero.RpgData.PersonType == PersonType.Plasmagun)
			{
				Dictionary<int, EntityLoader> list2 = entityManager.GetList(EntityType.Turret);
				if (list2.Count > 0)
				{
					return false;
				}
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns false when any manager or the hero is missing, when ammo is out, or when jumping
	/// with JumpRank of zero or less. A flamethrower that can play Attack defers to
	/// FlameAttackBehaviour.CanAttack.
	/// </summary>
	private bool CheckIfPrimaryAttackAvailableGUI()
	{
		if (entityManager != null && entityManager.Hero != null && inputManager != null)
		{
			Entity hero = entityManager.Hero;
			if (!hero.RpgData.HasAmmo)
			{
				return false;
			}
			if (hero.IsPlaying(BehaviourType.Jump) && hero.RpgData.JumpRank <= 0)
			{
				return false;
			}
			if (hero.CanPlay(BehaviourType.Attack) && hero.RpgData.PersonType == PersonType.Flamethrower)
			{
				FlameAttackBehaviour flameAttackBehaviour = hero.FindBehaviour(BehaviourType.Attack) as FlameAttackBehaviour;
				if (flameAttackBehaviour != null)
				{
					return flameAttackBehaviour.CanAttack();
				}
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Runs after UpdatePersonInfo has set birdPad.interactable from the bird count, so within a
	/// frame this result overrides that. The pad is enabled only when the attack is available and
	/// the cooldown is idle. Progress stays visible if either holds.
	/// </summary>
	private void UpdateBirdPad(WeaponBehaviour weapon, Entity hero)
	{
		bool flag = CheckIfSecondaryAttackAvailableGUI(weapon, hero);
		if (inputManager != null && flag && !birdCooldown.IsInCooldown)
		{
			if (birdsPadAnimator != null)
			{
				birdsPadAnimator.ResetTrigger("Disabled");
				birdsPadAnimator.SetTrigger("Normal");
			}
			if (birdPad != null && !birdPad.IsInteractable())
			{
				birdPad.interactable = true;
			}
		}
		else
		{
			if (birdsPadAnimator != null)
			{
				birdsPadAnimator.ResetTrigger("Normal");
				birdsPadAnimator.SetTrigger("Disabled");
			}
			if (birdPad != null && birdPad.IsInteractable())
			{
				birdPad.interactable = false;
			}
		}
		if (flag || birdCooldown.IsInCooldown)
		{
			birdCooldown.SetProgressVisible(true);
		}
		else
		{
			birdCooldown.SetProgressVisible(false);
		}
	}

	private void UpdateAttackJoystick(Entity hero)
	{
		// During the primary-weapon tutorial step both triggers are reset and neither is set, so
		// the joystick animator keeps whatever state it is in.
		if (currentTutorialStep == TutorialStep.WeaponPrimary)
		{
			attackJoystickAnimator.ResetTrigger("Disabled");
			attackJoystickAnimator.ResetTrigger("Normal");
		}
		else if (inputManager != null && CheckIfPrimaryAttackAvailableGUI())
		{
			if (attackJoystickAnimator != null)
			{
				attackJoystickAnimator.ResetTrigger("Disabled");
				attackJoystickAnimator.SetTrigger("Normal");
			}
		}
		else if (attackJoystickAnimator != null)
		{
			attackJoystickAnimator.ResetTrigger("Normal");
			attackJoystickAnimator.SetTrigger("Disabled");
		}
	}

	/// <summary>
	/// The bottle is usable only below full health (Health under 1), outside cooldown and with at
	/// least one potion; progress is shown while potions remain or a cooldown runs.
	/// </summary>
	private void UpdateHealthBottle(Entity hero)
	{
		if (hero != null && hero.RpgData != null)
		{
			if (hero.RpgData.Health < 1f && !healthCooldown.IsInCooldown && currentHealthPotions > 0)
			{
				healthBottleAnimator.SetTrigger("Normal");
				healthBottleAnimator.ResetTrigger("Disabled");
				if (healthPad != null && !healthPad.IsInteractable())
				{
					healthPad.interactable = true;
				}
			}
			else
			{
				healthBottleAnimator.ResetTrigger("Normal");
				healthBottleAnimator.SetTrigger("Disabled");
				if (healthPad != null && healthPad.IsInteractable())
				{
					healthPad.interactable = false;
				}
			}
			if (currentHealthPotions > 0 || healthCooldown.IsInCooldown)
			{
				healthCooldown.SetProgressVisible(true);
			}
			else
			{
				healthCooldown.SetProgressVisible(false);
			}
		}
	}

	/// <summary>
	/// Unlike the health bottle, enabling depends only on the cooldown; the potion count affects
	/// just the progress visibility.
	/// </summary>
	private void UpdateEnergyBottle(Entity hero)
	{
		if (hero != null && hero.RpgData != null)
		{
			if (!energyCooldown.IsInCooldown)
			{
				energyBottleAnimator.SetTrigger("Normal");
				energyBottleAnimator.ResetTrigger("Disabled");
				if (energyPad != null && !energyPad.IsInteractable())
				{
					energyPad.interactable = true;
				}
			}
			else
			{
				energyBottleAnimator.ResetTrigger("Normal");
				energyBottleAnimator.SetTrigger("Disabled");
				if (energyPad != null && energyPad.IsInteractable())
				{
					energyPad.interactable = false;
				}
			}
			if (currentEnergyPotions > 0 || energyCooldown.IsInCooldown)
			{
				energyCooldown.SetProgressVisible(true);
			}
			else
			{
				energyCooldown.SetProgressVisible(false);
			}
		}
	}

	private void OnUpdate(object sender, EventArgs e)
	{
		// tutorialFinishStartTime accumulates frame time, with -1 meaning inactive; once it
		// reaches tutorialFinishFinishTime both reset to -1 and the next tutorial step starts, so
		// the step advances once.
		if (tutorialFinishStartTime != -1f && currentTutorialStep == TutorialStep.Finish)
		{
			tutorialFinishStartTime += Time.deltaTime;
			if (tutorialFinishStartTime >= tutorialFinishFinishTime)
			{
				tutorialFinishStartTime = -1f;
				tutorialFinishFinishTime = -1f;
				NextTutorialStep();
			}
		}
		if (currentTutorialStep == TutorialStep.Potion)
		{
			// The potion tutorial starts once when the health bar is partly filled (neither 0 nor
			// 1) and finishes when the bar returns to empty or full.
			if (health != null && health.fillAmount != 0f && health.fillAmount != 1f)
			{
				if (!isPotionAnimationInited)
				{
					InitTutorial();
				}
			}
			else if (isPotionAnimationInited)
			{
				FinishTutorialState();
			}
		}
		UpdatePersonInfo();
		if (inputManager != null && formManager != null)
		{
			// While a tutorial form is active, this return also skips the timers, chat, quest
			// updates and the deferred settings save below.
			if (formManager.IsTutorialActive())
			{
				return;
			}
			if (inputManager.Pause)
			{
				FormOpenButtonClick(FormType.Pause);
			}
			if (inputManager.Rating)
			{
				FormOpenButtonClick(FormType.RatingLocation);
			}
			ActivateMobileChat(false);
		}
		UpdateTargetTimer();
		UpdateRatingTimer();
		UpdateChatMessage();
		UpdateQuestNotification();
		ShowDailyQuestForm();
		// The save is retried each frame until SaveSettings returns true and the hero exists.
		if (deferredSaveSettings && networkManager != null && entityManager != null && entityManager.Hero != null)
		{
			deferredSaveSettings = !networkManager.SaveSettings();
		}
	}

	/// <summary>
	/// Icons and counters update only while both managers and the hero's RpgData exist. The elixir
	/// icons are set once, the ammo icon whenever AmmoId changes, and the bird icon per the rules
	/// below. The ammo, bird, joystick and bottle widgets follow.
	/// </summary>
	private void UpdatePersonInfo()
	{
		if (entityManager != null && formManager != null)
		{
			Entity hero = entityManager.Hero;
			if (hero != null && hero.RpgData != null)
			{
				if (hero.RpgData.IsPersonDataReceived)
				{
					if (healthIcon != null && healthGlowIcon != null && !itemIconsInited)
					{
						formManager.UpdateItemIcon(healthIcon, hero.RpgData.ElixirHealthId);
						formManager.UpdateItemIcon(healthGlowIcon, hero.RpgData.ElixirHealthId);
					}
					if (energyIcon != null && energyGlowIcon != null && !itemIconsInited)
					{
						formManager.UpdateItemIcon(energyIcon, hero.RpgData.ElixirEnergyId);
						formManager.UpdateItemIcon(energyGlowIcon, hero.RpgData.ElixirEnergyId);
					}
					if (ammoIcon != null && ammoGlowIcon != null && currentAmmoId != hero.RpgData.AmmoId)
					{
						formManager.UpdateItemIcon(ammoIcon, hero.RpgData.AmmoId);
						formManager.UpdateItemIcon(ammoGlowIcon, hero.RpgData.AmmoId);
						currentAmmoId = hero.RpgData.AmmoId;
					}
					// For Plasmagun the bird slot shows the turret sprite while no turret exists
					// and the bird item icon once one does; it is refreshed only on first init or
					// when the turret count changes (e.g. lastTurretCount 0, a turret spawns,
					// count 1, icon switches).
					if (hero.RpgData.PersonType == PersonType.Plasmagun)
					{
						Dictionary<int, EntityLoader> dictionary = ((entityManager == null) ? null : entityManager.GetList(EntityType.Turret));
						if (birdIcon != null && birdGlowIcon != null && (!itemIconsInited || (dictionary != null && dictionary.Count != lastTurretCount)))
						{
							if (dictionary != null && dictionary.Count > 0)
							{
								formManager.UpdateItemIcon(birdIcon, hero.RpgData.BirdId);
								formManager.UpdateItemIcon(birdGlowIcon, hero.RpgData.BirdId);
							}
							else
							{
								birdIcon.sprite = turret;
								birdGlowIcon.sprite = turret;
							}
							lastTurretCount = ((dictionary != null) ? dictionary.Count : 0);
						}
					}
					else
					{
						// Other person types rewrite the bird icons every frame once person data
						// has arrived.
						if (birdIcon != null)
						{
							formManager.UpdateItemIcon(birdIcon, hero.RpgData.BirdId);
						}
						if (birdGlowIcon != null)
						{
							formManager.UpdateItemIcon(birdGlowIcon, hero.RpgData.BirdId);
						}
					}
					// Set even when some icon references are null, so skipped elixir icons are not
					// retried.
					itemIconsInited = true;
				}
				WeaponBehaviour weapon = hero.GetWeapon();
				if (weapon != null)
				{
					UpdateCrosshair(weapon);
				}
				if (textAmmoCount != null)
				{
					// Text changes only when the magazine count differs from the cached ammoCount;
					// a negative count shows blank text and, below, hides the bullets pad counter.
					if (ammoCount != hero.RpgData.MagazinesCount)
					{
						ammoCount = hero.RpgData.MagazinesCount;
						if (ammoCount < 0)
						{
							textAmmoCount.text = string.Empty;
						}
						else
						{
							textAmmoCount.text = ammoCount.ToString();
						}
					}
					// The item check receives magazines plus the rounds in the current magazine,
					// or 0 when the hero has no ammo.
					CheckItemCount(LocationItem.Ammo, hero.RpgData.HasAmmo ? (hero.RpgData.MagazinesCount + hero.RpgData.CurrentCapacity) : 0);
				}
				if (guiBulletsPadCount != null)
				{
					if (hero.RpgData.MagazinesCount < 0)
					{
						if (guiBulletsPadCount.gameObject.activeSelf)
						{
							guiBulletsPadCount.gameObject.SetActive(false);
						}
					}
					else if (!guiBulletsPadCount.gameObject.activeSelf)
					{
						guiBulletsPadCount.gameObject.SetActive(true);
					}
				}
				if (ammoCooldown != null)
				{
					ammoCooldown.Manual = true;
					float progress = ammoCooldown.GetProgress();
					// Fill ratio of the current magazine, e.g. 15 of 30 rounds gives 0.5;
					// SetProgress is called only when it differs from the displayed value.
					float num = (float)hero.RpgData.CurrentCapacity / (float)hero.RpgData.MagazineCapacity;
					if (progress != num)
					{
						ammoCooldown.SetProgress(num);
					}
				}
				if (textBirdCount != null)
				{
					if (birdCount != hero.RpgData.BirdCount)
					{
						birdCount = hero.RpgData.BirdCount;
						textBirdCount.text = birdCount.ToString();
					}
					if (birdPad != null)
					{
						// The bird pad is interactable whenever any bird is held; UpdateBirdPad
						// later in the same frame may switch it again.
						if (birdCount > 0)
						{
							if (!birdPad.interactable)
							{
								birdPad.interactable = true;
							}
						}
						else if (birdPad.interactable)
						{
							birdPad.interactable = false;
						}
						CheckItemCount(LocationItem.Bird, birdCount);
					}
				}
				if (weapon != null)
				{
					UpdateBirdPad(weapon, hero);
				}
				UpdateAttackJoystick(hero);
				UpdateHealthBottle(hero);
				UpdateEnergyBottle(hero);
			}
		}
	}

	/// <summary>
	/// Plays the target panel's start animation once per received target, waiting until the form is
	/// open and the loading image is gone; clearing isTargetRecieved prevents replays.
	/// </summary>
	private void UpdateTargetTimer()
	{
		if (formManager != null && IsOpen && isTargetRecieved && !formManager.IsLoadingImageVisible)
		{
			if (targetPanelAnimator != null)
			{
				targetPanelAnimator.ResetTrigger("hide");
				targetPanelAnimator.SetTrigger("start");
			}
			isTargetRecieved = false;
		}
	}

	private void UpdateRatingTimer()
	{
		// Survival has no rating display, so any deferred rating also waits here.
		if (formManager != null && formManager.GameType == GameType.Survival)
		{
			return;
		}
		// Replays a rating change that OnChangeRating stored while the hero played the death
		// behaviour.
		if (showRatingDeferred)
		{
			if (entityManager == null || entityManager.Hero == null)
			{
				return;
			}
			Entity hero = entityManager.Hero;
			if (!hero.IsPlaying(BehaviourType.Death))
			{
				OnChangeRating(newRating, newGuildRating, newInRating);
				showRatingDeferred = false;
			}
		}
		// In tournaments the panel alternates every 30 seconds between the lives-left hearts and
		// the tournament title.
		if (formManager.GameType == GameType.Tournament)
		{
			if (showRatingTimer)
			{
				if (Time.time - ratingTime > 30f)
				{
					showRatingTimer = false;
					ratingTime = Time.time;
				}
			}
			else if (Time.time - ratingTime > 30f)
			{
				showRatingTimer = true;
				ratingTime = Time.time;
			}
			if (showRatingTimer)
			{
				if (ratingText != null)
				{
					ratingText.text = string.Empty;
				}
				if (ratingLifeText != null)
				{
					Entity entity = entityManager.Hero;
					string text = string.Empty;
					if (entity != null)
					{
						text = entity.RpgData.TournamentLifesLeft.ToString();
					}
					if (text != ratingLifeText.text)
					{
						ratingLifeText.text = text;
					}
				}
				if (ratingHearthPanel != null)
				{
					ratingHearthPanel.gameObject.SetActive(true);
				}
			}
			else
			{
				if (ratingHearthPanel != null)
				{
					ratingHearthPanel.gameObject.SetActive(false);
				}
				if (ratingText != null)
				{
					string text2 = localizationManager.Translate("lobby_tournament_title");
					if (text2 != ratingText.text)
					{
						ratingText.text = text2;
					}
				}
			}
		}
		else
		{
			// Otherwise the countdown text shows for 5 seconds, then the rating title for
			// RATING_TIME_TEXT seconds, and so on.
			if (showRatingTimer)
			{
				if (Time.time - ratingTime > 5f)
				{
					showRatingTimer = false;
					ratingTime = Time.time;
				}
			}
			else if (Time.time - ratingTime > RATING_TIME_TEXT)
			{
				showRatingTimer = true;
				ratingTime = Time.time;
			}
			if (showRatingTimer)
			{
				if (ratingText != null)
				{
					string text3 = Utils.getDateTime((int)timeTillMidnight, false, true, true, true, false);
					if (text3 != ratingText.text)
					{
						ratingText.text = text3;
					}
				}
			}
			else if (ratingText != null)
			{
				string text4 = localizationManager.Translate("lobby_rating_title");
				if (text4 != ratingText.text)
				{
					ratingText.text = text4;
				}
			}
		}
		// Counts down each frame and wraps to 86400 seconds (one day) once it goes negative.
		timeTillMidnight -= Time.deltaTime;
		if (timeTillMidnight < 0f)
		{
			timeTillMidnight = 86400f;
		}
		// Arrows are cleared 3 seconds after the last rating change; the info panel is hidden
		// after 5 seconds, but only once its animator has reached the "Base Layer.normal" state.
		if (Time.time - changeRatingTime > 3f && ratingArrowAnimator != null)
		{
			ratingArrowAnimator.SetBool("GreenArrow", false);
			ratingArrowAnimator.SetBool("RedArrow", false);
		}
		if (Time.time - changeRatingTime > 5f && ratingInfoAnimator != null)
		{
			AnimatorStateInfo currentAnimatorStateInfo = ratingInfoAnimator.GetCurrentAnimatorStateInfo(0);
			if (currentAnimatorStateInfo.IsName("Base Layer.normal"))
			{
				ratingInfoAnimator.ResetTrigger("start");
				ratingInfoAnimator.SetTrigger("hide");
			}
		}
	}

	private void OnLateUpdate(object sender, EventArgs e)
	{
		// Titles are created before they are updated, so a newly assigned frame is positioned in
		// the same frame; nothing runs without a hero.
		if (entityManager != null && entityManager.Hero != null)
		{
			CreateEnemyTitles();
			UpdateTitles();
			if (waitingForLoginId)
			{
				UpdateSurvivalLeader(leaderLoginId);
			}
			UpdateIndicators();
		}
	}

	/// <summary>
	/// True when the rating crosses the limit from above to at or below it: currentRating 1005,
	/// rating 998, limit 1000 shows the message with 1000 formatted in. It relies on currentRating
	/// still holding the previous value.
	/// </summary>
	private bool ShowBestPlayerInfo(int rating, int limit)
	{
		if (currentRating > limit && rating <= limit)
		{
			if (ratingInfoAnimator != null)
			{
				ratingInfoAnimator.ResetTrigger("hide");
				ratingInfoAnimator.SetTrigger("start");
			}
			if (ratingInfoText != null)
			{
				ratingInfoText.text = string.Format(localizationManager.Translate("location_rating_become_better"), limit);
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Mirror of ShowBestPlayerInfo: true when the rating moves from at or below the limit to above
	/// it.
	/// </summary>
	private bool ShowWorstPlayerInfo(int rating, int limit)
	{
		if (currentRating <= limit && rating > limit)
		{
			if (ratingInfoAnimator != null)
			{
				ratingInfoAnimator.ResetTrigger("hide");
				ratingInfoAnimator.SetTrigger("start");
			}
			if (ratingInfoText != null)
			{
				ratingInfoText.text = string.Format(localizationManager.Translate("location_rating_become_worse"), limit);
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// A lower rating number counts as better: the green arrow is set when the new value is below
	/// the old one. Changes during the hero's death are stored and replayed later by
	/// UpdateRatingTimer. Survival is ignored, and the rating bars are shown only outside survival
	/// and tournament modes.
	/// </summary>
	public void OnChangeRating(int rating, int guild_rating, bool inRating)
	{
		if (entityManager == null || entityManager.Hero == null)
		{
			return;
		}
		if (formManager != null && formManager.GameType == GameType.Survival)
		{
			return;
		}
		if (formManager != null && formManager.GameType != GameType.Survival && formManager.GameType != GameType.Tournament)
		{
			ratingBar.gameObject.SetActive(inRating);
			ratingGuildBar.gameObject.SetActive(inRating);
		}
		Entity hero = entityManager.Hero;
		if (hero.IsPlaying(BehaviourType.Death))
		{
			showRatingDeferred = true;
			newRating = rating;
			newGuildRating = guild_rating;
			newInRating = inRating;
		}
		else
		{
			if (currentGuildRating != guild_rating)
			{
				if (ratingGuildValue != null)
				{
					ratingGuildValue.text = guild_rating.ToString();
				}
				// The guild arrow turns green when the guild rating decreases and red when it
				// increases.
				bool flag = guild_rating < currentGuildRating;
				ratingGuildArrowAnimator.SetBool("GreenArrow", flag);
				ratingGuildArrowAnimator.SetBool("RedArrow", !flag);
				currentGuildRating = guild_rating;
			}
			if (currentRating != rating)
			{
				if (ratingValue != null)
				{
					ratingValue.text = rating.ToString();
				}
				changeRatingTime = Time.time;
				// A currentRating of -1 means nothing was shown before, so the first value sets
				// the text without arrows or messages.
				if (rating != currentRating && currentRating != -1)
				{
					if (rating < currentRating)
					{
						if (rating > 1)
						{
							// Thresholds are tried in the order shown and only the first crossing
							// is shown; a rating of 1 or less shows the top-place message instead.
							if (!ShowBestPlayerInfo(rating, MAX_TITLES_COUNT) && !ShowBestPlayerInfo(rating, JOYSTICK_Y_OFFSET) && !ShowBestPlayerInfo(rating, 1000))
							{
								ShowBestPlayerInfo(rating, 10000);
							}
						}
						else
						{
							if (ratingInfoText != null)
							{
								ratingInfoText.text = localizationManager.Translate("location_rating_become_the_best");
							}
							if (ratingInfoAnimator != null)
							{
								ratingInfoAnimator.ResetTrigger("hide");
								ratingInfoAnimator.SetTrigger("start");
							}
						}
					}
					else if (!ShowWorstPlayerInfo(rating, 10000) && !ShowWorstPlayerInfo(rating, 1000) && !ShowWorstPlayerInfo(rating, JOYSTICK_Y_OFFSET))
					{
						ShowWorstPlayerInfo(rating, MAX_TITLES_COUNT);
					}
					bool flag2 = rating < currentRating;
					ratingArrowAnimator.SetBool("GreenArrow", flag2);
					ratingArrowAnimator.SetBool("RedArrow", !flag2);
				}
				currentRating = rating;
			}
		}
	}

	/// <summary>
	/// Matches each used frame to the contender whose title is that frame's RootTransform, updating
	/// its hit marker and title. A frame with no contender is disabled, returned to the pool and
	/// removed. The loop then breaks, so at most one frame is recycled per call and later frames
	/// skip this frame's update.
	/// </summary>
	private void UpdateTitles()
	{
		if (networkManager != null && networkManager.SharedData != null)
		{
			List<GameObject> contenders = networkManager.SharedData.GetContenders();
			for (int i = 0; i < usedTitles.Count; i++)
			{
				PlayerTitleFrame playerTitleFrame = usedTitles[i];
				if (playerTitleFrame == null)
				{
					continue;
				}
				bool flag = true;
				for (int j = 0; j < contenders.Count; j++)
				{
					GameObject gameObject = contenders[j];
					if (gameObject == null)
					{
						continue;
					}
					PersonDataReceiver component = gameObject.GetComponent<PersonDataReceiver>();
					if (component == null)
					{
						continue;
					}
					if (component.Title == playerTitleFrame.RootTransform)
					{
						UpdateCrosshairHit(component, playerTitleFrame);
						UpdateTitle(component, playerTitleFrame);
						flag = false;
						break;
					}
				}
				if (flag)
				{
					playerTitleFrame.Disable();
					frames.Push(playerTitleFrame);
					usedTitles.Remove(playerTitleFrame);
					break;
				}
			}
		}
	}

	/// <summary>
	/// flag means hide and flag2 allows showing. A title stays visible only if a camera is found,
	/// the person's collider is inside the view frustum, no ground-layer hit lies between the
	/// screen centre and the head, and the person is alive.
	/// </summary>
	private void UpdateTitle(PersonDataReceiver person, PlayerTitleFrame title)
	{
		bool flag = false;
		bool flag2 = true;
		if (person.Title != null && person.Head != null)
		{
			GameObject gameObject = Utils3D.FindCamera();
			if (gameObject != null && gameObject.camera != null)
			{
				RaycastHit hitInfo;
				// The whole vector is halved, so the point is at the screen centre and at half the
				// near-plane distance.
				Vector3 vector = gameObject.camera.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, gameObject.camera.nearClipPlane) / 2f);
				Vector3 vector2 = person.Head.transform.position;
				int mask = LayerUtils.GroundMask();
				if (GeometryUtility.TestPlanesAABB(GeometryUtility.CalculateFrustumPlanes(gameObject.camera), person.collider.bounds))
				{
					if (Physics.Linecast(vector, vector2, out hitInfo, mask))
					{
						flag = true;
					}
					else
					{
						Vector3 titlePosition = GetTitlePosition(person.Title.localPosition, person.transform, person.Head, person.PersonType);
						if (!person.IsDead)
						{
							// When the hero dealt the last damage within HEALTH_BAR_HIDE_TIME, the
							// health bar timer starts once with that duration; otherwise it is
							// restarted with zero when not running or when the damage is older.
							if (person.AttackerId == entityManager.Hero.View.viewID.id && Time.time - person.LastDamageTime < HEALTH_BAR_HIDE_TIME)
							{
								if (!title.IsTimerStarted)
								{
									title.StartShowHealthbar(HEALTH_BAR_HIDE_TIME);
								}
								title.SetHealth(person.Health);
							}
							else
							{
								title.SetHealth(person.Health);
								if (!title.IsTimerStarted || (title.IsTimerStarted && Time.time - person.LastDamageTime > HEALTH_BAR_HIDE_TIME))
								{
									title.StartShowHealthbar(0f);
								}
							}
						}
						else
						{
							title.SetHealth(person.Health);
							title.StartShowHealthbar(0f);
						}
						// An inactive title is only placed here and activated at the end of the
						// method. An active one gets fresh nickname, team and friend data when its
						// text no longer matches, as after the frame was reused for another
						// person.
						if (!person.Title.gameObject.activeSelf)
						{
							person.Title.localPosition = titlePosition;
							flag2 = true;
						}
						else
						{
							if (title.EnemyText != person.NickName)
							{
								bool isFriend = false;
								if (formManager != null)
								{
									isFriend = formManager.groupMembersIds.Contains(person.LoginId);
								}
								title.SetData(person.NickName, person.TeamID, entityManager.Hero.RpgData.TeamID, isFriend);
							}
							person.Title.localPosition = titlePosition;
						}
					}
				}
				else
				{
					flag = true;
				}
			}
		}
		// Dead persons always hide their title, whatever was decided above.
		if (person.IsDead)
		{
			flag = true;
		}
		if (person.Title != null)
		{
			if (flag)
			{
				if (person.Title.gameObject.activeSelf)
				{
					person.Title.gameObject.SetActive(false);
				}
			}
			else if (flag2 && !person.Title.gameObject.activeSelf)
			{
				person.Title.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Gives a pooled frame to each contender that has a head, a non-empty nickname and no title
	/// yet; when the pool is empty, remaining contenders wait until UpdateTitles returns a frame.
	/// </summary>
	private void CreateEnemyTitles()
	{
		if (networkManager != null && networkManager.SharedData != null)
		{
			List<GameObject> contenders = networkManager.SharedData.GetContenders();
			for (int i = 0; i < contenders.Count; i++)
			{
				GameObject gameObject = contenders[i];
				if (gameObject == null)
				{
					continue;
				}
				PersonDataReceiver component = gameObject.GetComponent<PersonDataReceiver>();
				if (component != null && component.Title == null && component.Head != null && !string.IsNullOrEmpty(component.NickName) && frames.Count > 0)
				{
					PlayerTitleFrame playerTitleFrame = frames.Pop();
					component.Title = playerTitleFrame.RootTransform;
					bool isFriend = false;
					if (formManager != null)
					{
						isFriend = formManager.groupMembersIds.Contains(component.LoginId);
					}
					playerTitleFrame.SetData(component.NickName, component.TeamID, entityManager.Hero.RpgData.TeamID, isFriend);
					usedTitles.Add(playerTitleFrame);
				}
			}
		}
	}

	/// <summary>
	/// Projects a point 1.5 units plus the head's height above t0 to the screen and offsets it from
	/// the screen centre. Dividing by ScreenCoef and truncating follows, e.g. 1920x1080 gives
	/// centre (960,540); a projection at (1160,740) with coefficient 2 gives (100,100). Without a
	/// camera or config the result is zero.
	/// </summary>
	private Vector3 GetTitlePosition(Vector3 currentPosition, Transform t0, Transform t1, PersonType personType)
	{
		GameObject gameObject = Utils3D.FindCamera();
		if (gameObject != null && gameObject.camera != null && config != null)
		{
			Vector3 vector = new Vector3(Screen.width, Screen.height, 0f) / 2f;
			Vector3 vector2 = new Vector3(0f, 1.5f + t1.position.y - t0.position.y, 0f);
			Vector3 vector3 = gameObject.camera.WorldToScreenPoint(t0.position + vector2);
			Vector3 vector4 = (vector3 - vector) / config.ScreenCoef;
			return new Vector3((int)vector4.x, (int)vector4.y, 0f);
		}
		return Vector3.zero;
	}
}
