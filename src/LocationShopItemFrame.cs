/*
 * Shop item frame for the location scene with an extra buy button under "BuyButton/Body". The
 * button raises OnInstanceBuy with the item id and the isGold and isTutorial values read at click
 * time. Base initialization runs before the button is wired, and Dispose detaches its listener
 * before handing off to the base.
 */
using UnityEngine;
using UnityEngine.UI;

internal class LocationShopItemFrame : ShopItemFrame
{
    public delegate void BuyInstanceHandler(int id, bool isGold, bool isTutorial);

    public event BuyInstanceHandler OnInstanceBuy;

    private Button buyInstance;

    /// <summary>
    /// Passes null for the last two base constructor arguments.
    /// </summary>
    public LocationShopItemFrame(FormManager formManager, LocalizationManager localizationManager) : base(formManager, localizationManager, null, null)
    {
    }

    public Button BuyInstance
    {
        get { return buyInstance; }
    }

    public override GuiSceneType Scene
    {
        get
        {
            return GuiSceneType.Location;
        }
    }

    protected override void InitFormControls()
    {
        // The base controls are set up before the buy button is looked up and wired.
        base.InitFormControls();

        GuiControl buyInstanceComponent = this.RootControl.Find("BuyButton");
        if (buyInstanceComponent != null)
        {
            GuiControl bodyComponent = buyInstanceComponent.Find("Body");
            if (bodyComponent != null)
            {
                this.buyInstance = bodyComponent.GetComponent<Button>();
                if (this.buyInstance != null)
                {
                    this.buyInstance.onClick.AddListener(() =>
                    {
                        if (this.OnInstanceBuy != null)
                        {
                            this.OnInstanceBuy(this.ItemId, this.isGold, isTutorial);
                        }
                    });
                }
            }
        }
    }

    public override void Dispose()
    {
        if (this.buyInstance != null)
        {
            this.buyInstance.onClick.RemoveAllListeners();
        }
        // Dropping the reference after removing listeners lets Dispose run again without touching
        // the old button.
        this.buyInstance = null;

        base.Dispose();
    }
}
