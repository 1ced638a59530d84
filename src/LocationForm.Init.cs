/*
 * Binds the in-location HUD form to its scene objects and wires its input. Init first calls the
 * base initialisation and returns at once if Root or RootControl is still null. Otherwise it looks
 * up named children under RootControl and caches their Buttons, Images, Texts, Animators and
 * CooldownControllers in fields that the rest of this partial class uses. Action pads get a
 * runtime GuiClicker whose OnClick forwards to a handler. The pause, rating and fullscreen buttons
 * use Button.onClick instead. After all lookups it builds the remaining controls and frames, then
 * subscribes to per-frame updates, form-manager events and network events.
 */
using Jboy;
using UnityEngine;
using UnityEngine.UI;

partial class LocationForm : GuiForm
{
    /// <summary>
    /// Intended to run once per form instance. Each call adds new GuiClicker components and
    /// subscribes the same handlers again, so a second call would make every click and every
    /// per-frame callback fire twice.
    /// </summary>
    public override void Init(GameObject sceneRoot)
    {
        // The base call must come first, because every lookup below goes through Root and
        // RootControl, and these are only checked right after it.
        base.Init(sceneRoot);

        // With no root control there is nothing to search. The method returns with no fields
        // cached, no clickers added and no update subscriptions, so the form does nothing per
        // frame.
        if (Root == null || RootControl == null)
        {
            return;
        }

        if (config != null)
        {
            // The tutorial step is read from settings once here. This method does not read it
            // again, even though TutorialUpdate is subscribed near its end.
            currentTutorialStep = config.Settings.TutorialStep;
        }

        // Left stick

        ljoystick = RootControl.Find("LJoystickPad");

        // Each lookup below is followed by a null check. A scene that lacks a named child leaves
        // the matching field unset instead of failing, and this guard pattern repeats for nearly
        // every element.
        if (ljoystick != null)
        {
            moveJoystickAnimator = ljoystick.GetComponent<Animator>();
        }

        rjoystick = RootControl.Find("RJoystick");

        if (rjoystick != null)
        {
            attackJoystickAnimator = rjoystick.GetComponent<Animator>();
        }

        // The two touch pads are only stored as transforms. No component is fetched from them.
        touchPad = RootControl.Find("TouchPad");
        moveTouchPad = RootControl.Find("MoveTouchPad");

        // In keyboard mode both joysticks and both touch pads are deactivated, not destroyed. The
        // fields still point at them, so the objects can be reactivated later.
        if (config.UseKeyboard)
        {
            ljoystick.gameObject.SetActive(false);
            rjoystick.gameObject.SetActive(false);
            touchPad.gameObject.SetActive(false);
            moveTouchPad.gameObject.SetActive(false);
        }

        // Прицелы

        var guiRedTarget = RootControl.Find("RedTarget");

        if (guiRedTarget != null)
        {
            // The red and white crosshairs are kept only as RectTransforms, which gives position
            // and size access but no animation.
            crosshairRed = guiRedTarget.GetComponent<RectTransform>();
        }

        var guiWhiteTarget = RootControl.Find("WhiteTarget");

        if (guiWhiteTarget != null)
        {
            crosshairWhite = guiWhiteTarget.GetComponent<RectTransform>();
        }

        var guiHitTarget = RootControl.Find("HitTarget");

        if (guiHitTarget != null)
        {
            crosshairHit = guiHitTarget.GetComponent<RectTransform>();
            // The hit crosshair takes both its RectTransform and its Animator from the same
            // object, so it can be moved and animated together. The damage marker below follows
            // the same pattern.
            crosshairHitAnimator = guiHitTarget.GetComponent<Animator>();
        }

        var guiDamageMarker = RootControl.Find("DamageMarker");

        if (guiDamageMarker != null)
        {
            damageArrow = guiDamageMarker.GetComponent<RectTransform>();
            damageMarkerAnimator = guiDamageMarker.GetComponent<Animator>();
        }

        // Клик по кнопке выстрела

        var guiBulletsPad = RootControl.Find("BulletsPad");

        if (guiBulletsPad != null)
        {
            // The click comes from a GuiClicker added at runtime, not from Button.onClick. The
            // Button is only cached, and the clicker calls OnReload while ignoring its sender and
            // event arguments.
            var clicker = guiBulletsPad.gameObject.AddComponent<GuiClicker>();
            ammoPad = guiBulletsPad.GetComponent<Button>();

            clicker.OnClick += (sender, e) => { OnReload(); };

            // Icon_glow is searched under Icon, not under the pad. If Icon is missing, the glow
            // image is never looked up and ammoGlowIcon stays unset.
            var guiIcon = guiBulletsPad.Find("Icon");

            if (guiIcon != null)
            {
                ammoIcon = guiIcon.GetComponent<Image>();

                var guiGlowIcon = guiIcon.Find("Icon_glow");

                if (guiGlowIcon != null)
                {
                    ammoGlowIcon = guiGlowIcon.GetComponent<Image>();
                }
            }

            var guiProgress = guiBulletsPad.Find("Progress");

            if (guiProgress != null)
            {
                // The Progress child supplies the CooldownController that drives this pad's
                // cooldown display. The same layout is used for the birds, health and energy pads.
                ammoCooldown = guiProgress.GetComponent<CooldownController>();
            }
        }

        // Кол-во пуль в обойме

        guiBulletsPadCount = RootControl.Find("BulletsPadCount");

        // Unlike the other counters, the BulletsPadCount node itself is kept in a field. Its text
        // sits two levels deeper, at BulletsPadCount, then Count, then Text.
        if (guiBulletsPadCount != null)
        {
            var guiCounter = guiBulletsPadCount.Find("Count");

            if (guiCounter != null)
            {
                var guiText = guiCounter.Find("Text");

                if (guiText != null)
                {
                    textAmmoCount = guiText.GetComponent<Text>();
                }
            }
        }

        // Количество пуль с попугаями

        var guiBirdsPadCount = RootControl.Find("BirdsPadCount");

        if (guiBirdsPadCount != null)
        {
            // For the birds counter, the field holds the intermediate Count node, not the outer
            // BirdsPadCount node.
            birdPadCount = guiBirdsPadCount.Find("Count");

            if (birdPadCount != null)
            {
                var guiText = birdPadCount.Find("Text");

                if (guiText != null)
                {
                    textBirdCount = guiText.GetComponent<Text>();
                }
            }
        }

        // Кол-во бутылок с лечением

        var guiHealthBottlePadCount = RootControl.Find("HealthBottlePadCount");

        if (guiHealthBottlePadCount != null)
        {
            // The health and energy counters keep their Text as a direct child of the pad, one
            // level shallower than the ammo and birds counters.
            var guiText = guiHealthBottlePadCount.Find("Text");

            if (guiText != null)
            {
                textHealthCount = guiText.GetComponent<Text>();
            }
        }

        // Кол-во бутылок с энергией

        var guiEnergyBottlePadCount = RootControl.Find("EnergyBottlePadCount");

        if (guiEnergyBottlePadCount != null)
        {
            var guiText = guiEnergyBottlePadCount.Find("Text");

            if (guiText != null)
            {
                textEnergyCount = guiText.GetComponent<Text>();
            }
        }

        // Клик по доп. атаке

        var guiBirdsPad = RootControl.Find("BirdsPad");

        if (guiBirdsPad != null)
        {
            // The birds pad also caches its Animator. Its clicker forwards to OnExtraAttack.
            var clicker = guiBirdsPad.gameObject.AddComponent<GuiClicker>();
            birdsPadAnimator = guiBirdsPad.GetComponent<Animator>();
            birdPad = guiBirdsPad.GetComponent<Button>();

            clicker.OnClick += (sender, e) => { OnExtraAttack(); };

            var guiIcon = guiBirdsPad.Find("Icon");

            if (guiIcon != null)
            {
                birdIcon = guiIcon.GetComponent<Image>();

                var guiGlowIcon = guiIcon.Find("Icon_glow");

                if (guiGlowIcon != null)
                {
                    birdGlowIcon = guiGlowIcon.GetComponent<Image>();
                }
            }

            var guiProgress = guiBirdsPad.Find("Progress");

            if (guiProgress != null)
            {
                birdCooldown = guiProgress.GetComponent<CooldownController>();
            }
        }

        // Клик по лечению

        var guiHealthBottlePad = RootControl.Find("HealthBottlePad");

        if (guiHealthBottlePad != null)
        {
            var clicker = guiHealthBottlePad.gameObject.AddComponent<GuiClicker>();
            healthPad = guiHealthBottlePad.GetComponent<Button>();

            // The health pad clicker forwards to OnHealthBottle. The icon, glow and progress
            // lookups mirror the ammo pad.
            clicker.OnClick += (sender, e) => { OnHealthBottle(); };

            var guiIcon = guiHealthBottlePad.Find("Icon");

            if (guiIcon != null)
            {
                healthIcon = guiIcon.GetComponent<Image>();

                var guiGlowIcon = guiIcon.Find("Icon_glow");

                if (guiGlowIcon != null)
                {
                    healthGlowIcon = guiGlowIcon.GetComponent<Image>();
                }
            }

            // The health pad Animator is fetched from the pad itself, after the icon lookups. It
            // is cached whether or not the Icon child exists.
            healthBottleAnimator = guiHealthBottlePad.GetComponent<Animator>();

            var guiProgress = guiHealthBottlePad.Find("Progress");

            if (guiProgress != null)
            {
                healthCooldown = guiProgress.GetComponent<CooldownController>();
            }
        }

        // Клик по энергии

        var guiEnergyBottlePad = RootControl.Find("EnergyBottlePad");

        if (guiEnergyBottlePad != null)
        {
            var clicker = guiEnergyBottlePad.gameObject.AddComponent<GuiClicker>();
            energyPad = guiEnergyBottlePad.GetComponent<Button>();

            // The energy pad clicker forwards to OnEnergyBottle, with the same icon, glow,
            // Animator and progress layout as the health pad.
            clicker.OnClick += (sender, e) => { OnEnergyBottle(); };

            var guiIcon = guiEnergyBottlePad.Find("Icon");

            if (guiIcon != null)
            {
                energyIcon = guiIcon.GetComponent<Image>();

                var guiGlowIcon = guiIcon.Find("Icon_glow");

                if (guiGlowIcon != null)
                {
                    energyGlowIcon = guiGlowIcon.GetComponent<Image>();
                }
            }

            // As with health, the energy Animator lives on the pad object, not on its icon.
            energyBottleAnimator = guiEnergyBottlePad.GetComponent<Animator>();

            var guiProgress = guiEnergyBottlePad.Find("Progress");

            if (guiProgress != null)
            {
                energyCooldown = guiProgress.GetComponent<CooldownController>();
            }
        }

        // Кол-во пуль в обойме за изумруды

        var guiBulletsPadCountEmerald = RootControl.Find("BulletsPadCountEmerald");

        if (guiBulletsPadCountEmerald != null)
        {
            // The four emerald counters each hold their Text as a direct child of their pad node.
            var guiText = guiBulletsPadCountEmerald.Find("Text");

            if (guiText != null)
            {
                textAmmoCountEmerald = guiText.GetComponent<Text>();
            }
        }

        // Кол-во пуль с попугаями

        var guiBirdsPadCountEmerald = RootControl.Find("BirdsPadCountEmerald");

        if (guiBirdsPadCountEmerald != null)
        {
            var guiText = guiBirdsPadCountEmerald.Find("Text");

            if (guiText != null)
            {
                textBirdCountEmerald = guiText.GetComponent<Text>();
            }
        }

        // Кол-во бутылок с лечением за изумруды

        var guiHealthBottlePadCountEmerald = RootControl.Find("HealthBottlePadCountEmerald");

        if (guiHealthBottlePadCountEmerald != null)
        {
            var guiText = guiHealthBottlePadCountEmerald.Find("Text");

            if (guiText != null)
            {
                textHealthCountEmerald = guiText.GetComponent<Text>();
            }
        }

        // Кол-во бутылок с энергией за изумруды

        var guiEnergyBottlePadCountEmerald = RootControl.Find("EnergyBottlePadCountEmerald");

        if (guiEnergyBottlePadCountEmerald != null)
        {
            var guiText = guiEnergyBottlePadCountEmerald.Find("Text");

            if (guiText != null)
            {
                textEnergyCountEmerald = guiText.GetComponent<Text>();
            }
        }

        // Клик по перезарядке за изумруды

        var guiBulletsPadEmerald = RootControl.Find("BulletsPadEmerald");

        if (guiBulletsPadEmerald != null)
        {
            // The emerald reload pad gets its clicker only when a Button component is present on
            // it. In that case the pad is hidden right after it is wired.
            ammoPadEmerald = guiBulletsPadEmerald.GetComponent<Button>();

            if (ammoPadEmerald != null)
            {
                // The clicker sits on the same object as the Button. Deactivating that object
                // below hides the pad while leaving OnReloadWithEmerald subscribed for when it is
                // shown again.
                var clicker = guiBulletsPadEmerald.gameObject.AddComponent<GuiClicker>();
                clicker.OnClick += (sender, e) => { OnReloadWithEmerald(); };

                ammoPadEmerald.gameObject.SetActive(false);
            }

            // The gold and emerald price icons are looked up and hidden whether or not the Button
            // exists, so both start inactive.
            ammoGoldIcon = guiBulletsPadEmerald.Find("IconGold");
            ammoEmeraldIcon = guiBulletsPadEmerald.Find("IconEmerald");

            if (ammoGoldIcon != null)
            {
                ammoGoldIcon.gameObject.SetActive(false);
            }

            if (ammoEmeraldIcon != null)
            {
                ammoEmeraldIcon.gameObject.SetActive(false);
            }
        }

        // Клик по доп. атаке за изумруды

        var guiBirdsPadEmerald = RootControl.Find("BirdsPadEmerald");

        if (guiBirdsPadEmerald != null)
        {
            // The birds, health and energy emerald pads repeat the reload pattern. Each gets a
            // clicker only when it has a Button, each is hidden at once, and each has its gold and
            // emerald icons hidden.
            birdPadEmerald = guiBirdsPadEmerald.GetComponent<Button>();

            if (birdPadEmerald != null)
            {
                var clicker = birdPadEmerald.gameObject.AddComponent<GuiClicker>();
                // This emerald pad's clicker forwards to OnExtraAttackWithEmerald.
                clicker.OnClick += (sender, e) => { OnExtraAttackWithEmerald(); };

                birdPadEmerald.gameObject.SetActive(false);
            }

            birdGoldIcon = guiBirdsPadEmerald.Find("IconGold");
            birdEmeraldIcon = guiBirdsPadEmerald.Find("IconEmerald");

            if (birdGoldIcon != null)
            {
                birdGoldIcon.gameObject.SetActive(false);
            }

            if (birdEmeraldIcon != null)
            {
                birdEmeraldIcon.gameObject.SetActive(false);
            }
        }

        // Клик по аптечке за изумруды

        var guiHealthBottlePadEmerald = RootControl.Find("HealthBottlePadEmerald");

        if (guiHealthBottlePadEmerald != null)
        {
            healthPadEmerald = guiHealthBottlePadEmerald.GetComponent<Button>();

            if (healthPadEmerald != null)
            {
                var clicker = guiHealthBottlePadEmerald.gameObject.AddComponent<GuiClicker>();
                // This emerald pad's clicker forwards to OnHealthBottleWithEmerald.
                clicker.OnClick += (sender, e) => { OnHealthBottleWithEmerald(); };

                healthPadEmerald.gameObject.SetActive(false);
            }

            healthGoldIcon = guiHealthBottlePadEmerald.Find("IconGold");
            healthEmeraldIcon = guiHealthBottlePadEmerald.Find("IconEmerald");

            if (healthGoldIcon != null)
            {
                healthGoldIcon.gameObject.SetActive(false);
            }

            if (healthEmeraldIcon != null)
            {
                healthEmeraldIcon.gameObject.SetActive(false);
            }
        }

        // Клик по энергии за изумруды

        var guiEnergyBottlePadEmerald = RootControl.Find("EnergyBottlePadEmerald");

        if (guiEnergyBottlePadEmerald != null)
        {
            energyPadEmerald = guiEnergyBottlePadEmerald.GetComponent<Button>();

            if (energyPadEmerald != null)
            {
                var clicker = guiEnergyBottlePadEmerald.gameObject.AddComponent<GuiClicker>();
                // This emerald pad's clicker forwards to OnEnergyBottleWithEmerald.
                clicker.OnClick += (sender, e) => { OnEnergyBottleWithEmerald(); };

                energyPadEmerald.gameObject.SetActive(false);
            }

            energyGoldIcon = guiEnergyBottlePadEmerald.Find("IconGold");
            energyEmeraldIcon = guiEnergyBottlePadEmerald.Find("IconEmerald");

            if (energyGoldIcon != null)
            {
                energyGoldIcon.gameObject.SetActive(false);
            }

            if (energyEmeraldIcon != null)
            {
                energyEmeraldIcon.gameObject.SetActive(false);
            }
        }

        // Клик по кнопке меню

        var guiPause = RootControl.Find("Pause");

        if (guiPause != null)
        {
            // Unlike the action pads, the pause button uses the Button's own onClick. It opens the
            // Pause form through FormOpenButtonClick.
            pauseButton = guiPause.GetComponent<Button>();

            if (pauseButton != null)
            {
                pauseButton.onClick.AddListener(delegate {
                    FormOpenButtonClick(FormType.Pause); 
                });
            }
        }

        // Подписываемся на обновление формы

        RootControl.OnUpdate += OnUpdate;
        // OnUpdate and OnLateUpdate are attached to RootControl's per-frame events here.
        // AchievementUpdate and TutorialUpdate are added to the same OnUpdate event later in this
        // method.
        RootControl.OnLateUpdate += OnLateUpdate;

        // Клик по панельке рейтинга

        var guiInfoPanel = RootControl.Find("InfoPanel");

        if (guiInfoPanel != null)
        {
            infoPanel = guiInfoPanel.GetComponent<Button>();

            if (infoPanel != null)
            {
                infoPanel.onClick.AddListener(delegate {
                    // A click on the info panel opens the RatingLocation form.
                    FormOpenButtonClick(FormType.RatingLocation); 
                });
            }
        }

        // Клик по панельке команд

        var guiTeamPanel = RootControl.Find("TeamPanel");

        if (guiTeamPanel != null)
        {
            teamPanel = guiTeamPanel.GetComponent<Button>();

            if (teamPanel != null)
            {
                teamPanel.onClick.AddListener(delegate {
                    // A click on the team panel opens the same RatingLocation form as the info
                    // panel.
                    FormOpenButtonClick(FormType.RatingLocation); 
                });
            }

            // The top and bottom team rows have the same layout. Each has a Blue and a Red
            // background Image and a Score Text, all cached in separate top and bottom fields.
            var guiTopTeam = guiTeamPanel.Find("TopTeam");

            if (guiTopTeam != null)
            {
                // Синий фон

                var guiTopBlue = guiTopTeam.Find("Blue");

                if (guiTopBlue != null)
                {
                    teamTopBlueBack = guiTopBlue.GetComponent<Image>();
                }

                // Красный фон

                var guiTopRed = guiTopTeam.Find("Red");

                if (guiTopRed != null)
                {
                    teamTopRedBack = guiTopRed.GetComponent<Image>();
                }

                // Счет

                var guiTopScore = guiTopTeam.Find("Score");

                if (guiTopScore != null)
                {
                    teamTopScore = guiTopScore.GetComponent<Text>();
                }
            }

            var guiBottomTeam = guiTeamPanel.Find("BottomTeam");

            if(guiBottomTeam != null)
            {
                // Синий фон

                var guiBottomBlue = guiBottomTeam.Find("Blue");

                if (guiBottomBlue != null)
                {
                    teamBottomBlueBack = guiBottomBlue.GetComponent<Image>();
                }

                // Красный фон

                var guiBottomRed = guiBottomTeam.Find("Red");

                if (guiBottomRed != null)
                {
                    teamBottomRedBack = guiBottomRed.GetComponent<Image>();
                }

                // Счет

                var guiBottomScore = guiBottomTeam.Find("Score");

                if (guiBottomScore != null)
                {
                    teamBottomScore = guiBottomScore.GetComponent<Text>();
                }
            }
        }

        // Таймер

        var guiTimer = RootControl.Find("Timer");

        if (guiTimer != null)
        {
            // The Animator comes from the Timer node itself. The guiTimer variable is then reused
            // to point at its Text child.
            timerAnimator = guiTimer.GetComponent<Animator>();

            guiTimer = guiTimer.Find("Text");

            if (guiTimer != null)
            {
                timerText = guiTimer.GetComponent<Text>();
            }
        }

        // Туториальные подсказки

        tutorialInfo = RootControl.Find("TutorialInfo");

        if (tutorialInfo != null)
        {
            // Every child of the tutorial panel is cached first. Only then is the panel
            // deactivated, so it starts hidden with its Text and Animator already available.
            var guiTutorialText = tutorialInfo.Find("Text");

            if (guiTutorialText != null)
            {
                tutorialText = guiTutorialText.GetComponent<Text>();
            }

            tutorialInfoAnimator = tutorialInfo.GetComponent<Animator>();
            tutorialInfo.gameObject.SetActive(false);
        }

        // Ачивки

        achievementInfo = RootControl.Find("AchievementInfo");

        if (achievementInfo != null)
        {
            var guiAchievementText = achievementInfo.Find("Text");

            if (guiAchievementText != null)
            {
                achievementText = guiAchievementText.GetComponent<Text>();
            }

            var guiAchievementImage = achievementInfo.Find("Image");

            if (guiAchievementImage != null)
            {
                achievementIcon = guiAchievementImage.GetComponent<Image>();
            }

            achievementInfoAnimator = achievementInfo.GetComponent<Animator>();

            // AchievementUpdate is subscribed only when the achievement panel was found. Without
            // the panel, there are no per-frame achievement updates.
            RootControl.OnUpdate += AchievementUpdate;
        }

        achievementInfo.gameObject.SetActive(false);

        // Эфект при попадании

        var guiBlood = RootControl.Find("blood_screen");

        if (guiBlood != null)
        {
            bloodScreenAnimator = guiBlood.GetComponent<Animator>();
        }

        // Крестик прицела в виде турели

        var guiTurret = RootControl.Find("Turret");

        if (guiTurret != null)
        {
            var guiTurretSpriteImage = guiTurret.GetComponent<Image>();

            if (guiTurretSpriteImage != null)
            {
                // Only the turret's sprite is kept. The Turret object itself is then deactivated,
                // so the sprite stays available in the turret field while the object stays hidden.
                turret = guiTurretSpriteImage.sprite;
            }

            guiTurret.gameObject.SetActive(false);
        }

        // Кнопка фулскрина

        var guiFullScreen = RootControl.Find("FS");

        if (guiFullScreen != null)
        {
            fsButton = guiFullScreen.GetComponent<Button>();

            if (fsButton != null)
            {
                fsButton.onClick.AddListener(delegate {
                    // formManager is checked each time the button is clicked, not when the
                    // listener is added.
                    if (formManager != null)
                    {
                        formManager.SwitchFullscreen();
                    }
                });
            }

            // The button's own sprite is stored as fsIn. The FS_glow child's sprite is stored as
            // fsOut, and the glow image is then given fsIn. Both images therefore show fsIn at
            // start, and fsOut is held aside.
            ifsIn = guiFullScreen.GetComponent<Image>();

            if (ifsIn != null)
            {
                fsIn = ifsIn.sprite;
            }

            var guiFs = guiFullScreen.Find("FS_glow");

            if (guiFs != null)
            {
                ifsOut = guiFs.GetComponent<Image>();

                if (ifsOut != null)
                {
                    fsOut = ifsOut.sprite;
                    ifsOut.sprite = fsIn;
                }
            }
        }

        if (config != null)
        {
            // The fullscreen button stays visible only on Standalone and Web. On Android or WebGL,
            // for example, it is deactivated.
            if (config.Platform != TargetPlatform.Standalone && config.Platform != TargetPlatform.Web)
            {
                guiFullScreen.gameObject.SetActive(false);
            }
        }

        // Интерфейс строки рейтинга

        ratingBar = RootControl.Find("RatingBar");

        if (ratingBar != null)
        {
            // The rating NumPanel node is kept in a field and its Animator is cached for arrow
            // animation.
            numPanel = ratingBar.Find("NumPanel");

            if (numPanel != null)
            {
                ratingArrowAnimator = numPanel.GetComponent<Animator>();
            }

            ratingHearthPanel = ratingBar.Find("HearthPanel");

            if (ratingHearthPanel != null)
            {
                var guiLifeText = ratingHearthPanel.Find("Text");

                if (guiLifeText != null)
                {
                    ratingLifeText = guiLifeText.GetComponent<Text>();
                }

                // The heart panel and the gold panel both start hidden, after their text and
                // animator fields are filled.
                ratingHearthPanel.gameObject.SetActive(false);
            }

            goldPanel = ratingBar.Find("GoldPanel");

            if (goldPanel != null)
            {
                var guiGoldValue = goldPanel.Find("GoldValue");

                if (guiGoldValue != null)
                {
                    goldText = guiGoldValue.GetComponent<Text>();
                    // The gold value object provides both the Text and the Animator, so the number
                    // and its animation share one node.
                    goldTextAnimator = guiGoldValue.GetComponent<Animator>();
                }

                goldPanel.gameObject.SetActive(false);
            }
        }

        // Интерфейс строки рейтинга клана

        ratingGuildBar = RootControl.Find("RatingGuildBar");

        if (ratingGuildBar != null)
        {
            var guiNumPanel = ratingGuildBar.Find("NumPanel");

            if (guiNumPanel != null)
            {
                ratingGuildArrowAnimator = guiNumPanel.GetComponent<Animator>();
            }

            // The guild rating bar starts hidden once its arrow Animator is cached.
            ratingGuildBar.gameObject.SetActive(false);
        }

        var guiRatingText = RootControl.Find("RatingText");

        if (guiRatingText != null)
        {
            ratingText = guiRatingText.GetComponent<Text>();
        }

        var guiRatingValue = RootControl.Find("RatingValue");

        if (guiRatingValue != null)
        {
            ratingValue = guiRatingValue.GetComponent<Text>();
        }

        var guiRatingGuildValue = RootControl.Find("RatingGuildValue");

        if (guiRatingGuildValue != null)
        {
            ratingGuildValue = guiRatingGuildValue.GetComponent<Text>();
            // The guild rating value shows a dash from the start.
            ratingGuildValue.text = "-";
        }

        // Инфо о действиях в строке рейтинга

        var guiRatingInfo = RootControl.Find("RatingInfo");

        if (guiRatingInfo != null)
        {
            var guiInfoText = guiRatingInfo.Find("Text");

            if (guiInfoText != null)
            {
                ratingInfoText = guiInfoText.GetComponent<Text>();
            }

            // The rating info Animator is taken from the RatingInfo node, and its Text from the
            // Text child.
            ratingInfoAnimator = guiRatingInfo.GetComponent<Animator>();
        }

        // Инфо панель текущего задания затвора

        var guiTargetPanel = RootControl.Find("TargetPanel");

        if (guiTargetPanel != null)
        {
            var guiTargetIcon = guiTargetPanel.Find("TargetItem");

            if (guiTargetIcon != null)
            {
                // The target panel caches the item icon, count text, person image and name text.
                // Its Animator is fetched from the panel itself.
                targetIcon = guiTargetIcon.GetComponent<Image>();
            }

            var guiCountText = guiTargetPanel.Find("TargetCountText");

            if (guiCountText != null)
            {
                targetCount = guiCountText.GetComponent<Text>();
            }

            var guiTargetPerson = guiTargetPanel.Find("Person");

            if (guiTargetPerson != null)
            {
                targetPerson = guiTargetPerson.GetComponent<Image>();
            }

            var guiTargetPersonName = guiTargetPanel.Find("NameText");

            if (guiTargetPersonName != null)
            {
                targetPersonName = guiTargetPersonName.GetComponent<Text>();
            }

            targetPanelAnimator = guiTargetPanel.GetComponent<Animator>();
        }

        // Инфо сообщение при подборе предмета

        currentInfoPanel = RootControl.Find("CurrentInfo");

        if (currentInfoPanel != null)
        {
            // The current info panel stores plain transforms for its message node, text and image.
            // No components are fetched from them here.
            currentMessage = currentInfoPanel.Find("MessageNode");
            currentText = currentInfoPanel.Find("Text");
            currentImage = currentInfoPanel.Find("Image");
        }

        // Панель овта

        var guiChatPanel = RootControl.Find("ChatPanel");

        if (guiChatPanel != null)
        {
            var guiInputContainer = guiChatPanel.Find("InputContainer");

            // Поле ввода чата

            chatInputFrame = new ChatInputFrame(formManager, localizationManager, config, nicknameVerificator);
            // The chat input frame is attached to InputContainer's Transform. It is then given the
            // logged-in player's name and selected character type from playerData.
            chatInputFrame.SetItemFrame(guiInputContainer.Transform);
            chatInputFrame.SetData(this.playerData.LoginInfo.Name, this.playerData.LoginInfo.SelectedPersonType, -1);
            
            // The end-of-edit handler is attached on the OSX web player runtime, or when the
            // configured platform is WebGL or Android. The first check reads the actual runtime
            // platform, while the others read config.
            if (Application.platform == RuntimePlatform.OSXWebPlayer || config.Platform == TargetPlatform.WebGL || config.Platform == TargetPlatform.Android)
            {
                chatInputFrame.OnEndEditMessage += OnEndEditMessage;
            }

            // Mobile chat activation is handled only for WebGL and Android configurations.
            if (config.Platform == TargetPlatform.WebGL || config.Platform == TargetPlatform.Android)
            {
                chatInputFrame.OnActivateMobileChat += OnActivateMobileChat;
            }

            // Панель сообщений чата

            var guiMessageContainer = guiChatPanel.Find("MessageContainer");

            if (guiMessageContainer != null)
            {
                chatMessagePanel = guiMessageContainer.Find("Panel");
            }

            // Exactly four message frames are created. All four are parented to the same Panel
            // transform and appended to chateMessageFrameList, so a repeated Init would append
            // four more.
            for (var i = 0; i < 4; i++)
            {
                var chatMessageFrame = new ChatMessageFrame(formManager, localizationManager, config);
                chatMessageFrame.SetItemFrame(chatMessagePanel.Transform);

                chateMessageFrameList.Add(chatMessageFrame);
            }

        }

        // Ежедневные задания

        var guiDailyQuest = RootControl.Find("DailyQuestInfo");

        if (guiDailyQuest != null)
        {
            // The daily quest panel caches its Animator, its title, description and progress
            // texts, and separate green and red progress background Images.
            dailyQuestAnimator = guiDailyQuest.GetComponent<Animator>();

            var guiTitle = guiDailyQuest.Find("Title");

            if (guiTitle != null)
            {
                dailyQuestTitle = guiTitle.GetComponent<Text>();
            }

            var guiDescription = guiDailyQuest.Find("Description");

            if (guiDescription != null)
            {
                dailyQuestDescription = guiDescription.GetComponent<Text>();
            }

            var guiProgress = guiDailyQuest.Find("progressText");

            if (guiProgress != null)
            {
                dailyQuestProgress = guiProgress.GetComponent<Text>();
            }

            var guiDailyBgGreen = guiDailyQuest.Find("progressBgGreen");

            if (guiDailyBgGreen != null)
            {
                dailyBgGreenImage = guiDailyBgGreen.GetComponent<Image>();
            }

            var guiDailyBgRed = guiDailyQuest.Find("progressBgRed");

            if (guiDailyBgRed != null)
            {
                dailyBgRedImage = guiDailyBgRed.GetComponent<Image>();
            }
        }

        // Прочие действия

        InitControls();

        // InitControls, AddFrames and AddIndicatorFrames run after every lookup above, so all the
        // fields cached in this method are already set when they run.
        AddFrames();
        AddIndicatorFrames();

        // TutorialUpdate joins RootControl's OnUpdate after OnUpdate, and after AchievementUpdate
        // when the achievement panel exists.
        RootControl.OnUpdate += TutorialUpdate;

        // Подписываемся на события менеджера форм

        if (formManager != null)
        {
            // The form follows fullscreen changes reported by the form manager through
            // OnFullScreen. It subscribes only when a manager is present.
            formManager.OnFullScreen += OnFullScreen;
        }

        // Подписываемся на события RPC

        if (networkManager != null)
        {
            // Chat answers and death notifications from the network form are subscribed last,
            // after the HUD is fully built, and only when a network manager is present.
            networkManager.Form.OnChatMessageAnswer += OnChatMessageAnswer;
            networkManager.Form.OnDeath += OnDeath;
        }
    }
}
