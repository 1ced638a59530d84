/*
 * Drives the battle HUD of the location screen from game events. Health, potion and statistics
 * callbacks update the hero's RpgData, the health bar, the blood screen and potion counters, and
 * redraw either the free-for-all ranking or the two-team score board. The round countdown and the
 * crosshair flash run as handlers on RootControl.OnUpdate, and state flags decide when each
 * handler is attached or detached. Messages typed by the local player and messages received for
 * other contenders both go through AddMessage, which keeps a short queue that UpdateChatMessage
 * trims as entries expire. Daily quest and shop answers are stored in dictionaries keyed by id,
 * and showing the quest form waits until the form is open.
 */
using System.Collections.Generic;
using Assets.Scripts.InstanceServer;
using UnityEngine;
using UnityEngine.UI;

internal partial class LocationForm : GuiForm
{
		/// <summary>
		/// hp is used as a fraction of full health, since it is written straight into the bar's
		/// fillAmount, and the 0.25 and 0.5 bounds below pick the blood screen stage.
		/// </summary>
		private void OnChangeHealth(float hp, bool isHit, int attackerId)
		{
			if (entityManager != null)
			{
				Entity hero = entityManager.Hero;
				if (hero != null && hero.RpgData != null)
				{
					hero.RpgData.Health = hp;
				}
			}

			if (health != null)
			{
				// isHealthAnimationStarted toggles between these two branches: the first call at
				// or below 0.25 with the flag clear resets Normal and sets the flag. The next call
				// while it is set fires Normal and clears it, whatever hp is then.
				if (healthAnimator != null && hp <= 0.25f && !isHealthAnimationStarted)
				{
					healthAnimator.ResetTrigger("Normal");
					isHealthAnimationStarted = true;
				}
				else if (healthAnimator != null && isHealthAnimationStarted)
				{
					healthAnimator.SetTrigger("Normal");
					isHealthAnimationStarted = false;
				}

				if (isHit && healthAnimator != null)
				{
					healthAnimator.SetTrigger("damage");
				}
				else if (healthAnimator != null)
				{
					healthAnimator.ResetTrigger("damage");
					healthAnimator.SetTrigger("Normal");
				}

				if (bloodScreenAnimator != null)
				{
					// Without a hit, pending half and quarter triggers are dropped so a heal does
					// not leave an outdated stage queued before the new one is set.
					if (!isHit)
					{
						bloodScreenAnimator.ResetTrigger("half");
						bloodScreenAnimator.ResetTrigger("quarter");
					}

					// Example: hp 0.4 sets half. hp 0.2 while the hero is not playing its death
					// behaviour vibrates and sets quarter. hp 0.6 sets normal.
					if (hp > 0.5f)
					{
						bloodScreenAnimator.SetTrigger("normal");
					}
					else if (hp > 0.25f)
					{
						bloodScreenAnimator.SetTrigger("half");
					}
					else if (!entityManager.Hero.IsPlaying(BehaviourType.Death))
					{
						VibrationManager.Instance.PlayLowHealth(71);
						bloodScreenAnimator.SetTrigger("quarter");
					}

					if (isHit)
					{
						bloodScreenAnimator.SetTrigger("damage");
					}
				}

				health.fillAmount = hp;
				// The bar image is hidden at zero so no sliver remains when the hero dies.
				health.enabled = hp > 0.0f;
			}

			// Runs on every health change, hits and heals alike. If no contender's view id equals
			// attackerId, the marker is left unchanged.
			ShowDamageMarker(attackerId);
		}

		private void OnChangeBottleCount(PotionType type, int count, int cooldown)
		{
			switch (type)
			{
				case PotionType.Health:
					{
						// If the text does not parse, TryParse sets prevTextCount to 0, so the
						// tutorial check below can only pass when the count really fell below a
						// parsed number.
						int prevTextCount = -1;
						if (textHealthCount != null)
						{
							int.TryParse(textHealthCount.text, out prevTextCount);
							textHealthCount.text = count.ToString();
						}

						// The Potion tutorial step advances only when a potion was used, meaning
						// the shown count dropped, while the bar was neither empty nor full.
						if (currentTutorialStep == TutorialStep.Potion && health != null && health.fillAmount != 0.0f && health.fillAmount != 1.0f && count < prevTextCount)
						{
							NextTutorialStep();
						}

						if (healthCooldown != null)
						{
							healthCooldown.StartCooldown(cooldown);
						}

						// A negative stored count skips the vibration and click. The count is
						// overwritten right after, so only an update that follows such a value is
						// silent.
						if (formManager != null && currentHealthPotions >= 0)
						{
							VibrationManager.Instance.PlayMediJet(37);
							formManager.PlaySound("bottle_click");
						}

						currentHealthPotions = count;

						CheckItemCount(LocationItem.HealthBottle, count);
					}
					break;
				case PotionType.Energy:
					{
						if (textEnergyCount != null)
						{
							textEnergyCount.text = count.ToString();
						}

						if (energyCooldown != null)
						{
							energyCooldown.StartCooldown(cooldown);
						}

						if (formManager != null && currentEnergyPotions >= 0)
						{
							formManager.PlaySound("bottle_click");
						}

						currentEnergyPotions = count;

						CheckItemCount(LocationItem.EnergyBottle, count);
					}
					break;
			}
		}

