#define USE_OPEN_IAB
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

#if USE_OPEN_IAB
using OnePF;
#endif

internal class AndroidInAppPurchaseManager : IInAppPurchaseManager
{
    private FormManager formManager;
    private NetworkManager networkManager;
    private ClientTransportManager transport;
    private AndroidPayWebRequest webRequest;
#if USE_OPEN_IAB
    private Inventory _inventory;
#endif
    private List<string> skuData = new List<string>();
    public AndroidInAppPurchaseManager(FormManager formManager, NetworkManager networkManager, ClientTransportManager transport, AndroidPayWebRequest webRequest)
        : base()
    {
        this.formManager = formManager;
        this.networkManager = networkManager;
        this.transport = transport;
        this.webRequest = webRequest;
    }
    public override void Start()
    {
        base.Start();

#if USE_OPEN_IAB
        OpenIABEventManager.billingSupportedEvent += OnBillingSupportedEvent;
        OpenIABEventManager.billingNotSupportedEvent += OnBillingNotSupportedEvent;
        OpenIABEventManager.queryInventorySucceededEvent += OnQueryInventorySucceededEvent;
        OpenIABEventManager.queryInventoryFailedEvent += OnQueryInventoryFailedEvent;
        OpenIABEventManager.purchaseSucceededEvent += OnPurchaseSucceededEvent;
        OpenIABEventManager.purchaseFailedEvent += OnPurchaseFailedEvent;
        OpenIABEventManager.consumePurchaseSucceededEvent += OnConsumeSucceededEvent;
        OpenIABEventManager.consumePurchaseFailedEvent += OnConsumeFailedEvent;
#endif

        networkManager.Lobby.OnProductListResponse += OnProductListResponse;
        webRequest.OnRequest += InAppPurchaseCompleted;
    }
#if USE_OPEN_IAB
    private void OnConsumeFailedEvent(string obj)
    {
        ILogger.Instance.Send("InApp ~ OnConsumeFailedEvent: obj = " + obj, ErrorLevel.error);
    }

    private void OnConsumeSucceededEvent(Purchase obj)
    {
        ILogger.Instance.Send("InApp ~ OnConsumeSucceededEvent: obj.OriginalJson = " + obj.OriginalJson);
    }

    private void OnPurchaseFailedEvent(int arg1, string arg2)
    {
        ILogger.Instance.Send("InApp ~ OnPurchaseFailedEvent: arg1 = " + arg1 + ", arg2 = " + arg2, ErrorLevel.error);
    }

    private void OnPurchaseSucceededEvent(Purchase obj)
    {
        ILogger.Instance.Send("InApp ~ OnPurchaseSucceededEvent: obj.OriginalJson = " + obj.OriginalJson);
        webRequest.SendRequest(obj.OriginalJson);
    }

    private void OnQueryInventoryFailedEvent(string obj)
    {
        ILogger.Instance.Send("InApp ~ OnQueryInventoryFailedEvent: obj = " + obj, ErrorLevel.error);
    }

    private void OnQueryInventorySucceededEvent(Inventory obj)
    {
        ILogger.Instance.Send("InApp ~ OnQueryInventorySucceededEvent: inventory not null = " + (obj != null));
        if (obj != null)
        {
            _inventory = obj;
            var ownedSk = _inventory.GetAllOwnedSkus();
            for (int i = 0; i < ownedSk.Count; i++)
            {
                ILogger.Instance.Send("InApp ~ owned sku = " + ownedSk[i]);
                OpenIAB.consumeProduct(_inventory.GetPurchase(ownedSk[i]));
            }
        }
    }

    private void OnBillingNotSupportedEvent(string obj)
    {
        ILogger.Instance.Send("InApp ~ OnBillingNotSupportedEvent: obj = " + obj, ErrorLevel.error);
    }

    private void OnBillingSupportedEvent()
    {
        ILogger.Instance.Send("InApp ~ OnBillingSupportedEvent");
        OpenIAB.queryInventory(skuData.ToArray());
    }

#endif

    private void OnProductListResponse(ShopItems items)
    {
        ILogger.Instance.Send("InApp ~ OnProductListResponse");
        if (skuData.Count == 0)
        {
            for (int i = 0; i < items.Items.Count; i++)
            {
                string sku = string.Format("{0}_{1}_{2}_1", items.Items[i].PointType.ToLower(), items.Items[i].PointCurrency.ToLower(), items.Items[i].PointId);
#if USE_OPEN_IAB
                OpenIAB.mapSku(sku, OpenIAB_Android.STORE_GOOGLE, sku);
#endif
                skuData.Add(sku);
            }
#if USE_OPEN_IAB
            Options options = new Options();
            options.checkInventory = false;
            options.prefferedStoreNames = new string[] { OpenIAB_Android.STORE_GOOGLE };
            options.availableStoreNames = new string[] { OpenIAB_Android.STORE_GOOGLE };
            options.verifyMode = OptionsVerifyMode.VERIFY_SKIP;
            options.storeSearchStrategy = SearchStrategy.INSTALLER_THEN_BEST_FIT;
            options.storeKeys.Add(OpenIAB_Android.STORE_GOOGLE, "YOUR_GOOGLE_PLAY_PUBLIC_KEY");
            OpenIAB.init(options);
#endif
        }
    }

    private void InAppPurchaseCompleted(string inAppData)
    {
        ILogger.Instance.Send("InApp ~ InAppPurchaseCompleted: json = " + inAppData);
#if USE_OPEN_IAB
        OpenIAB.queryInventory();
#endif
    }

    public override bool BuyFromLobby(int pointId, int pointPrice, int pointBase, int pointSumm, string pointBonus, string pointMaker, string pointCurrency, string pointName, string pointImage, string pointType, string externPoint)
    {
        Buy(pointId, pointType, pointCurrency);
        return true;
    }

    public override void BuyFromLocation(int pointId, int pointPrice, int pointBase, int pointSumm, string pointBonus, string pointMaker, string pointCurrency, string pointName, string pointImage, string pointType, string externPoint)
    {
        Buy(pointId, pointType, pointCurrency);
    }
	public override string GetPriceFormatted(int pointId, string pointType, string pointCurrency)
    {
        string sku = string.Format("{0}_{1}_{2}_1", pointType.ToLower(), pointCurrency.ToLower(), pointId);
        ILogger.Instance.Send("InApp ~ GetPriceFormatted: sku = " + sku);
#if USE_OPEN_IAB
        if (_inventory != null && _inventory.HasDetails(sku))
        {
            var skuDetails = _inventory.GetSkuDetails(sku);
            return string.Format("{0} {1}", skuDetails.PriceValue, skuDetails.CurrencyCode);
        }
#endif
        return string.Empty;
    }
    private void Buy(int pointId, string pointType, string pointCurrency)
    {
        string sku = string.Format("{0}_{1}_{2}_1", pointType.ToLower(), pointCurrency.ToLower(), pointId);
        string userPayload = string.Concat(transport.LoginData.LoginId, "::", pointId.ToString());
        ILogger.Instance.Send("InApp ~ purchase: sku = " + sku + ", payload = " + userPayload);
#if USE_OPEN_IAB
        OpenIAB.purchaseProduct(sku, userPayload);
#endif
    }

    public override void ShowCurrencyForm(string pointType)
    {
        FormManager.Instance.OpenCurrencyForm(pointType == "gold" ? CurrencyShopType.Gold : CurrencyShopType.Money);
    }
}
