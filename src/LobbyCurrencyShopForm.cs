/*
 * Lobby shop form that requests a filtered list of shop items when shown and displays them as
 * purchasable frames. Type decides the channel: the currency form talks to the lobby connection
 * and any other Type to the client connection, for requests, answers, purchases and unsubscribing
 * alike. Show asks for the items of currentFilterId, and the answer arrives in AddFrames. Frames
 * are pooled, sorted by place and marked active only when the player can afford them. Dispose
 * removes the answer handler from the same channel InitControls added it to.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

internal class LobbyCurrencyShopForm : GuiForm
{
	protected GuiControl Panel;

	protected List<CurrencyShopItemFrame> frames = new List<CurrencyShopItemFrame>();

	/// <summary>
	/// Stays -1 until SetFilter is called; it is sent as the filter id and compared against the id
	/// in each answer.
	/// </summary>
	protected int currentFilterId = -1;

	protected bool filterChanged;

	protected AppConfig config;

	private GameAnalytics gameAnalytics;

	private IInAppPurchaseManager inAppPurchasing;

	public LobbyCurrencyShopForm(FormManager formManager, EntityManager entityManager, NetworkManager networkManager, AppConfig config, PlayerPersistentData playerData, GameAnalytics gameAnalytics, IInAppPurchaseManager inAppPurchasing)
		: base(formManager, networkManager, entityManager, playerData)
	{
		this.config = config;
		this.gameAnalytics = gameAnalytics;
		this.inAppPurchasing = inAppPurchasing;
	}

	public override GuiSceneType Scene
	{
		get
		{
			return GuiSceneType.Lobby;
		}
	}

	public override FormType Type
	{
		get
		{
			return FormType.CurrencyForm;
		}
	}

	protected override GameObject GetDefaultGuiControl()
	{
		return null;
	}

	public override string PrefabName
	{
		get
		{
			return "LobbyCurrencyShopForm";
		}
	}

	public override void Init(GameObject sceneRoot)
	{
		base.Init(sceneRoot);
		if (Root != null && RootControl != null)
		{
			InitControls();
		}
	}

	public void InitControls()
	{
		Panel = RootControl.Find("Panel");
		// Type is virtual, so a derived form can route through the client connection instead of
		// the lobby.
		if (Type == FormType.CurrencyForm)
		{
			networkManager.Lobby.OnShopItemsAnswer += AddFrames;
		}
		else
		{
			networkManager.Client.OnShopItemsAnswer += AddFrames;
		}
	}

	public void SetFilter(CurrencyShopType type)
	{
		// Takes effect on the next GetShopItems; the current frames are not rebuilt here.
		currentFilterId = (int)type;
		filterChanged = true;
	}

	public void GetShopItems()
	{
		if (networkManager != null && config != null)
		{
			if (Type == FormType.CurrencyForm)
			{
				networkManager.Lobby.OnShopItemsRequest(currentFilterId, config.PaymentPoint, config.PaymentCurrency);
			}
			else
			{
				networkManager.Client.OnShopItemsRequest(currentFilterId, config.PaymentPoint, config.PaymentCurrency);
			}
		}
	}

	/// <summary>
	/// Shared comparer that orders items by place before display.
	/// </summary>
	private static ShopItemPlaceComparer shopItemPlaceComparer = new ShopItemPlaceComparer();

	public void AddFrames(List<ShopItem> itemsPresorted, int personId, int filterId)
	{
		// A reply for another selected person or another filter, or one arriving while the form is
		// closed, changes nothing.
		if (playerData != null && playerData.LoginInfo.SelectedPersonType == personId && filterId == currentFilterId && IsOpen)
		{
			// Sorting a copy leaves the caller's list order untouched.
			ShopItem[] array = itemsPresorted.ToArray();
			Array.Sort(array, shopItemPlaceComparer);
			if (Panel != null && formManager != null)
			{
				int num = 0;
				for (num = 0; num < array.Length; num++)
				{
					if (num < frames.Count)
					{
						frames[num].Data = array[num];
						// Diamond price takes precedence over gold, and free items are always
						// active. Example: DiamondPrice 50 with 40 gems makes the frame inactive
						// even if gold would suffice.
						bool flag = true;
						if (array[num].DiamondPrice > 0)
						{
							flag = (array[num].DiamondPrice <= formManager.Gem);
						}
						else if (array[num].GoldPrice > 0)
						{
							flag = (array[num].GoldPrice <= formManager.Gold);
						}
						else
						{
							flag = true;
						}
						frames[num].Active = flag;
						frames[num].Enable();
						continue;
					}
					CurrencyShopItemFrame currencyShopItemFrame = null;
					// The frame class follows the channel: the currency form uses the base frame
					// and other types use the location variant.
					currencyShopItemFrame = ((Type != FormType.CurrencyForm) ? new LocationCurrencyShopItemFrame(formManager, localizationManager, config, inAppPurchasing) : new CurrencyShopItemFrame(formManager, localizationManager, config, inAppPurchasing));
					currencyShopItemFrame.SetItemFrame(Panel.Transform);
					currencyShopItemFrame.Data = array[num];
					bool flag2 = true;
					if (array[num].DiamondPrice > 0)
					{
						flag2 = (array[num].DiamondPrice <= formManager.Gem);
					}
					else if (array[num].GoldPrice > 0)
					{
						flag2 = (array[num].GoldPrice <= formManager.Gold);
					}
					else
					{
						flag2 = true;
					}
					currencyShopItemFrame.Active = flag2;
					// The buy handler is attached only when a frame is created, so reused frames
					// keep their single subscription.
					currencyShopItemFrame.OnBuy += OnBuyItem;
					currencyShopItemFrame.Enable();
					frames.Add(currencyShopItemFrame);
				}
				// Surplus pooled frames from a longer earlier list are hidden.
				for (int i = num; i < frames.Count; i++)
				{
					frames[i].Disable();
				}
			}
		}
	}

	protected void OnBuyItem(int id, bool isGold, GuiControl sign, bool isUpgradeAvailable)
	{
		if (networkManager != null)
		{
			if (Type == FormType.CurrencyForm)
			{
				networkManager.Lobby.OnBuyItemRequest(id, isGold);
			}
			else
			{
				networkManager.Client.OnBuyItemRequest(id, isGold, true, false, true);
			}
		}
	}

	public override void Show()
	{
		GetShopItems();
		if (gameAnalytics != null)
		{
			// The analytics event records which currency tab was opened, using GetCurrencyType's
			// code.
			gameAnalytics.SendEvent("ShopOpen", new Dictionary<string, string>
			{
				{
					"currencyTypeId",
					GetCurrencyType((CurrencyShopType)currentFilterId).ToString()
				}
			});
		}
		base.Show();
	}

	private static int GetCurrencyType(CurrencyShopType type)
	{
		// Gold maps to 1, Emerald to 2 and any other value to 0.
		switch (type)
		{
		case CurrencyShopType.Gold:
			return 1;
		case CurrencyShopType.Emerald:
			return 2;
		default:
			return 0;
		}
	}

	public override void Dispose()
	{
		if (Type == FormType.CurrencyForm)
		{
			networkManager.Lobby.OnShopItemsAnswer -= AddFrames;
		}
		else
		{
			networkManager.Client.OnShopItemsAnswer -= AddFrames;
		}
		base.Dispose();
	}
}