		private void OnChangeStatistic(GameStatistics gs, int timer, int ressurect_price, int timeTillMidnight)
		{
			// The session counter is raised at most once per setting of
			// needIncrementGameSessionCounter, only on a statistics update whose timer is 0, and
			// stops at MAX_TITLES_COUNT.
			if (config.Settings != null && config.Settings.GameSessionCounter < MAX_TITLES_COUNT && needIncrementGameSessionCounter && timer == 0)
			{
				config.Settings.GameSessionCounter += 1;
				needIncrementGameSessionCounter = false;
			}

			if (networkManager != null)
			{
				// deferredSaveSettings records that SaveSettings returned false, leaving the save
				// pending.
				deferredSaveSettings = !networkManager.SaveSettings();
			}

			if (formManager != null && formManager.GameType != GameType.Survival)
			{
				// The server timer is in milliseconds, so 90000 becomes 90 seconds. StartTimer
				// ignores the call once a timer runs, so repeated updates do not restart it.
				StartTimer(timer / 1000.0f);
			}

			this.timeTillMidnight = timeTillMidnight;

			// статистика не нужна
			if (networkManager == null)
			{
				return;
			}

			bool onlyOne = false;
			int firstTeamScore = 0;
			int secondTeamScore = 0;
			int currentTeam = -1;
			List<LocationStatisticInfo> locationInfoList = new List<LocationStatisticInfo>();

			// Only entries that are online or belong to a team (TeamId above 0) are listed. Their
			// kill counts add up into the score of team 1 or team 2.
			foreach (int id in gs.Statistics.Keys)
			{
				if (gs.Statistics[id].bOnline || gs.Statistics[id].TeamId > 0)
				{
					LocationStatisticInfo locationInfo = new LocationStatisticInfo();
					PersonStatistics stat = gs.Statistics[id];
					locationInfo.Id = id;
					locationInfo.Name = stat.Name;
					locationInfo.KillCount = stat.KillCounter;
					locationInfo.GoldReward = stat.goldReward;
					locationInfo.TimeGoldBonus = stat.realtimeGoldBonus;
					locationInfo.SurvivalModeGold = stat.goldReward + stat.realtimeGoldBonus;

					locationInfoList.Add(locationInfo);

					if (stat.TeamId == 1)
					{
						firstTeamScore += stat.KillCounter;
					}
					else if (stat.TeamId == 2)
					{
						secondTeamScore += stat.KillCounter;
					}

					// onlyOne marks that the local player was found, and currentTeam takes that
					// player's TeamId. Without the player the method returns below, before any
					// board is drawn.
					if (!onlyOne && id == playerData.LoginId)
					{
						onlyOne = true;
						currentTeam = stat.TeamId;
					}
				}
			}

			// hiddenPoints adds extra points per team id on top of the summed kills.
			if (gs.hiddenPoints.ContainsKey(1))
			{
				firstTeamScore += gs.hiddenPoints[1];
			}

			if (gs.hiddenPoints.ContainsKey(2))
			{
				secondTeamScore += gs.hiddenPoints[2];
			}

			if (locationInfoList.Count == 0 || !onlyOne)
			{
				return;
			}

			// The winner panel is redrawn only when the winner id changes. A gold reward takes
			// precedence over emeralds, and emeralds over an item reward.
			if (gs.winnerLoginId != currentWinnerLoginId)
			{
				if (gs.winnerGoldReward > 0)
				{
					if (targetIcon != null)
					{
						formManager.UpdateItemIcon(targetIcon, 203);
					}

					if (targetCount != null)
					{
						targetCount.text = gs.winnerGoldReward.ToString();
					}
				}
				else if (gs.winnerEmeraldReward > 0)
				{
					if (targetIcon != null)
					{
						formManager.UpdateItemIcon(targetIcon, 213);
					}

					if (targetCount != null)
					{
						targetCount.text = gs.winnerEmeraldReward.ToString();
					}
				}
				else
				{
					if (targetIcon != null)
					{
						formManager.UpdateItemIcon(targetIcon, gs.winnerItemId);
					}

					if (targetCount != null)
					{
						targetCount.text = gs.winnerItemCount.ToString();
					}
				}

				if (targetPerson != null)
				{
					formManager.UpdatePersonLocationIcon(targetPerson, (int)gs.Statistics[gs.winnerLoginId].personType);
				}

				if (targetPersonName != null)
				{
					targetPersonName.text = gs.Statistics[gs.winnerLoginId].Name;
				}

				// isTargetRecieved is true only if the round timer was still running when this
				// winner arrived.
				isTargetRecieved = (timer > 0);

				currentWinnerLoginId = gs.winnerLoginId;
			}

			// FFA
			if (currentTeam == -1)
			{
				// The FFA board is chosen when the local player's TeamId is -1. Entries are
				// ordered by locationStatisticInfoComparer, and array[0] fills the first line.
				LocationStatisticInfo[] array = locationInfoList.ToArray();
				System.Array.Sort(array, locationStatisticInfoComparer);

				if (teamPanel != null)
				{
					teamPanel.gameObject.SetActive(false);
				}

				if (firstScore != null && firstScoreVal != null)
				{
					firstScore.text = string.Format("{0}. {1}:", 1, array[0].Name);
					firstScoreVal.text = array[0].KillCount.ToString();

					// Alone in the list, the player shows in red on the first line and the second
					// line is blanked.
					if (array[0].Id == playerData.LoginId && array.Length == 1)
					{
						firstScore.color = Color.red;
						firstScoreVal.color = Color.red;

						if (yourScore != null && yourScoreVal != null)
						{
							yourScore.text = string.Empty;
							yourScoreVal.text = string.Empty;
						}
					}
				}

				// If the player leads and others exist, the second line shows the runner-up,
				// array[1], with rank 2.
				if (array[0].Id == playerData.LoginId && array.Length > 1)
				{
					if (firstScore != null && firstScoreVal != null)
					{
						firstScore.color = Color.red;
						firstScoreVal.color = Color.red;
					}

					if (yourScore != null && yourScoreVal != null)
					{
						yourScore.color = Color.white;
						yourScoreVal.color = Color.white;
					}

					if (yourScore != null && yourScoreVal != null)
					{
						yourScore.text = string.Format("{0}. {1}:", 2, array[1].Name);
						yourScoreVal.text = array[1].KillCount.ToString();
					}
				}
				else if (array.Length > 1)
				{
					if (firstScore != null && firstScoreVal != null)
					{
						firstScore.color = Color.white;
						firstScoreVal.color = Color.white;
					}

					if (yourScore != null && yourScoreVal != null)
					{
						yourScore.color = Color.red;
						yourScoreVal.color = Color.red;
					}

					// Otherwise the player's position is searched. Example: found at index 3, the
					// line reads "4. Name:" with that entry's kills. If not found, i equals the
					// length and the line is left as it was.
					int i = 0;
					for (i = 0; i < array.Length; ++i)
					{
						if (array[i].Id == playerData.LoginId)
						{
							break;
						}
					}

					if (yourScore != null && yourScoreVal != null && i < array.Length)
					{
						yourScore.text = string.Format("{0}. {1}:", i + 1, array[i].Name);
						yourScoreVal.text = array[i].KillCount.ToString();
					}
				}
			}
			else
			{
				if (infoPanel != null)
				{
					infoPanel.gameObject.SetActive(false);
				}

				// Both branches put the leading team on the top row, with a tie going to the
				// player's team. Team 1 always gets the blue background and team 2 the red one.
				// Example: a team 2 player at 7 against 10 falls into the else branch, so top
				// shows blue 10 and bottom red 7.
				if ((currentTeam == 1 && firstTeamScore >= secondTeamScore) || (currentTeam == 2 && secondTeamScore >= firstTeamScore))
				{
					if (currentTeam == 1)
					{
						if (teamTopBlueBack != null && teamTopRedBack != null)
						{
							teamTopBlueBack.enabled = true;
							teamTopRedBack.enabled = false;
						}

						if (teamBottomBlueBack != null && teamBottomRedBack != null)
						{
							teamBottomBlueBack.enabled = false;
							teamBottomRedBack.enabled = true;
						}
					}
					else
					{
						if (teamTopBlueBack != null && teamTopRedBack != null)
						{
							teamTopBlueBack.enabled = false;
							teamTopRedBack.enabled = true;
						}

						if (teamBottomBlueBack != null && teamBottomRedBack != null)
						{
							teamBottomBlueBack.enabled = true;
							teamBottomRedBack.enabled = false;
						}
					}

					// These locals hide the firstScore text field within this block, so here
					// firstScore is the number for the top row.
					int firstScore = -1;
					int secondScore = -1;
					if (currentTeam == 1)
					{
						firstScore = firstTeamScore;
						secondScore = secondTeamScore;
					}
					else
					{
						firstScore = secondTeamScore;
						secondScore = firstTeamScore;
					}

					if (teamTopScore != null)
					{
						teamTopScore.text = firstScore.ToString();
					}

					if (teamBottomScore != null)
					{
						teamBottomScore.text = secondScore.ToString();
					}
				}
				else
				{
					if (currentTeam == 2)
					{
						if (teamTopBlueBack != null && teamTopRedBack != null)
						{
							teamTopBlueBack.enabled = true;
							teamTopRedBack.enabled = false;
						}

						if (teamBottomBlueBack != null && teamBottomRedBack != null)
						{
							teamBottomBlueBack.enabled = false;
							teamBottomRedBack.enabled = true;
						}
					}
					else
					{
						if (teamTopBlueBack != null && teamTopRedBack != null)
						{
							teamTopBlueBack.enabled = false;
							teamTopRedBack.enabled = true;
						}

						if (teamBottomBlueBack != null && teamBottomRedBack != null)
						{
							teamBottomBlueBack.enabled = true;
							teamBottomRedBack.enabled = false;
						}
					}

					int firstScore = -1;
					int secondScore = -1;
					if (currentTeam == 2)
					{
						firstScore = firstTeamScore;
						secondScore = secondTeamScore;
					}
					else
					{
						firstScore = secondTeamScore;
						secondScore = firstTeamScore;
					}

					if (teamTopScore != null)
					{
						teamTopScore.text = firstScore.ToString();
					}

					if (teamBottomScore != null)
					{
						teamBottomScore.text = secondScore.ToString();
					}
				}
			}

			if (formManager != null)
			{
				// In Survival and Deathmatch the leader is the first entry under
				// locationSurvivalInfoComparer, or -1 if the list is empty.
				if (formManager.GameType == GameType.Survival || formManager.GameType == GameType.Deathmatch)
				{
					leaderLoginId = -1;
					LocationStatisticInfo[] array = locationInfoList.ToArray();
					System.Array.Sort(array, locationSurvivalInfoComparer);
					if (array.Length > 0)
					{
						leaderLoginId = array[0].Id;
					}

					UpdateSurvivalLeader(leaderLoginId);
				}

				if (formManager.GameType == GameType.Survival)
				{
					ratingHearthPanel.gameObject.SetActive(false);
					numPanel.gameObject.SetActive(false);
					ratingText.gameObject.SetActive(false);
					goldPanel.gameObject.SetActive(true);

					for (int i = 0; i < locationInfoList.Count; ++i)
					{
						if (locationInfoList[i].Id == playerData.LoginId)
						{
							// Survival gold is goldReward plus realtimeGoldBonus. Resetting the
							// trigger before setting it makes the counter animation play again on
							// each update.
							goldText.text = locationInfoList[i].SurvivalModeGold.ToString();
							if (goldTextAnimator != null)
							{
								goldTextAnimator.ResetTrigger("counterTick");
								goldTextAnimator.SetTrigger("counterTick");
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// The countdown runs on startInitGameTime advancing toward finishInitGameTime.
		/// isTimerStarted stops a second subscription of OnTimerUpdate.
		/// </summary>
		private void StartTimer(float timer)
		{
			if (RootControl == null || formManager == null || isTimerStarted)
			{
				return;
			}

			RootControl.OnUpdate += OnTimerUpdate;
			startInitGameTime = Time.time;
			finishInitGameTime = startInitGameTime + timer;
			if (timerText != null)
			{
				timerText.text = Utils.getDateTime((int)timer, false, false, true, true, true);
			}

			isTimerStarted = true;
		}

		private void StopTimer()
		{
			if (RootControl != null && isTimerStarted)
			{
				RootControl.OnUpdate -= OnTimerUpdate;
				isTimerStarted = false;
				startInitGameTime = -1.0f;
				finishInitGameTime = -1.0f;
			}
		}

		/// <summary>
		/// Pausing detaches the handler but keeps finishInitGameTime and leaves isTimerStarted set,
		/// so StartTimer still ignores new calls while paused.
		/// </summary>
		private void PauseTimer()
		{
			if (RootControl != null && isTimerStarted)
			{
				RootControl.OnUpdate -= OnTimerUpdate;
				startInitGameTime = -1.0f;
				isTimerPaused = true;
			}
		}

		private void ResumeTimer()
		{
			if (RootControl == null || formManager == null || !isTimerPaused)
			{
				return;
			}

			RootControl.OnUpdate += OnTimerUpdate;

			// Remaining time is measured from the current clock to the stored finish time.
			// Example: finish 100 and resume at 70 shows 30 seconds.
			startInitGameTime = Time.time;

			float timer = finishInitGameTime - startInitGameTime;
			if (timerText != null)
			{
				timerText.text = Utils.getDateTime((int)timer, false, false, true, true, true);
			}
		}

		private void OnTimerUpdate(object sender, System.EventArgs args)
		{
			// Adding deltaTime each frame keeps startInitGameTime in step with Time.time, so
			// finish minus start is the remaining time, which is also copied into the hero's
			// RpgData.
			startInitGameTime += Time.deltaTime;
			float timer = finishInitGameTime - startInitGameTime;
			if (entityManager != null && entityManager.Hero != null)
			{
				entityManager.Hero.RpgData.RemainingGameTimeSec = timer;
			}

			// The warning threshold is 15 seconds, or MAX_TITLES_COUNT in Survival. Example:
			// finish 100 and start 86 leaves 14, which starts the timer animation and the timer
			// sound loop once.
			int limitNum = 15;
			if (formManager != null && formManager.GameType == GameType.Survival)
			{
				limitNum = MAX_TITLES_COUNT;
			}

			if (timerAnimator != null && timer <= limitNum && !isTimerAnimationStarted)
			{
				timerAnimator.ResetTrigger("Normal");
				isTimerAnimationStarted = true;
			}
			else if (timerAnimator != null && timer > limitNum && isTimerAnimationStarted)
			{
				timerAnimator.SetTrigger("Normal");
				isTimerAnimationStarted = false;
			}

			if (timerText != null)
			{
				timerText.text = Utils.getDateTime((int)timer, false, false, true, true, true);
			}

			// At the finish the handler detaches itself through StopTimer, which resets both time
			// marks to -1.
			if (startInitGameTime >= finishInitGameTime)
			{
				StopTimer();
			}
			else if (!isTimerAlarm)
			{
				if (finishInitGameTime - startInitGameTime <= limitNum)
				{
					if (formManager != null)
					{
						formManager.PlayLoop("timer");
					}
					isTimerAlarm = true;
				}
			}
			else if (finishInitGameTime - startInitGameTime > limitNum)
			{
				if (formManager != null)
				{
					formManager.StopLoop("timer");
				}
				isTimerAlarm = false;
			}
		}

		/// <summary>
		/// Death stops all four item cooldown timers. The killer arguments are not used here.
		/// </summary>
		private void OnDeath(string killer, int killerClass, int ammoType)
		{
			if (healthCooldown != null)
			{
				healthCooldown.StopTimer();
			}

			if (energyCooldown != null)
			{
				energyCooldown.StopTimer();
			}

			if (ammoCooldown != null)
			{
				ammoCooldown.StopTimer();
			}

			if (birdCooldown != null)
			{
				birdCooldown.StopTimer();
			}
		}

		private void ShowCrosshairHit()
		{
			// The update handler is attached only when the flash object is hidden, and
			// OnCrossHairHitUpdate detaches it when it hides the object. Each further hit just
			// pushes the end time to 0.5 seconds from now.
			if (!crosshairHit.gameObject.activeSelf)
			{
				crosshairHit.gameObject.SetActive(true);
				RootControl.OnUpdate += OnCrossHairHitUpdate;
			}

			if (crosshairHitAnimator != null)
			{
				crosshairHitAnimator.SetBool("flash", true);
			}

			endCrosshaitHitTime = Time.time + 0.5f;
		}

		private void OnCrossHairHitUpdate(object sender, System.EventArgs args)
		{
			if (Time.time >= endCrosshaitHitTime)
			{
				RootControl.OnUpdate -= OnCrossHairHitUpdate;
				crosshairHit.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// The title's health is refreshed for any living person. The flash needs all of these: no
		/// healing, the local hero's view id as attacker, primary weapon damage, and a changed
		/// title health, which is reset so one change flashes once.
		/// </summary>
		private void UpdateCrosshairHit(PersonDataReceiver person, PlayerTitleFrame title)
		{
			if (person == null || title == null)
			{
				return;
			}

			if (!person.IsDead)
			{
				title.SetHealth(person.Health);
			}

			if (person.IsHealed)
			{
				return;
			}

			if (entityManager == null || entityManager.Hero == null || entityManager.Hero.View == null)
			{
				return;
			}

			if (person.AttackerId != entityManager.Hero.View.viewID.id)
			{
				return;
			}

			if (person.DamageReason != DamageReason.PrimaryWeapon)
			{
				return;
			}

			if (title.IsHealthChanged())
			{
				title.HealthChangedReset();
				ShowCrosshairHit();
			}
		}

		private void ShowDamageMarker(int attackerId)
		{
			List<GameObject> contenders = networkManager.SharedData.GetContenders();
			for (int i = 0; i < contenders.Count; ++i)
			{
				GameObject person = contenders[i];
				if (person == null)
				{
					continue;
				}

				PersonDataReceiver personData = person.GetComponent<PersonDataReceiver>();
				if (personData.View != null)
				{
					if (personData.View.viewID.id == attackerId && entityManager != null && entityManager.Hero != null)
					{
						// The marker points from the hero toward the matched attacker's transform
						// position.
						Vector3 from = entityManager.Hero.Position;

						Vector3 to = personData.transform.position;

						if (damageMarkerAnimator != null)
						{
							damageArrow.gameObject.SetActive(true);
							damageMarkerAnimator.SetBool("FadeIn", true);
							damageMarkerAnimator.transform.localRotation = GetDamageMarkerRotation(to, from);
						}
					}
				}
			}
		}

    public Quaternion GetDamageMarkerRotation(Vector3 to, Vector3 from)
		{
			// The z difference is negated before the look rotation is taken, with world up as the
			// up vector.
			Vector3 relativePos = to - from;
			relativePos.z = -(relativePos.z);

			Quaternion targetRotation = new Quaternion();
			targetRotation.SetLookRotation(relativePos, new Vector3(0.0f, 1.0f, 0.0f));
			// Clearing x and moving the y component into z turns the rotation about the vertical
			// axis into a rotation of the same angle about z, which is the axis for spinning a
			// flat marker.
			targetRotation.x = 0.0f;
			targetRotation.z = targetRotation.y;
			targetRotation.y = 0.0f;

			// The camera's yaw offset from DEFAULT_CAMERA_ANGLE is subtracted. Example: a default
			// of 0 and a camera at yaw 30 give diff -30, which adds 30 degrees to the marker's z
			// angle.
			float diff = DEFAULT_CAMERA_ANGLE - Utils3D.FindCamera().transform.rotation.eulerAngles.y;

			targetRotation = Quaternion.Euler(targetRotation.eulerAngles.x, targetRotation.eulerAngles.y, targetRotation.eulerAngles.z - diff);

			return targetRotation;
		}

		/// <summary>
		/// Copies the hero's stored health into the bar only when they differ, and keeps the hero
		/// in mainHero.
		/// </summary>
		private void CheckMainHeroHealth()
		{
			mainHero = entityManager.Hero;
			if (mainHero != null && mainHero.RpgData != null)
			{
				if (health != null && health.fillAmount != mainHero.RpgData.Health)
				{
					health.fillAmount = mainHero.RpgData.Health;
				}
			}
		}

		/// <summary>
		/// These four handlers only pass the button press to inputManager when it exists.
		/// </summary>
		private void OnReload()
		{
			if (inputManager != null)
			{
				inputManager.Reload();
			}
		}

		private void OnExtraAttack()
		{
			if (inputManager != null)
			{
				inputManager.ExtraAttack();
			}
		}

		private void OnHealthBottle()
		{
			if (inputManager != null)
			{
				inputManager.UsePotion(PotionType.Health);
			}
		}

		private void OnEnergyBottle()
		{
			if (inputManager != null)
			{
				inputManager.UsePotion(PotionType.Energy);
			}
		}

		/// <summary>
		/// The emerald variants attempt a purchase only when the item cannot be used now, so they
		/// do nothing while the item is still available.
		/// </summary>
		private void OnReloadWithEmerald()
		{
			if (!CanUseItem(LocationItem.Ammo))
			{
				TryBuyItem(LocationItem.Ammo);
			}
		}

		private void OnExtraAttackWithEmerald()
		{
			if (!CanUseItem(LocationItem.Bird))
			{
				TryBuyItem(LocationItem.Bird);
			}
		}

		private void OnHealthBottleWithEmerald()
		{
			if (!CanUseItem(LocationItem.HealthBottle))
			{
				TryBuyItem(LocationItem.HealthBottle);
			}
		}

		private void OnEnergyBottleWithEmerald()
		{
			if (!CanUseItem(LocationItem.EnergyBottle))
			{
				TryBuyItem(LocationItem.EnergyBottle);
			}
		}

		private void ActivateMobileChat(bool forceActivate)
		{
			// forceActivate skips the already-active check, so the sender data is set again. The
			// chat only counts as active once the hero's RpgData exists.
			if (mobileChatActive && !forceActivate)
			{
				return;
			}

			if (entityManager != null && entityManager.Hero != null && entityManager.Hero.RpgData != null)
			{
				chatInputFrame.SetData(playerData.LoginInfo.Name, playerData.LoginInfo.SelectedPersonType, entityManager.Hero.RpgData.TeamID);
				chatInputFrame.Enable();
				mobileChatActive = true;
			}
		}

		private void ActivateChatInput(bool isActive)
		{
		}

		private void OnEndEditMessage()
		{
			if (!IsOpen)
			{
				return;
			}

			if (chatInputFrame.IsCorrectMessage() && entityManager != null && entityManager.Hero != null && entityManager.Hero.RpgData != null)
			{
				// On OSXWebPlayer the chat input is only closed and no message is sent.
				if (Application.platform == RuntimePlatform.OSXWebPlayer)
				{
					isChatInputActive = false;
					ActivateChatInput(isChatInputActive);
				}
				else
				{
					// The message is added to the local list right away. showTime is its expiry
					// time, chatMessageTime seconds from now, and UpdateChatMessage compares it
					// with Time.time.
					ChatMessageInfo message = new ChatMessageInfo(playerData.LoginInfo.Name, playerData.LoginInfo.SelectedPersonType,
						entityManager.Hero.RpgData.TeamID, chatInputFrame.GetMessage(), Time.time + config.chatMessageTime);
					AddMessage(message);

					SendChatMessage(entityManager.Hero.View.viewID.id, message.messageText);
					chatInputFrame.ClearMessage();
				}
			}
		}

		private void OnActivateMobileChat()
		{
 			if (!IsOpen)
			{
				return;
			}

			ActivateMobileChat(true);
		}

		private void DeactivateChat()
		{
			if (chatDisabled)
			{
				return;
			}

			mobileChatActive = false;
		}

		private void SetChatPlayerData()
		{
			if (isPlayerDataActive)
			{
				return;
			}

			if (entityManager != null && entityManager.Hero != null && entityManager.Hero.RpgData != null)
			{
				// In TeamMode the sender data is set only for team 1. isPlayerDataActive makes the
				// setup happen only once.
				if (formManager != null && formManager.GameType == GameType.TeamMode && entityManager.Hero.RpgData.TeamID != 1)
				{
					return;
				}

				chatInputFrame.SetData(playerData.LoginInfo.Name, playerData.LoginInfo.SelectedPersonType, entityManager.Hero.RpgData.TeamID);
				isPlayerDataActive = true;
			}
		}

		private void AddMessage(ChatMessageInfo message)
		{
			if (chatDisabled)
			{
				return;
			}

			if (chateMessageFrameList == null || chateMessageFrameList.Count == 0)
			{
				return;
			}

			// Dropping the oldest entry at four before each add caps the queue at four here.
			// Example: a fifth message removes the first, the frames show the other four, and the
			// last filled frame plays its animation.
			if (chatMessageInfoList.Count == 4)
			{
				chatMessageInfoList.RemoveAt(0);
			}
			chatMessageInfoList.Add(message);
			
			for (int i = 0; i < chateMessageFrameList.Count; ++i)
			{
				if (i < chatMessageInfoList.Count)
				{
					chateMessageFrameList[i].Enable();
					chateMessageFrameList[i].SetData(chatMessageInfoList[i]);
				}
				else
				{
					chateMessageFrameList[i].Disable();
				}
			}

			chateMessageFrameList[chatMessageInfoList.Count - 1].PlayAnimation();
		}

		private void UpdateChatMessage()
		{
			if (chateMessageFrameList == null || chateMessageFrameList.Count == 0)
			{
				return;
			}

			if (chatMessageInfoList.Count == 0)
			{
				return;
			}

			bool needReset = false;
			// The loop runs backwards so RemoveAt does not shift entries that are still to be
			// checked. The frames are rebuilt only if something expired.
			for (int i = chatMessageInfoList.Count - 1; i >= 0; --i)
			{
				if (chatMessageInfoList[i].showTime > Time.time)
				{
					continue;
				}

				chatMessageInfoList.RemoveAt(i);
				needReset = true;
			}

			if (!needReset)
			{
				return;
			}

			for (int i = 0; i < chateMessageFrameList.Count; ++i)
			{
				if (i < chatMessageInfoList.Count)
				{
					chateMessageFrameList[i].Enable();
					chateMessageFrameList[i].SetData(chatMessageInfoList[i]);
				}
				else
				{
					chateMessageFrameList[i].Disable();
				}
			}
		}

		private void SendChatMessage(int viewId, string message)
		{
			if (networkManager != null && config != null)
			{
				networkManager.Client.OnChatMessageRequest(viewId, message);
			}
		}

		private void OnChatMessageAnswer(int viewId, string message)
		{
			if (networkManager != null && networkManager.SharedData != null)
			{
				List<GameObject> contenders = networkManager.SharedData.GetContenders();
				for (int i = 0; i < contenders.Count; ++i)
				{
					GameObject person = contenders[i];
					if (person == null)
					{
						continue;
					}

					PersonDataReceiver personData = person.GetComponent<PersonDataReceiver>();
					if (personData == null)
					{
						continue;
					}

					// The first contender whose view id matches the sender gets a message entry
					// with its nickname, class and team. Unknown senders add nothing.
					if (personData.View.viewID.id == viewId)
					{
						ChatMessageInfo info = new ChatMessageInfo(personData.NickName, (int)personData.PersonType, personData.TeamID, message, Time.time + config.chatMessageTime);
						AddMessage(info);
						break;
					}
				}
			}
		}

		private void OnLocationShopItemAnswer(List<ShopItem> shopItemList)
		{
			if (locationItems != null)
			{
				// The shop table is rebuilt from scratch on each answer. If an item id repeats,
				// the later entry wins.
				locationItems.Clear();
				for (int i = 0; i < shopItemList.Count; ++i)
				{
					locationItems[shopItemList[i].ItemId] = shopItemList[i];
				}
			}
		}

		private void OnDailyQuestAnswer(int timer, List<DailyQuest> dailyQuests)
		{
			bool showDailyForm = false;
			dailyQuestDataList.Clear();
			for (int i = 0; i < dailyQuests.Count; ++i)
			{
				dailyQuestDataList[dailyQuests[i].QuestId] = dailyQuests[i];
				// The form is wanted if any quest's Progress is below JOYSTICK_Y_OFFSET.
				if (dailyQuests[i].Progress < JOYSTICK_Y_OFFSET)
				{
					showDailyForm = true;
				}
			}

			// While the form is closed only a flag is kept, and ShowDailyQuestForm later asks the
			// server again instead of reusing this list.
			if (!IsOpen)
			{
				deferredShowDailyQuests = true;
				return;
			}

			if (dailyQuests != null && formManager != null && showDailyForm == true)
			{
				// Survival never opens the daily quest form from here.
				if (formManager.GameType == GameType.Survival)
				{
					return;
				}
				formManager.OnFormOpen(FormType.LocationDailyQuestForm);
				showDailyForm = false;
			}
		}

		private void ShowDailyQuestForm()
		{
			if (deferredShowDailyQuests)
			{
				if (networkManager != null)
				{
					networkManager.Client.SendDailyQuestRequest();
				}
				deferredShowDailyQuests = false;
			}
		}

		private void OnDailyQuestNotification(int questId, int progress)
		{
			// Notifications are queued as new DailyQuest entries built from the quest id and
			// progress. They do not change dailyQuestDataList.
			DailyQuest dailyQuest = new DailyQuest(QuestType.Easy, questId, null, progress, true);
			dailyQuestNotifications.Add(dailyQuest);
		}
}
