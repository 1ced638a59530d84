// Stand-in for OpenIAB (OnePF in-app billing for Unity): no store is reachable here, so billing answers unpaid and no purchase succeeds.
using System;
using System.Collections.Generic;

namespace OnePF
{
	/// <summary>
	/// Mirrors OpenIAB's API, but every billing call raises its failure event at once, before the
	/// call returns, whereas the plugin answers later once the store replies. The success events,
	/// billingSupportedEvent among them, are never raised. The options and sku mapping are kept
	/// only to name the store sku in the purchase failure message.
	/// </summary>
	public enum OptionsVerifyMode
	{
		VERIFY_SKIP
	}

	public enum SearchStrategy
	{
		INSTALLER_THEN_BEST_FIT
	}

	public static class OpenIAB_Android
	{
		public const string STORE_GOOGLE = "com.google.play";
	}

	public class Options
	{
		public bool checkInventory;
		public string[] prefferedStoreNames = new string[0];
		public string[] availableStoreNames = new string[0];
		public OptionsVerifyMode verifyMode;
		public SearchStrategy storeSearchStrategy;
		public Dictionary<string, string> storeKeys = new Dictionary<string, string>();
	}

	public class SkuDetails
	{
		public SkuDetails(string sku, string priceValue, string currencyCode)
		{
			Sku = sku;
			PriceValue = priceValue;
			CurrencyCode = currencyCode;
		}

		public string Sku { get; private set; }
		public string PriceValue { get; private set; }
		public string CurrencyCode { get; private set; }
	}

	public class Purchase
	{
		public Purchase(string sku, string originalJson)
		{
			Sku = sku;
			OriginalJson = originalJson;
		}

		public string Sku { get; private set; }
		public string OriginalJson { get; private set; }
	}

	/// <summary>The owned purchases and the known product details, by sku.</summary>
	public class Inventory
	{
		private readonly Dictionary<string, Purchase> purchases = new Dictionary<string, Purchase>();
		private readonly Dictionary<string, SkuDetails> details = new Dictionary<string, SkuDetails>();

		public Inventory(IEnumerable<Purchase> purchases, IEnumerable<SkuDetails> details)
		{
			foreach (Purchase p in purchases)
				this.purchases[p.Sku] = p;
			foreach (SkuDetails d in details)
				this.details[d.Sku] = d;
		}

		public List<string> GetAllOwnedSkus()
		{
			return new List<string>(purchases.Keys);
		}

		public Purchase GetPurchase(string sku)
		{
			Purchase p;
			return purchases.TryGetValue(sku, out p) ? p : null;
		}

		public bool HasDetails(string sku)
		{
			return details.ContainsKey(sku);
		}

		public SkuDetails GetSkuDetails(string sku)
		{
			SkuDetails d;
			return details.TryGetValue(sku, out d) ? d : null;
		}
	}

	public static class OpenIABEventManager
	{
		public static event Action billingSupportedEvent;
		public static event Action<string> billingNotSupportedEvent;
		public static event Action<Inventory> queryInventorySucceededEvent;
		public static event Action<string> queryInventoryFailedEvent;
		public static event Action<Purchase> purchaseSucceededEvent;
		public static event Action<int, string> purchaseFailedEvent;
		public static event Action<Purchase> consumePurchaseSucceededEvent;
		public static event Action<string> consumePurchaseFailedEvent;

		internal static void RaiseBillingNotSupported(string error)
		{
			if (billingNotSupportedEvent != null)
				billingNotSupportedEvent(error);
		}

		internal static void RaiseQueryInventoryFailed(string error)
		{
			if (queryInventoryFailedEvent != null)
				queryInventoryFailedEvent(error);
		}

		internal static void RaisePurchaseFailed(int code, string error)
		{
			if (purchaseFailedEvent != null)
				purchaseFailedEvent(code, error);
		}

		internal static void RaiseConsumePurchaseFailed(string error)
		{
			if (consumePurchaseFailedEvent != null)
				consumePurchaseFailedEvent(error);
		}
	}

	/// <summary>
	/// Keeps the sku mapping and the options it is given. No billing service answers here: init
	/// reports billing as not supported, and inventory queries, purchases and consumes fail.
	/// </summary>
	public static class OpenIAB
	{
		/// <summary>Google Play's response code for "billing unavailable".</summary>
		private const int BillingUnavailable = 3;
		private const string Unavailable = "Billing service is not available";

		private static readonly Dictionary<string, Dictionary<string, string>> skuMap = new Dictionary<string, Dictionary<string, string>>();
		private static Options options;

		/// <summary>Maps the app's sku to the sku that the named store uses.</summary>
		public static void mapSku(string sku, string storeName, string storeSku)
		{
			Dictionary<string, string> storeSkus;
			if (!skuMap.TryGetValue(storeName, out storeSkus))
			{
				storeSkus = new Dictionary<string, string>();
				skuMap.Add(storeName, storeSkus);
			}
			storeSkus[sku] = storeSku;
		}

		public static void init(Options initOptions)
		{
			options = initOptions;
			OpenIABEventManager.RaiseBillingNotSupported(Unavailable);
		}

		public static void queryInventory()
		{
			OpenIABEventManager.RaiseQueryInventoryFailed(Unavailable);
		}

		public static void queryInventory(string[] skus)
		{
			OpenIABEventManager.RaiseQueryInventoryFailed(Unavailable);
		}

		public static void purchaseProduct(string sku, string developerPayload)
		{
			OpenIABEventManager.RaisePurchaseFailed(BillingUnavailable, Unavailable + ": " + StoreSku(sku));
		}

		/// <summary>The sku under which the first preferred store knows the app's sku.</summary>
		private static string StoreSku(string sku)
		{
			Dictionary<string, string> storeSkus;
			string storeSku;
			if (options != null && options.prefferedStoreNames.Length > 0
				&& skuMap.TryGetValue(options.prefferedStoreNames[0], out storeSkus)
				&& storeSkus.TryGetValue(sku, out storeSku))
				return storeSku;
			return sku;
		}

		public static void consumeProduct(Purchase purchase)
		{
			OpenIABEventManager.RaiseConsumePurchaseFailed(Unavailable);
		}
	}
}
