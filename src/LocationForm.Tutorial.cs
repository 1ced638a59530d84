/*
 * Drives the in-match tutorial and related HUD feedback for LocationForm. InitControls wires the
 * on-screen joysticks, the HUD texts and the network events. The tutorial then runs as a step
 * machine over currentTutorialStep: InitTutorial highlights one control through Animator triggers,
 * TutorialUpdate or the joystick callbacks detect that the player did it, and NextTutorialStep
 * closes the step, persists the new one and fades the hint panel through per-frame handlers on
 * RootControl.OnUpdate before the next step starts. Past Finish, the low-ammo methods show one
 * item hint at a time, guarded by lowAmmoTutorialInited, while AchievementUpdate shows queued
 * achievements one by one.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

internal partial class LocationForm : GuiForm
{
    
    /// <summary>
    /// Creates MAX_TITLES_COUNT PlayerTitleFrame instances parented under the "Titles" control's
    /// transform, disables each one and pushes it onto frames. If there is no "Titles" control,
    /// nothing is created and frames is left unchanged.
    /// </summary>
    void AddFrames()
    {
        GuiControl controlTitle = RootControl.Find("Titles");
        if(controlTitle != null)
        {
            for(int i = 0;i < MAX_TITLES_COUNT;i++)
            {
                PlayerTitleFrame t = new PlayerTitleFrame(formManager,localizationManager);
                t.SetItemFrame(controlTitle.Transform);
                t.Disable();
                frames.Push(t);
            }
        }
    }
    
    /// <summary>
    /// Sets up the touch controls, the HUD references and the network event subscriptions. Joystick
    /// setup runs only when the root has a LocationFormEventHandler and an input manager exists.
    /// The HUD lookups below run either way, and each field stays unassigned when its named control
    /// or component is missing. Every subscription here uses += with no matching removal in this
    /// method, so a second call would register each handler twice.
    /// </summary>
    protected virtual void InitControls()
    {
        LocationFormEventHandler  f = Root.GetComponent<LocationFormEventHandler>();
        
        if(f)
        {
            if(inputManager != null)
            {
                
                IJoystick tmplj = null;
                IJoystick tmprj = null;
                IJoystick tmpjp = null;
                
                inputManager.SetJoystickEnabled(true);
                
                // Each joystick is an existing scene object found by name. Its behaviour component
                // is added at runtime, and its GUITexture rectangle is multiplied by
                // config.ScreenCoef, so sizes and margins scale by the same factor.
                GameObject gameObjecLJ = GameObject.Find("JoystickLeft");
                if(gameObjecLJ)
                {
                    tmplj = gameObjecLJ.AddComponent<MoveJoystick>();
                    
                    if(tmplj)
                    {
                        GUITexture gt = tmplj.GetComponent<GUITexture>();
                        if(gt)
                        {
                            
                            // At ScreenCoef 1 the move pad spans x 200..520 and y 100..420, so its
                            // centre is at (360, 260).
                            gt.pixelInset = new Rect(200*config.ScreenCoef,100 * config.ScreenCoef,320 * config.ScreenCoef,320 * config.ScreenCoef);
                        }
                        
                        Transform t = Utils3D.FindTransformByName(tmplj.transform,"Stick");
                        if(t)
                        {
                            GUITexture gd = (t).GetComponent<GUITexture>();
                            if(gd)
                            {
                                // The stick is 210 wide at (256, 156), which puts its centre at
                                // (361, 261) at ScreenCoef 1. That is within a pixel of the pad
                                // centre, so the stick rests in the middle of the pad.
                                gd.pixelInset = new Rect(256 * config.ScreenCoef,156*config.ScreenCoef,210 * config.ScreenCoef,210*config.ScreenCoef);
                            }
                        }                  
                    }
                }
                
                GameObject gameObjecRJ = GameObject.Find("JoystickRight");
                if(gameObjecRJ)
                {
                    tmprj = gameObjecRJ.AddComponent<ShootJoystick>();
                    if(tmprj)
                    {
                        GUITexture gt = tmprj.GetComponent<GUITexture>();
                        if(gt)
                        {
                            // The offset is the left pad's margin plus its width, so the fire pad
                            // mirrors the move pad. At ScreenCoef 1 it starts at Screen.width -
                            // 520 and ends 200 pixels from the right edge. The int cast truncates
                            // the sum to whole pixels.
                            int offset = (int)(200*config.ScreenCoef + 320 * config.ScreenCoef);
                            gt.pixelInset = new Rect(Screen.width - offset,100 * config.ScreenCoef,320 * config.ScreenCoef,320 * config.ScreenCoef);
                        }
                    }
                }
                
                GameObject gameObjecJP = GameObject.Find("JoystickJump");
                if(gameObjecJP)
                {
                    tmpjp = gameObjecJP.AddComponent<JumpJoystick>();
                    if(tmpjp)
                    {
                        GUITexture gt = tmpjp.GetComponent<GUITexture>();
                        if(gt)
                        {
                            // At ScreenCoef 1 the jump button's left edge is at Screen.width - 850
                            // and, with width 200, its right edge is at Screen.width - 650. That
                            // leaves a 130-pixel gap before the fire pad, which starts at
                            // Screen.width - 520. The int cast truncates before the value is
                            // stored as a float.
                            float offset = (int)((200)*config.ScreenCoef + 650 * config.ScreenCoef);
                            gt.pixelInset = new Rect(Screen.width - offset ,70 * config.ScreenCoef,200 * config.ScreenCoef,200 * config.ScreenCoef);
                        }
                    }
                }
                
                // This call is made even when some joysticks were not found; each missing one is
                // passed as null.
                inputManager.SetGui(tmplj,tmprj,tmpjp,this.touchPad,this.moveTouchPad,birdCooldown);
                
                // The joysticks are read back through inputManager rather than taken from the
                // local variables, so the handler gets whatever the input manager holds after
                // SetGui.
                f.Init(inputManager.LJoystick,inputManager.RJoystick,inputManager);
                
                if(tmplj)
                {
                    
                    // Unity objects convert to bool, so the check below skips the subscriptions
                    // when the component is missing or destroyed. The jump handlers then drive
                    // moveJoystickAnimator but ignore events before the Jump step.
                    ljstk = tmplj.GetComponent<IJoystick>();
                    if(ljstk)
                    {
                        
                        ljstk.OnCanJump += OnCanJump;
                        ljstk.OnCannotJump += OnCannotJump;
                        ljstk.OnJump += OnJumpPress;
                    }
                }
            }
        }
        

        GuiControl healthBar = RootControl.Find("HealthBar"); 
        if(healthBar != null)
        {
            // healthAnimator comes from the bar itself, while the fill Image comes from its
            // "Health" child.
            healthAnimator = healthBar.GetComponent<Animator>();
            
            GuiControl health = healthBar.Find("Health");
            
            if(health != null)
            {
                this.health = health.GetComponent<Image>();
                if(this.health != null)
                {
                    // OnChangeHealth is subscribed only after the fill Image has been found.
                    if(networkManager != null)
                    {
                        networkManager.Form.OnChangeHealth += OnChangeHealth;
                    }
                }
            }
        }

        if(networkManager != null)
        {
            // These subscriptions do not depend on any HUD control being present.
            networkManager.Form.OnChangeStatistic += OnChangeStatistic;
            networkManager.Form.OnChangeBottleCount += OnChangeBottleCount;
            networkManager.Form.OnAchievementComplete += OnAchievementComplete;
            networkManager.Form.OnChangeRating += OnChangeRating;
            networkManager.Form.OnChangeMedal += OnChangeMedal;
            networkManager.Form.OnKillEnemy += OnKillEnemy;
            networkManager.Form.OnDailyQuestNotification += OnDailyQuestNotification;
            networkManager.Form.OnLocationShopItemAnswer += OnLocationShopItemAnswer;
            networkManager.Client.OnDailyQuestAnswer += OnDailyQuestAnswer;
            networkManager.Client.OnLongJump += OnLongJump;
            networkManager.Client.OnShopItemsAnswer += OnShopItemsAnswer;
            networkManager.Client.OnSurvivalGameTimerAnswer += OnSurvivalGameTimerAnswer;
            networkManager.Client.OnSendIndicatorAnswer += OnChangeIndicator;
            networkManager.Client.OnKillNotification += OnKillNotification;

        }

        GuiControl firstScore = RootControl.Find("FirstScore");
        if(firstScore != null)
        {
            this.firstScore = firstScore.GetComponent<Text>();
        }

        GuiControl yourScore = RootControl.Find("YourScore");
        if(yourScore != null)
        {
            this.yourScore = yourScore.GetComponent<Text>();
        }

        GuiControl firstScoreVal = RootControl.Find("FirstScoreValue");
        if(firstScoreVal != null)
        {
            this.firstScoreVal = firstScoreVal.GetComponent<Text>();
        }

        GuiControl yourScoreVal = RootControl.Find("YourScoreValue");
        if(yourScoreVal != null)
        {
            this.yourScoreVal = yourScoreVal.GetComponent<Text>();
        }

        // The kill and combo texts each take both a Text and an Animator from the same control;
        // either field is null when that component is absent.
        GuiControl kills = RootControl.Find("KillText");
        if(kills != null)
        {
            this.killText = kills.GetComponent<Text>();
            this.killTextAnimator = kills.GetComponent<Animator>();
        }

        GuiControl combo = RootControl.Find("ComboText");
        if(combo != null)
        {
            this.comboText = combo.GetComponent<Text>();
            this.comboTextAnimator = combo.GetComponent<Animator>();
        }
    }

    void OnKillEnemy()
    {
        if(formManager != null)
        {
            formManager.PlaySound("kill_notification");
        }
    }

    /// <summary>
    /// Sets the jump-press hint trigger on the move joystick's animator. Like the other jump
    /// handlers, it does nothing before the Jump step, a check that relies on earlier TutorialStep
    /// values comparing lower.
    /// </summary>
    void OnCanJump(object sender, EventArgs e)
    {
        if(currentTutorialStep < TutorialStep.Jump) return;
        if(moveJoystickAnimator != null)
        {
            moveJoystickAnimator.SetTrigger("JumpPress");
        }
    }

    void OnCannotJump(object sender, EventArgs e)
    {
        if(currentTutorialStep < TutorialStep.Jump) return;
        if(moveJoystickAnimator != null)
        {
            // Looks at animator layer 1, not layer 0, and fires "Normal" only when that layer is
            // in some other state. This way repeated cannot-jump events do not set the trigger
            // again while it is already normal.
            if(!moveJoystickAnimator.GetCurrentAnimatorStateInfo(1).IsName("Normal"))
            {
                moveJoystickAnimator.SetTrigger("Normal");
            }
        }
    }

    void OnJumpPress(object sender, EventArgs e)
    {
        if(currentTutorialStep < TutorialStep.Jump) return;
        if(moveJoystickAnimator != null)
        {
            moveJoystickAnimator.SetTrigger("Jump");
        }
    }

    /// <summary>
    /// Starts the current step. It shows the hint panel, fills in the localized hint text and sets
    /// the trigger or bool that highlights this step's control. NextTutorialStep calls it directly
    /// or, after the fade, through FadeInUpdate. For Potion it can return early and be entered
    /// again once the panel has faded in.
    /// </summary>
    void InitTutorial()
    {
        if(tutorialInfo != null && !tutorialInfo.gameObject.activeSelf && currentTutorialStep < TutorialStep.Finish)
        {
            this.tutorialInfo.gameObject.SetActive(true);
        }

        // Standalone and Web builds read hint messages from a shifted id range. For a step value
        // of 3, the message id is 3 on other platforms and 103 on Standalone or Web.
        uint platformMessageIdIncrement = 0;

        if(config.Platform == TargetPlatform.Standalone
               || config.Platform == TargetPlatform.Web)
        {
            platformMessageIdIncrement = 100;
        }
        
        // The text is left alone while a low-ammo hint is active, so that hint's message is not
        // overwritten.
        if(tutorialText && localizationManager != null && !lowAmmoTutorialInited)
        {
            uint messageId = (uint)currentTutorialStep + platformMessageIdIncrement;
            string text = localizationManager.MessageTemplatesStorage.getTutorialMessage(messageId);
            int s = tutorialText.fontSize + MAX_TITLES_COUNT;
            // The localized template receives an opening tag pair as {0} and the matching closing
            // tags as {1}. The highlighted part is drawn at the current font size plus
            // MAX_TITLES_COUNT; for example, at font size 45 the size tag is 45 +
            // MAX_TITLES_COUNT.
            tutorialText.text = string.Format(text,"<size="+s+"><color=#ffff00ff>","</color></size>");
        }
        switch(currentTutorialStep)
        {
            case TutorialStep.MoveForward:
            {
                if(ljoystick != null)
                {
                    Animator a1 = ljoystick.GetComponent<Animator>();
                    a1.SetTrigger("Tutorial_01");
                    
                    // TutorialStart is sent only while tutorialStartWasSent is false, and the flag
                    // is then set, so restarting this step does not send it again. Its eventStage
                    // is the step value minus one, whereas the completion events send the step
                    // value itself.
                    if(!tutorialStartWasSent)
                    {
                        if(gameAnalytics != null) gameAnalytics.SendEvent("TutorialStart",new Dictionary<string,string>{{"eventStage",((int)currentTutorialStep-1).ToString()},{"eventGroup","Tutorial"}});
                        tutorialStartWasSent = true;
                    }
                }
            };
                break;
            case TutorialStep.MoveBack:
            {
                if(ljoystick != null)
                {
                    Animator a1 = ljoystick.GetComponent<Animator>();
                    a1.SetTrigger("Tutorial_02");
                }
            };
                break;
            case TutorialStep.Jump:
            {
                if(ljoystick != null)
                {
                    Animator a1 = ljoystick.GetComponent<Animator>();
                    a1.SetTrigger("Tutorial_03");
                }
            };
                break;
            case TutorialStep.Aim:
            {
                if(touchPad != null)
                {
                    Animator a1 = touchPad.GetComponent<Animator>();
                    a1.SetTrigger("Tutorial");
                }
            };
                break;
            case TutorialStep.WeaponPrimary:
            {
                if(rjoystick != null)
                {
                    Animator a1 = rjoystick.GetComponent<Animator>();
                    // WeaponPrimary, WeaponSecondary and Recharge set the TutTrigger bool as well
                    // as the trigger, and FinishTutorialState clears that bool again. MoveForward,
                    // MoveBack, Jump and Aim use triggers only.
                    a1.SetBool("TutTrigger",true);
                    a1.SetTrigger("Tutorial");
                }
            };
                break;
            case TutorialStep.WeaponSecondary:
            {
                if(birdPad != null)
                {
                    Animator a1 = birdPad.GetComponent<Animator>();
                    a1.SetBool("TutTrigger",true);
                    a1.SetTrigger("Tutorial");
                }
            };
                break;
            case TutorialStep.Recharge:
            {
                if(ammoPad != null)
                {
                    Animator a1 = ammoPad.GetComponent<Animator>();
                    a1.SetBool("TutTrigger",true);
                    a1.SetTrigger("Tutorial");
                }
            };
                break;
            case TutorialStep.Finish:
            {
                if(RootControl != null)
                {
                    // Finish enlarges the hint text to size 60 and records a two-second window
                    // starting now in tutorialFinishStartTime and tutorialFinishFinishTime.
                    // FinishTutorialState sets the size back to 45.
                    this.tutorialText.fontSize = 60;
                    this.tutorialFinishStartTime = Time.time;
                    this.tutorialFinishFinishTime = this.tutorialFinishStartTime+2.0f;
                }
            };
                break;
            case TutorialStep.Potion:
            {
                // The potion hint starts only when the health bar is partly filled. A fill of
                // exactly 0 or exactly 1 skips the highlight on this call.
                if(healthPad != null && health != null && health.fillAmount != 0 && health.fillAmount != 1.0f)
                {
                    if(tutorialInfo != null)
                    {
                        // When the panel is hidden, this call only resets FadeIn, hooks
                        // FadeInUpdate, turns the panel on and returns. Once the panel's animator
                        // reaches FadeIn, FadeInUpdate calls InitTutorial again, and with the
                        // panel now active execution reaches the highlight below. Without an
                        // animator or RootControl nothing re-enters, so the highlight waits for
                        // the next call.
                        if(!tutorialInfo.gameObject.activeSelf)
                        {
                            if(tutorialInfoAnimator != null)
                            {
                                tutorialInfoAnimator.ResetTrigger("FadeIn");
                                if(RootControl != null)
                                {
                                    RootControl.OnUpdate += FadeInUpdate;
                                }
                            }
                            tutorialInfo.gameObject.SetActive(true);
                            return;
                        }
                    }

                    Animator a1 = healthPad.GetComponent<Animator>();
                    a1.SetBool("TutTrigger",true);
                    a1.SetTrigger("Tutorial");

                    // Marks the potion highlight as running; FinishTutorialState clears this flag
                    // when the Potion step ends.
                    this.isPotionAnimationInited = true;
                }
            };
                break;
        }
        // This method only ever sets haveTutorial to true, and only while the step is before
        // Finish.
        if(currentTutorialStep < TutorialStep.Finish)
        {
            this.haveTutorial = true;
        }

    }

    /// <summary>
    /// Ends the current step before it is advanced. It returns the highlighted control to its
    /// normal animation and reports completion to analytics, using the step value as eventStage.
    /// Most completion events are sent only when the related control exists; Finish reports
    /// whenever analytics is available.
    /// </summary>
    void FinishTutorialState()
    {
        switch(currentTutorialStep)
        {
            case TutorialStep.MoveForward:
            case TutorialStep.MoveBack:
            case TutorialStep.Jump:
            {
                if(ljoystick != null)
                {
                    Animator a1 = ljoystick.GetComponent<Animator>();
                    a1.SetTrigger("Normal");

                    // The three movement steps share the same "Normal" reset on the left joystick
                    // and differ only in the analytics event name.
                    if(currentTutorialStep == TutorialStep.MoveForward)
                    {
                        if(gameAnalytics != null) gameAnalytics.SendEvent("TutorialForward",new Dictionary<string,string>{{"eventStage",((int)currentTutorialStep).ToString()},{"eventGroup","Tutorial"}});
                    }
                    else if(currentTutorialStep == TutorialStep.MoveBack)
                    {
                        if(gameAnalytics != null) gameAnalytics.SendEvent("TutorialSideSteps",new Dictionary<string,string>{{"eventStage",((int)currentTutorialStep).ToString()},{"eventGroup","Tutorial"}});
                    }
                    else if(currentTutorialStep == TutorialStep.Jump)
                    {
                        if(gameAnalytics != null) gameAnalytics.SendEvent("TutorialJump",new Dictionary<string,string>{{"eventStage",((int)currentTutorialStep).ToString()},{"eventGroup","Tutorial"}});
                    }
                }
            };
                break;
            case TutorialStep.Aim:
            {
                if(touchPad != null)
                {
                    Animator a1 = touchPad.GetComponent<Animator>();
                    // Aim only resets the pending "Tutorial" trigger instead of setting "Normal",
                    // matching InitTutorial, which sets no TutTrigger bool on the touch pad.
                    a1.ResetTrigger("Tutorial");

                    if(gameAnalytics != null) gameAnalytics.SendEvent("TutorialRotating",new Dictionary<string,string>{{"eventStage",((int)currentTutorialStep).ToString()},{"eventGroup","Tutorial"}});
                }
            };
                break;
            case TutorialStep.WeaponPrimary:
            {
                if(rjoystick != null)
                {
                    Animator a1 = rjoystick.GetComponent<Animator>();
                    a1.SetBool("TutTrigger",false);
                    a1.SetTrigger("Normal");

                    if(gameAnalytics != null) gameAnalytics.SendEvent("TutorialShootFirst",new Dictionary<string,string>{{"eventStage",((int)currentTutorialStep).ToString()},{"eventGroup","Tutorial"}});
                }
            };
                break;
            case TutorialStep.WeaponSecondary:
            {
                if(birdPad != null)
                {
                    Animator a1 = birdPad.GetComponent<Animator>();
                    a1.SetBool("TutTrigger",false);
                    a1.SetTrigger("Normal");

                    if(gameAnalytics != null) gameAnalytics.SendEvent("TutorialShootSecond",new Dictionary<string,string>{{"eventStage",((int)currentTutorialStep).ToString()},{"eventGroup","Tutorial"}});
                }
            };
                break;
            case TutorialStep.Recharge:
            {
                if(ammoPad != null)
                {
                    Animator a1 = ammoPad.GetComponent<Animator>();
                    a1.SetBool("TutTrigger",false);
                    a1.SetTrigger("Normal");

                    if(gameAnalytics != null) gameAnalytics.SendEvent("TutorialReloadWeapon",new Dictionary<string,string>{{"eventStage",((int)currentTutorialStep).ToString()},{"eventGroup","Tutorial"}});
                }               
            };
                break;
            case TutorialStep.Finish:
            {
                if(gameAnalytics != null) gameAnalytics.SendEvent("TutorialFinish",new Dictionary<string,string>{{"eventStage",((int)currentTutorialStep).ToString()},{"eventGroup","Tutorial"}});

                tutorialText.fontSize = 45;
            };
                break;
            case TutorialStep.Potion:
            {
                if(healthPad != null)
                {
                    Animator a1 = healthPad.GetComponent<Animator>();
                    a1.SetBool("TutTrigger",false);
                    a1.SetTrigger("Normal");
                    isPotionAnimationInited = false;
                    if(gameAnalytics != null) gameAnalytics.SendEvent("TutorialHealing",new Dictionary<string,string>{{"eventStage",((int)currentTutorialStep).ToString()},{"eventGroup","Tutorial"}});
                }

                // Potion is the only step whose hint panel is hidden directly when the step ends.
                if(this.tutorialInfo != null)
                {
                    this.tutorialInfo.gameObject.SetActive(false);
                }
            };
                break;
        }

        
    }

    /// <summary>
    /// Closes the current step, moves on by one step, saves the progress and then starts the next
    /// step either at once or after the panel fade. The new step is written to config.Settings and
    /// saved through networkManager before the fade begins.
    /// </summary>
    void NextTutorialStep()
    {
        FinishTutorialState();
        // Steps advance by adding one to the underlying value, so the member order of TutorialStep
        // defines the tutorial order.
        currentTutorialStep = (TutorialStep)((int)currentTutorialStep + 1);
        if(config != null)
        {
            config.Settings.TutorialStep = currentTutorialStep;

            if(this.networkManager != null)
            {
                this.networkManager.SaveSettings();
            }
        }

        // With an animator and RootControl, the next InitTutorial is deferred: FadeOutUpdate waits
        // for the FadeOut state, then FadeInUpdate waits for FadeIn and calls InitTutorial.
        // Without RootControl the per-frame hooks cannot run, so the next step starts immediately.
        if(tutorialInfoAnimator != null)
        {
            tutorialInfoAnimator.SetTrigger("FadeOut");
            if(RootControl != null)
            {
                RootControl.OnUpdate += FadeOutUpdate;
            }
            else
            {
                InitTutorial();
            }
        }
        else
        {
            InitTutorial();
        }
    }

    /// <summary>
    /// Shows one item hint once the main tutorial is past Finish. While lowAmmoTutorialInited is
    /// true, further calls are ignored until FinishLowAmmoTutorialStep clears it. skipMesage leaves
    /// the panel and text untouched but still highlights the pad.
    /// </summary>
    void InitLowAmmoTutorialStep(string message,LocationItem itemType,bool skipMesage)
    {
        if(currentTutorialStep > TutorialStep.Finish && !lowAmmoTutorialInited)
        {

            if(!skipMesage)
            {
                if(tutorialInfo != null)
                {
                    if(!tutorialInfo.gameObject.activeSelf)
                    {
                        tutorialInfo.gameObject.SetActive(true);
                    }
                }
                
                if(tutorialText != null && localizationManager != null)
                {
                    tutorialText.text = message;
                }
            }


            // Only the pad matching itemType is highlighted. Any other LocationItem value
            // highlights nothing but still marks the hint as active.
            switch(itemType)
            {
                case LocationItem.Ammo:
                {
                    if(ammoPad != null)
                    {
                        Animator a1 = ammoPad.GetComponent<Animator>();
                        a1.SetBool("TutTrigger",true);
                        a1.SetTrigger("Tutorial");
                    }
                };
                    break;
                case LocationItem.Bird:
                {
                    if(birdPad != null)
                    {
                        Animator a1 = birdPad.GetComponent<Animator>();
                        a1.SetBool("TutTrigger",true);
                        a1.SetTrigger("Tutorial");
                    }
                };
                    break;
                case LocationItem.HealthBottle:
                {
                    if(healthPad != null)
                    {
                        Animator a1 = healthPad.GetComponent<Animator>();
                        a1.SetBool("TutTrigger",true);
                        a1.SetTrigger("Tutorial");
                    }
                };
                    break;
                case LocationItem.EnergyBottle:
                {
                    if(energyPad != null)
                    {
                        Animator a1 = energyPad.GetComponent<Animator>();
                        a1.SetBool("TutTrigger",true);
                        a1.SetTrigger("Tutorial");
                    }
                };
                    break;
            }

            if(tutorialInfoAnimator != null)
            {
                tutorialInfoAnimator.SetTrigger("FadeOut");
            }

            // Besides blocking further hints, this flag stops InitTutorial from rewriting
            // tutorialText while the hint is shown.
            lowAmmoTutorialInited = true;
        }
        
    }

    /// <summary>
    /// Clears the item hint. The item type is not stored, so all four pads are reset to Normal
    /// whether or not they were highlighted, and the panel is hidden.
    /// </summary>
    void FinishLowAmmoTutorialStep()
    {
        if(currentTutorialStep > TutorialStep.Finish && lowAmmoTutorialInited)
        {
            if(ammoPad != null)
            {
                Animator a1 = ammoPad.GetComponent<Animator>();
                a1.SetBool("TutTrigger",false);
                a1.SetTrigger("Normal");
            }
            if(birdPad != null)
            {
                Animator a1 = birdPad.GetComponent<Animator>();
                a1.SetBool("TutTrigger",false);
                a1.SetTrigger("Normal");
            }
            if(healthPad != null)
            {
                Animator a1 = healthPad.GetComponent<Animator>();
                a1.SetBool("TutTrigger",false);
                a1.SetTrigger("Normal");
            }
            if(energyPad != null)
            {
                Animator a1 = energyPad.GetComponent<Animator>();
                a1.SetBool("TutTrigger",false);
                a1.SetTrigger("Normal");
            }
            if(tutorialInfo != null)
            {
                tutorialInfo.gameObject.SetActive(false);
            }

            lowAmmoTutorialInited = false;
        }
        
    }

    /// <summary>
    /// Per-frame hook added by NextTutorialStep. It removes itself once the panel animator's layer
    /// 0 is in FadeOut. For Potion the panel is only hidden and this chain does not call
    /// InitTutorial; for any other step, FadeInUpdate takes over.
    /// </summary>
    void FadeOutUpdate(object sender, EventArgs e)
    {
        // This check runs every frame until the state is reached, so tutorialInfoAnimator must
        // stay non-null while the handler is hooked.
        if(tutorialInfoAnimator.GetCurrentAnimatorStateInfo(0).IsName("FadeOut"))
        {

            RootControl.OnUpdate -= FadeOutUpdate;
            if(currentTutorialStep == TutorialStep.Potion)
            {
                if(tutorialInfo != null)
                {
                    tutorialInfo.gameObject.SetActive(false);
                }
            }
            else
            {
                RootControl.OnUpdate += FadeInUpdate;
            }
        }
    }

    /// <summary>
    /// Removes itself once layer 0 is in FadeIn and then starts the current step. For Potion,
    /// InitTutorial may hook this handler again.
    /// </summary>
    void FadeInUpdate(object sender, EventArgs e)
    {
        if(tutorialInfoAnimator.GetCurrentAnimatorStateInfo(0).IsName("FadeIn"))
        {
            RootControl.OnUpdate -= FadeInUpdate;
            
            InitTutorial();
            
        }
    }

    /// <summary>
    /// Polled every frame while subscribed to RootControl.OnUpdate. It returns early until the hero
    /// and the input manager exist. Each call advances at most one step, because NextTutorialStep
    /// changes currentTutorialStep before the next poll.
    /// </summary>
    void TutorialUpdate(object sender, EventArgs e)
    {
        if(entityManager == null || entityManager.Hero == null || inputManager == null)
        {
            return;
        }

        switch(currentTutorialStep)
        {
            case TutorialStep.MoveForward:
            {
                if(entityManager.Hero.IsPlaying(BehaviourType.Move))
                {
                    // Vector2.Angle returns 0..180 degrees, so this accepts input within 45
                    // degrees either side of straight up. MoveXZ (0.5, 1) is about 26.6 degrees
                    // and advances; (1, 0.5) is about 63.4 degrees and does not.
                    if(Math.Abs(Vector2.Angle(new Vector2(0.0f,1.0f),inputManager.MoveXZ)) <= 45.0f)
                    {
                        NextTutorialStep();
                    }
                }
            };
                break;
            case TutorialStep.MoveBack:
            {
                if(entityManager.Hero.IsPlaying(BehaviourType.Move))
                {
                    // The same 45-degree cone, centred on (0, -1), so only input pointing toward
                    // negative y counts.
                    if(Math.Abs(Vector2.Angle(new Vector2(0.0f,-1.0f),inputManager.MoveXZ)) <= 45.0f)
                    {
                        NextTutorialStep();
                    }
                }
            };
                break;
            case TutorialStep.Jump:
            {
                if(entityManager.Hero.IsPlaying(BehaviourType.Jump))
                {
                    NextTutorialStep();
                }
            };
                break;
            case TutorialStep.Aim:
            {
                RotateBehaviour b = entityManager.Hero.FindBehaviour(BehaviourType.Rotate) as RotateBehaviour;
                AimBehaviour b1 = entityManager.Hero.FindBehaviour(BehaviourType.Aim) as AimBehaviour;

                // && binds tighter than ||, so either rotating or aiming is enough to advance.
                if(b != null && b.IsRotating || b1 != null && b1.IsAiming)
                {
                    NextTutorialStep();
                }
            };
                break;
            case TutorialStep.WeaponPrimary:
            {
                if(entityManager.Hero.IsPlaying(BehaviourType.Attack))
                {
                    NextTutorialStep();
                }
            };
                break;
            case TutorialStep.WeaponSecondary:
            {
                if(entityManager.Hero.IsPlaying(BehaviourType.ExtraAttack))
                {
                    NextTutorialStep();
                }
            };
                break;
            case TutorialStep.Recharge:
            {
                if(entityManager.Hero.IsPlaying(BehaviourType.Reload))
                {
                    NextTutorialStep();
                }
            };
                break;
            // Any step without a case, including Finish and Potion, unsubscribes this handler, so
            // polling stops until the handler is subscribed again.
            default:
            {
                RootControl.OnUpdate -= TutorialUpdate;
            };
                break;
        }
    }

    /// <summary>
    /// Each of these joystick handlers detaches itself from ljstk before advancing, so one event
    /// completes at most one step. When ljstk is missing or destroyed, the removal is skipped but
    /// the step still advances.
    /// </summary>
    void OnMoveFwd(object sender,EventArgs e)
    {
        if(ljstk)
        {
            ljstk.OnMoveForward -= OnMoveFwd;
        }
        NextTutorialStep();
    }

    void OnMoveBck(object sender,EventArgs e)
    {
        if(ljstk)
        {
            ljstk.OnMoveBack -= OnMoveBck;
        }
        NextTutorialStep();
    }

    void OnJump(object sender,EventArgs e)
    {
        if(ljstk)
        {
            ljstk.OnJump -= OnJump;
        }
        NextTutorialStep();
    }

    void OnAim(object sender,EventArgs e)
    {
        if(ljstk)
        {
            ljstk.OnAim -= OnAim;
        }
        NextTutorialStep();
    }

    void OnAttack(object sender,EventArgs e)
    {
        if(ljstk)
        {
            ljstk.OnAttack -= OnAttack;
        }
        NextTutorialStep();
    }

    /// <summary>
    /// Both images always show the same sprite: fsIn when not full screen and fsOut when full
    /// screen. Nothing changes if either image is missing.
    /// </summary>
    void OnFullScreen(bool isFS)
    {
        if(ifsIn == null || ifsOut == null)
        {return;}
        if(!isFS)
        {
            ifsIn.sprite = this.fsIn;
            ifsOut.sprite = this.fsIn;
        }
        else
        {
            ifsIn.sprite = this.fsOut;
            ifsOut.sprite = this.fsOut;
        }
    }

    
    /// <summary>
    /// Shows one queued achievement per call and holds back the rest through isAchievementActive,
    /// which this method sets but does not clear. Title and description stay empty when the text or
    /// the localization manager is missing, and the notifier then receives those empty strings.
    /// </summary>
    void AchievementUpdate(object sender,EventArgs e)
    {
        if(achievementsQueue.Count == 0 || isAchievementActive) return;
        
        AchievementData data = achievementsQueue.Dequeue();
        
        
        
        string title = string.Empty;
        string description = string.Empty;
        
        if(achievementText != null && localizationManager != null)
        {
            title = localizationManager.MessageTemplatesStorage.getAchievementTitle((uint)data.id);
            description = localizationManager.MessageTemplatesStorage.getAchievementDescr((uint)data.id);
            // achievementTemp is a format string whose {0} receives the localized title.
            achievementText.text = string.Format(this.achievementTemp,title);
        }
        
        if(achievementIcon != null && formManager != null)
        {
            formManager.UpdateAchieveIcon(achievementIcon,data.id);
        }
        if(achievementInfoAnimator != null)
        {
            achievementInfo.gameObject.SetActive(true);
            achievementInfoAnimator.SetTrigger("FadeIn");
            // FadeOutAchUpdate is hooked only when the achievement animator exists.
            RootControl.OnUpdate += FadeOutAchUpdate;
        }
        
        if(achievementNotifier != null)
        {
            achievementNotifier.Send(data.id,title,description,data.achievePublic,data.achieveAgain);
        }
        
        if(formManager != null)
        {
            formManager.PlaySound("notification");
        }
        
        isAchievementActive = true;
    }
    
    /// <summary>
    /// Waits until the achievement animator's layer 0 is in FadeIn, then replaces itself with
    /// FadeInAchUpdate on RootControl.OnUpdate.
    /// </summary>
    void FadeOutAchUpdate(object sender,EventArgs e)
    {
        if(achievementInfoAnimator.GetCurrentAnimatorStateInfo(0).IsName("FadeIn"))
        {
            RootControl.OnUpdate -= FadeOutAchUpdate;
            RootControl.OnUpdate += FadeInAchUpdate;
        }
    }
}
