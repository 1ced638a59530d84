/*
 * Handles in-match consumables, the survival timer and leader, and the overhead indicators drawn
 * above players. Hotkey presses go through CanUseItem, then TryBuyItem and OnBuyItem, which sends
 * a purchase request. If the purchase fails for lack of funds, a list of shop offers is requested,
 * and OnShopItemsAnswer chooses one to confirm. Indicator frames are made once into the
 * indicatorFrames pool. CreateIndicators hands them to players and moves them into usedIndicators,
 * and UpdateIndicators returns them to the pool once their owner is gone. The flags shown on an
 * indicator are kept in each person's IndicatorList, so RefreshIndicators can reapply them
 * whenever a frame reappears.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.CommonServerData.Entries;
using UnityEngine;

internal partial class LocationForm : GuiForm
{
    /// <summary>
    /// Decides whether a consumable can be used as it is, without buying. Each case looks the item
    /// up in locationItems. A missing entry leaves both prices at -1, and the price test then
    /// counts it as free. For example, an energy potion with no listed price is usable even when
    /// currentEnergyPotions is 0. When the hero's data is missing, this returns true, so callers
    /// never try to buy.
    /// </summary>
    private bool CanUseItem(LocationItem itemType)
    {
        if (entityManager == null || entityManager.Hero == null || entityManager.Hero.RpgData == null)
            return true;

        var canUse = true;
        switch (itemType)
        {
            case LocationItem.EnergyBottle:
                {
                    var itemId = entityManager.Hero.RpgData.ElixirEnergyId;
                    var itemDiamondPrice = -1;
                    var itemGoldPrice = -1;

                    if (locationItems.ContainsKey(itemId))
                    {
                        itemDiamondPrice = locationItems[itemId].DiamondPrice;
                        itemGoldPrice = locationItems[itemId].GoldPrice;
                    }

                    // Usable when at least one is held or when neither price is positive.
                    canUse = (currentEnergyPotions > 0 || (itemDiamondPrice <= 0 && itemGoldPrice <= 0));
                    break;
                }
            case LocationItem.HealthBottle:
                {
                    var itemId = entityManager.Hero.RpgData.ElixirHealthId;
                    var itemDiamondPrice = -1;
                    var itemGoldPrice = -1;

                    if (locationItems.ContainsKey(itemId))
                    {
                        itemDiamondPrice = locationItems[itemId].DiamondPrice;
                        itemGoldPrice = locationItems[itemId].GoldPrice;
                    }

                    canUse = (currentHealthPotions > 0 || (itemDiamondPrice <= 0 && itemGoldPrice <= 0));
                    break;
                }
            case LocationItem.Bird:
                {
                    var itemId = entityManager.Hero.RpgData.BirdId;
                    var itemDiamondPrice = -1;
                    var itemGoldPrice = -1;

                    if (locationItems.ContainsKey(itemId))
                    {
                        itemDiamondPrice = locationItems[itemId].DiamondPrice;
                        itemGoldPrice = locationItems[itemId].GoldPrice;
                    }

                    canUse = entityManager.Hero.RpgData.BirdCount > 0 || (itemDiamondPrice <= 0 && itemGoldPrice <= 0);
                    break;
                }
            case LocationItem.Ammo:
                {
                    var itemId = entityManager.Hero.RpgData.AmmoId;
                    var itemDiamondPrice = -1;
                    var itemGoldPrice = -1;

                    if (locationItems.ContainsKey(itemId))
                    {
                        itemDiamondPrice = locationItems[itemId].DiamondPrice;
                        itemGoldPrice = locationItems[itemId].GoldPrice;
                    }

                    canUse = entityManager.Hero.RpgData.HasAmmo || (itemDiamondPrice <= 0 && itemGoldPrice <= 0);
                    break;
                }
        }
        return canUse;
    }

    /// <summary>
    /// Stores itemType in the field so OnShopItemsAnswer can show the confirmation for the same
    /// item later. It also records TryToButItemId, which OnShopItemsAnswer uses to look up the
    /// prices.
    /// </summary>
    private void TryBuyItem(LocationItem itemType)
    {
        if (entityManager == null || entityManager.Hero == null || entityManager.Hero.RpgData == null)
            return;

        var itemId = -1;
        this.itemType = itemType;

        ILogger.Instance.Send("TryBuyItem: itemType = " + itemType);

        switch (itemType)
        {
            case LocationItem.Ammo:
                itemId = entityManager.Hero.RpgData.AmmoId;
                break;
            case LocationItem.Bird:
                itemId = entityManager.Hero.RpgData.BirdId;
                break;
            case LocationItem.HealthBottle:
                itemId = entityManager.Hero.RpgData.ElixirHealthId;
                break;
            case LocationItem.EnergyBottle:
                itemId = entityManager.Hero.RpgData.ElixirEnergyId;
                break;
        }

        // An item type outside the four cases keeps the id at -1, and nothing is bought.
        if (itemId != -1)
        {
            TryToButItemId = itemId;
            var isGold = false;

            // Pays in gold only when the listed gold price is positive. An unlisted item is bought
            // with the other currency.
            if (locationItems.ContainsKey(itemId))
                isGold = locationItems[itemId].GoldPrice > 0;

            OnBuyItem(itemId, isGold, true);
        }
    }

    /// <summary>
    /// The answer handler is subscribed before the request is sent so the reply reaches it.
    /// OnBuyItemAnswer unsubscribes it again.
    /// </summary>
    private void OnBuyItem(int id, bool isGold, bool isLocation)
    {
        if (networkManager != null)
        {
            networkManager.Form.OnBuyItemAnswer += OnBuyItemAnswer;
            networkManager.Client.OnBuyItemRequest(id, isGold, true, false, isLocation);
        }
    }

    /// <summary>
    /// Does nothing once the form is closed.
    /// </summary>
    private void OnBuyItemAnswer(int errorCode, int itemId)
    {
        if (!IsOpen)
            return;

        ILogger.Instance.Send("OnBuyItemAnswer: errorCode = " + errorCode);

        // Any answer, success or failure, clears the low-ammo tutorial prompt.
        if (lowAmmoTutorialInited)
            HideLowAmmoAlertMessage();

        if (networkManager != null)
        {
            networkManager.Form.OnBuyItemAnswer -= OnBuyItemAnswer;
            // A successful purchase clears the zero-stock flags so the next empty state is checked
            // again.
            if (errorCode == 0)
            {
                firstCheckedZeroAmmo = false;
                firstCheckedZeroBirds = false;
                firstCheckedZeroHealthBottle = false;
                firstCheckedZeroEnergyBottle = false;
            }
            else if (errorCode == (int) Errors.NotEnoughPremium)
                networkManager.Client.OnShopItemsRequest(7, config.PaymentPoint, config.PaymentCurrency);
            else if (errorCode == (int) Errors.NotEnoughMoney)
                networkManager.Client.OnShopItemsRequest(6, config.PaymentPoint, config.PaymentCurrency);
        }
    }

    /// <summary>
    /// Picks the shop offer to confirm after a failed purchase, using the item recorded by
    /// TryBuyItem. items must not be null, because the first line reads its Count.
    /// </summary>
    public void OnShopItemsAnswer(List<ShopItem> items, int personId, int filterId)
    {
        ILogger.Instance.Send("OnShopItemsAnswer: TryToButItemId = " + TryToButItemId + ", items.Count = " + items.Count);

        if (TryToButItemId != -1)
        {
            var diamondPrice = -1;
            var goldPrice = -1;

            if (locationItems != null && locationItems.ContainsKey(TryToButItemId))
            {
                // Prices are scaled by the premium discount and truncated. For example, a price of
                // 50 with a discount of 0.8 gives 40.
                diamondPrice = (int) (locationItems[TryToButItemId].DiamondPrice*formManager.PremiumDiscount);
                goldPrice = (int) (locationItems[TryToButItemId].GoldPrice*formManager.PremiumDiscount);
            }

            bool isFound = false;
            int maxAmountInList = 0;
            int maxAmountItemIdx = 0;

            // The diamond price is checked first, and the gold price only when no diamond price
            // applies. The scan confirms the first offer whose Count covers the price and
            // remembers the largest Count seen in case none does.
            if (diamondPrice > 0)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    if (items[i].Count > maxAmountInList)
                    {
                        maxAmountInList = items[i].Count;
                        maxAmountItemIdx = i;
                    }

                    if (items[i].Count >= diamondPrice)
                    {
                        formManager.ShowConfirmMessage(items[i], itemType);
                        isFound = true;
                        break;
                    }
                }
            }
            else if (goldPrice > 0)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    if (items[i].Count > maxAmountInList)
                    {
                        maxAmountInList = items[i].Count;
                        maxAmountItemIdx = i;
                    }

                    if (items[i].Count >= goldPrice)
                    {
                        formManager.ShowConfirmMessage(items[i], itemType);
                        isFound = true;
                        break;
                    }
                }
            }

            ILogger.Instance.Send("OnShopItemsAnswer: found = " + isFound);

            // For example, with a price of 40 and offers whose counts are [10, 30], neither covers
            // the price, so the confirmation shows the offer with 30. If neither price was
            // positive, no scan runs and the first offer is used.
            if(!isFound)
            {
                if (items.Count > 0)
                    formManager.ShowConfirmMessage(items[maxAmountItemIdx], itemType);
                else
                {
                    // With no offers at all, an error is reported. It is a gold error if a gold
                    // price was set, and a premium error otherwise.
                    var errorCode = (goldPrice > 0) ? Errors.NotEnoughMoney : Errors.NotEnoughPremium;
                    formManager.OnBuyError((int)errorCode, true, (errorCode == Errors.NotEnoughMoney), goldPrice, diamondPrice, true);
                }
            }
        }
    }

    /// <summary>
    /// Input.GetKeyDown is true only in the frame the key goes down, so this has to run every
    /// frame. A purchase starts only when the item can't be used as it is.
    /// </summary>
    private void UpdateBuyItemAction()
    {
        // Both the reload key and the first-weapon key refer to ammo.
        if (Input.GetKeyDown(config.Settings.GetHotKey(Shortcuts.Reload)) ||
            Input.GetKeyDown(config.Settings.GetHotKey(Shortcuts.FirstWeapon)))
        {
            if (!CanUseItem(LocationItem.Ammo))
                TryBuyItem(LocationItem.Ammo);
        }

        if (Input.GetKeyDown(config.Settings.GetHotKey(Shortcuts.SecondWeapon)))
        {
            if (!CanUseItem(LocationItem.Bird))
                TryBuyItem(LocationItem.Bird);
        }

        if (Input.GetKeyDown(config.Settings.GetHotKey(Shortcuts.MediJet)))
        {
            if (!CanUseItem(LocationItem.HealthBottle))
                TryBuyItem(LocationItem.HealthBottle);
        }

        if (Input.GetKeyDown(config.Settings.GetHotKey(Shortcuts.EnergyJet)))
        {
            if (!CanUseItem(LocationItem.EnergyBottle))
                TryBuyItem(LocationItem.EnergyBottle);
        }
    }

    /// <summary>
    /// Builds the low-stock alert from a translated template, filling in the item's title and its
    /// hotkey. The text follows the itemType argument, but the tutorial step is started for
    /// CurrentEmptyItem. Any other item type leaves the template unformatted.
    /// </summary>
    private void ShowLowAmmoAlertMessage(LocationItem itemType, bool skipMessage)
    {
        // With no empty item recorded, no alert is shown.
        if (CurrentEmptyItem == LocationItem.None)
            return;

        if (entityManager == null || entityManager.Hero == null || entityManager.Hero.RpgData == null)
            return;

        var m_message = localizationManager.Translate("location_low_ammo_alert");

        switch (itemType)
        {
            case LocationItem.Ammo:
                {
                    var ammoName = localizationManager.MessageTemplatesStorage.getItemTitle((uint) entityManager.Hero.RpgData.AmmoId);
                    m_message = string.Format(m_message, ammoName, config.Settings.GetHotKey(Shortcuts.Reload));
                }
                break;
            case LocationItem.Bird:
                {
                    var birdName = localizationManager.MessageTemplatesStorage.getItemTitle((uint) entityManager.Hero.RpgData.BirdId);
                    m_message = string.Format(m_message, birdName, config.Settings.GetHotKey(Shortcuts.SecondWeapon));
                }
                break;
            case LocationItem.HealthBottle:
                {
                    var healthName = localizationManager.MessageTemplatesStorage.getItemTitle((uint) entityManager.Hero.RpgData.ElixirHealthId);
                    m_message = string.Format(m_message, healthName, config.Settings.GetHotKey(Shortcuts.MediJet));
                }
                break;
            case LocationItem.EnergyBottle:
                {
                    var energyName = localizationManager.MessageTemplatesStorage.getItemTitle((uint) entityManager.Hero.RpgData.ElixirEnergyId);
                    m_message = string.Format(m_message, energyName, config.Settings.GetHotKey(Shortcuts.EnergyJet));
                }
                break;
        }

        InitLowAmmoTutorialStep(m_message, CurrentEmptyItem, skipMessage);
    }

    /// <summary>
    /// Resets CurrentEmptyItem, so later calls to ShowLowAmmoAlertMessage return early until an
    /// empty item is set again.
    /// </summary>
    private void HideLowAmmoAlertMessage()
    {
        FinishLowAmmoTutorialStep();
        CurrentEmptyItem = LocationItem.None;
    }

    /// <summary>
    /// Only survival games use this. A running timer is stopped before it restarts.
    /// </summary>
    private void OnSurvivalGameTimerAnswer(int timer)
    {
        if (formManager != null && formManager.GameType == GameType.Survival)
        {
            if (isTimerStarted)
                StopTimer();

            if (timerAnimator != null)
            {
                // The trigger is reset before it is set, so a trigger left over from before cannot
                // stack with the new one.
                timerAnimator.ResetTrigger("Normal");
                timerAnimator.SetTrigger("Normal");
            }

            // The value is divided by 1000, so 90000 starts the timer at 90.
            StartTimer(timer/1000f);
        }
    }

    /// <summary>
    /// Marks the contender whose LoginId matches as leader and clears the mark from everyone else.
    /// </summary>
    private void UpdateSurvivalLeader(int leaderLoginId)
    {
        // Cleared first and set again below whenever a contender's LoginId is still -1.
        waitingForLoginId = false;

        if (entityManager != null && entityManager.Hero != null)
        {
            var heroReceiver = entityManager.Hero.GetComponent<PersonDataReceiver>();
            if (heroReceiver != null)
                heroReceiver.SetLeaderColor(leaderLoginId == playerData.LoginId);
        }

        if (networkManager != null && networkManager.SharedData != null)
        {
            var contenders = networkManager.SharedData.GetContenders();
            for (int i = 0; i < contenders.Count; i++)
            {
                var contender = contenders[i];
                if (contender == null) continue;

                var person = contender.GetComponent<PersonDataReceiver>();
                if (person == null) continue;

                if (person.LoginId == -1)
                    waitingForLoginId = true;

                person.SetLeaderColor(person.LoginId == leaderLoginId);
            }
        }
    }

    /// <summary>
    /// Fills the pool with MAX_TITLES_COUNT disabled frames under the Indicators node. If that node
    /// is missing, the pool stays empty and no indicators are ever given out.
    /// </summary>
    private void AddIndicatorFrames()
    {
        var titleFrame = RootControl.Find("Indicators");
        if (titleFrame != null)
        {
            for (int i = 0; i < MAX_TITLES_COUNT; i++)
            {
                var holderFrame = new PlayerIndicatorHolderFrame(formManager, localizationManager);
                holderFrame.SetItemFrame(titleFrame.Transform);
                holderFrame.Disable();
                indicatorFrames.Push(holderFrame);
            }
        }
    }

    /// <summary>
    /// For each indicator in use, finds its owner among the contenders or the hero and updates it.
    /// Contenders also get distance scaling, but the hero does not.
    /// </summary>
    private void UpdateIndicators()
    {
        if (networkManager != null && networkManager.SharedData != null)
        {
            var heroReceiver = (entityManager != null && entityManager.Hero != null)
                ? entityManager.Hero.GetComponent<PersonDataReceiver>()
                : null;
            var contenders = networkManager.SharedData.GetContenders();

            for (int i = 0; i < usedIndicators.Count; i++)
            {
                var indicator = usedIndicators[i];
                if (indicator == null) continue;

                bool canRemove = true;
                for (int j = 0; j < contenders.Count; j++)
                {
                    var contender = contenders[j];
                    if (contender == null) continue;

                    var person = contender.GetComponent<PersonDataReceiver>();
                    if (person == null) continue;

                    if (person.Indicator == indicator.RootTransform)
                    {
                        UpdateIndicator(person, indicator);
                        UpdateIndicatorScale(heroReceiver, person, indicator);
                        canRemove = false;
                        break;
                    }
                }

                if (entityManager != null && entityManager.Hero != null)
                {
                    if (heroReceiver == null) continue;

                    if (heroReceiver.Indicator == indicator.RootTransform)
                    {
                        UpdateIndicator(heroReceiver, indicator);
                        canRemove = false;
                    }
                }

                // An indicator with no owner is disabled and returned to the pool. The loop then
                // stops because the list has just been changed, so each call releases at most one
                // indicator.
                if (canRemove)
                {
                    indicator.Disable();
                    indicatorFrames.Push(indicator);
                    usedIndicators.Remove(indicator);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Hides the indicator when the person's collider is outside the view frustum, when ground lies
    /// between the camera and the body, or when the person is dead. Otherwise it moves the
    /// indicator to the person's projected screen position.
    /// </summary>
    private void UpdateIndicator(PersonDataReceiver person, PlayerIndicatorHolderFrame indicator)
    {
        bool hidden = false;
        bool normalCheck = true;

        if (person.Indicator != null && person.Body != null)
        {
            var fcam = Utils3D.FindCamera();
            if (fcam != null && fcam.camera != null)
            {
                RaycastHit hit;
                // The whole vector is halved, so the ray starts at the screen centre at half the
                // near-clip distance.
                var startPosition = fcam.camera.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, fcam.camera.nearClipPlane) / 2f);
                var maxPosition = person.Body.transform.position;
                var groundMask = LayerUtils.GroundMask();

                if (GeometryUtility.TestPlanesAABB(GeometryUtility.CalculateFrustumPlanes(fcam.camera), person.collider.bounds))
                {
                    if (Physics.Linecast(startPosition, maxPosition, out hit, groundMask))
                    {
                        //hit object
                        hidden = true;
                    }
                    else
                    {
                        //no hit
                        var screenPosition = GetIndicatorPosition(person.Indicator.localPosition, person.transform, person.Body, person.PersonType);
                        if (!person.Indicator.gameObject.activeSelf)
                        {
                            person.Indicator.localPosition = screenPosition;
                            normalCheck = true;
                        }
                        else
                            person.Indicator.localPosition = screenPosition;
                    }
                }
                else
                {
                    //out of screen
                    hidden = true;
                } 
            }
        }

        if (person.IsDead)
            hidden = true;

        if (person.Indicator != null)
        {
            if (hidden)
            {
                if (person.Indicator.gameObject.activeSelf)
                    person.Indicator.gameObject.SetActive(false);
            }
            else if(normalCheck)
            {
                // When an indicator reappears, its stored flags are reapplied to the frames.
                if (!person.Indicator.gameObject.activeSelf)
                {
                    person.Indicator.gameObject.SetActive(true);
                    RefreshIndicators();
                }
            }
        }
    }

    /// <summary>
    /// Gives a pooled frame to every contender and to the hero who has a body but no indicator yet.
    /// People who already have one keep it.
    /// </summary>
    private void CreateIndicators()
    {
        if (networkManager != null && networkManager.SharedData != null)
        {
            var contenders = networkManager.SharedData.GetContenders();

            for (int i = 0; i < contenders.Count; i++)
            {
                var contender = contenders[i];
                if (contender == null) continue;

                var person = contender.GetComponent<PersonDataReceiver>();
                if (person == null) continue;

                SetIndicatorFromStack(person);
            }
        }

        if (entityManager != null && entityManager.Hero != null)
        {
            var hero = entityManager.Hero.GetComponent<PersonDataReceiver>();
            if (hero == null) return;

            SetIndicatorFromStack(hero);
        }
    }

    /// <summary>
    /// Pops a frame from the pool, links its root transform to the person and records the frame as
    /// in use.
    /// </summary>
    private void SetIndicatorFromStack(PersonDataReceiver person)
    {
        if (person.Indicator == null && person.Body != null && frames.Count > 0)
        {
            var indicator = indicatorFrames.Pop();
            person.Indicator = indicator.RootTransform;
            usedIndicators.Add(indicator);
        }
    }

    /// <summary>
    /// Projects a point above the person's root into screen space. The point is raised by 0.3 plus
    /// the height of the body above the root. The result is measured from the screen centre,
    /// divided by ScreenCoef and truncated to whole numbers. For example, a point projected at
    /// (1200, 700) on a 1920x1080 screen with a ScreenCoef of 2 gives (120, 80). Without a camera
    /// or config, the result is zero.
    /// </summary>
    private Vector3 GetIndicatorPosition(Vector3 currentPosition, Transform t0, Transform t1, PersonType personType)
    {
        var fcam = Utils3D.FindCamera();
        if (fcam != null && fcam.camera != null && config != null)
        {
            var center = new Vector3(Screen.width, Screen.height, 0f) / 2f;
            var offset = new Vector3(0f, 0.3f + t1.position.y - t0.position.y, 0f);

            var pos0 = fcam.camera.WorldToScreenPoint(t0.position + offset);
            var result = (pos0 - center)/config.ScreenCoef;
            return new Vector3((int) result.x, (int) result.y, 0f);
        }
        return Vector3.zero;
    }

    private void UpdateIndicatorScale(PersonDataReceiver heroReceiver, PersonDataReceiver person,
        PlayerIndicatorHolderFrame indicator)
    {
        if(heroReceiver != null && person != null && indicator != null)
        {
            if(heroReceiver.Body == null || person.Body == null)
                return;

            // The scale is 2 divided by the square root of the distance, clamped to between 0.3
            // and 1. A distance of 16 gives 0.5. A distance of 100 gives 0.2, which is raised to
            // 0.3. A distance of 0 divides by zero to infinity and is clamped to 1.
            var distance = Math.Sqrt((heroReceiver.Body.position - person.Body.position).magnitude);
            var scale = (float)(2 / distance);

            if (scale < 0.3f) scale = 0.3f;
            else if (scale > 1f) scale = 1f;

            indicator.RootTransform.localScale = new Vector3(scale, scale, 1);
        }
    }

    /// <summary>
    /// Assigns indicators and refreshes them first, so the person named by the view id has a frame.
    /// It then records or removes the flag on that person and updates the frame.
    /// </summary>
    private void OnChangeIndicator(int playerViewId, int indicatorType, bool active)
    {
        CreateIndicators();
        UpdateIndicators();

        if (networkManager != null && networkManager.SharedData != null)
        {
            var contenders = networkManager.SharedData.GetContenders();

            for (int i = 0; i < usedIndicators.Count; i++)
            {
                var indicator = usedIndicators[i];
                if (indicator == null)  continue;

                for (int j = 0; j < contenders.Count; j++)
                {
                    var contender = contenders[j];
                    if (contender == null) continue;

                    var person = contender.GetComponent<PersonDataReceiver>();
                    if (person == null) continue;
                    if (person.View.viewID.id != playerViewId) continue;

                    if (person.Indicator == indicator.RootTransform)
                    {
                        // Only active flags are stored. An inactive flag's key is removed, so
                        // RefreshIndicators does not bring it back.
                        if(active)
                            person.IndicatorList[indicatorType] = active;
                        else
                            person.IndicatorList.Remove(indicatorType);
                        indicator.SetData(indicatorType, active);
                        break;
                    }
                }

                if (entityManager != null && entityManager.Hero != null)
                {
                    var hero = entityManager.Hero.GetComponent<PersonDataReceiver>();
                    if (hero == null) continue;
                    if (hero.View.viewID.id != playerViewId) continue;

                    if (hero.Indicator == indicator.RootTransform)
                    {
                        if(active)
                            hero.IndicatorList[indicatorType] = active;
                        else
                            hero.IndicatorList.Remove(indicatorType);
                        indicator.SetData(indicatorType, active);
                    }
                }
            }
        }

        // Reapplies every stored flag, which restores flags on frames that were reassigned while
        // the indicators were being updated.
        RefreshIndicators();
    }

    /// <summary>
    /// For each contender and then the hero, finds the frame they own and applies each stored flag
    /// to it with SetData.
    /// </summary>
    private void RefreshIndicators()
    {
        if (networkManager != null && networkManager.SharedData != null)
        {
            var contenders = networkManager.SharedData.GetContenders();

            for (int j = 0; j < contenders.Count; j++)
            {
                var contender = contenders[j];
                if (contender == null) continue;

                var person = contender.GetComponent<PersonDataReceiver>();
                if (person == null) continue;

                foreach (var item in person.IndicatorList)
                {
                    for (int i = 0; i < usedIndicators.Count; i++)
                    {
                        var indicator = usedIndicators[i];
                        if (indicator == null) continue;

                        if (person.Indicator == indicator.RootTransform)
                        {
                            indicator.SetData(item.Key, item.Value);
                            break;
                        }
                    }
                }
            }

            if (entityManager != null && entityManager.Hero != null)
            {
                var hero = entityManager.Hero.GetComponent<PersonDataReceiver>();
                if (hero == null) return;

                foreach (var item in hero.IndicatorList)
                {
                    for (int i = 0; i < usedIndicators.Count; i++)
                    {
                        var indicator = usedIndicators[i];
                        if (indicator == null) continue;

                        if (hero.Indicator == indicator.RootTransform)
                        {
                            indicator.SetData(item.Key, item.Value);
                            break;
                        }
                    }
                }
            }
        }
    }

    private struct AchievementData
    {
        public int id;
        public bool achievePublic;
        public bool achieveAgain;
    }
}
