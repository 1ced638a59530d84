// Stand-in for the SponsorPay (Fyber) Unity plugin: no ad network is reachable here, so no video, offer wall or interstitial is ever available.
using System;
using System.Collections.Generic;

namespace SponsorPay
{
	public class SuccessfulCurrencyResponse
	{
		public string CurrencyId { get; set; }
		public string CurrencyName { get; set; }
		public double DeltaOfCoins { get; set; }
		public string LatestTransactionId { get; set; }
	}

	public class RequestError
	{
		public RequestError(string message)
		{
			Message = message;
		}

		public string Message { get; private set; }
	}

	/// <summary>
	/// Keeps the credentials and custom parameters it is given. Every request is answered with
	/// "nothing available" or an error, at the end of the frame (after the caller has done its own
	/// bookkeeping), as the SDK answers later.
	/// </summary>
	public class SponsorPayPlugin
	{
		private const string NotAvailable = "No offers available";

		private readonly Dictionary<string, string> parameters = new Dictionary<string, string>();
		private string appId;
		private string userId;

		public event Action<string> OnNativeExceptionReceived;
		public event Action<bool> OnBrandEngageRequestResponseReceived;
		public event Action<string> OnBrandEngageRequestErrorReceived;
		public event Action<string> OnBrandEngageResultReceived;
		public event Action<string> OnOfferWallResultReceived;
		public event Action<SuccessfulCurrencyResponse> OnSuccessfulCurrencyRequestReceived;
		public event Action<RequestError> OnDeltaOfCoinsRequestFailed;
		public event Action<bool> OnInterstitialRequestResponseReceived;
		public event Action<string> OnInterstitialRequestErrorReceived;
		public event Action<string> OnInterstitialStatusCloseReceived;
		public event Action<string> OnInterstitialStatusErrorReceived;

		public void RemoveAllParameters()
		{
			parameters.Clear();
		}

		public void AddParameters(Dictionary<string, string> newParameters)
		{
			foreach (KeyValuePair<string, string> p in newParameters)
				parameters[p.Key] = p.Value;
		}

		public void Start(string appId, string userId, string securityToken)
		{
			this.appId = appId;
			this.userId = userId;
		}

		/// <summary>Answers that no video is available.</summary>
		public void RequestBrandEngageOffers(string currencyName, bool queryVCS)
		{
			if (!Started())
				return;
			if (OnBrandEngageRequestResponseReceived != null)
				UnityEngine.PlayerLoop.AtEndOfFrame(() => OnBrandEngageRequestResponseReceived(false));
		}

		public void StartBrandEngage()
		{
			if (OnBrandEngageResultReceived != null)
				OnBrandEngageResultReceived("ERROR");
		}

		public void LaunchOfferWall(string currencyName)
		{
			if (!Started())
				return;
			if (OnOfferWallResultReceived != null)
				UnityEngine.PlayerLoop.AtEndOfFrame(() => OnOfferWallResultReceived("ERROR"));
		}

		public void RequestNewCoins()
		{
			if (OnDeltaOfCoinsRequestFailed != null)
				OnDeltaOfCoinsRequestFailed(new RequestError(NotAvailable));
		}

		/// <summary>Answers that no interstitial is available.</summary>
		public void RequestInterstitialAds()
		{
			if (!Started())
				return;
			if (OnInterstitialRequestResponseReceived != null)
				UnityEngine.PlayerLoop.AtEndOfFrame(() => OnInterstitialRequestResponseReceived(false));
		}

		public void ShowInterstitialAd()
		{
			if (OnInterstitialStatusErrorReceived != null)
				OnInterstitialStatusErrorReceived(NotAvailable);
		}

		/// <summary>A request before Start is refused through OnNativeExceptionReceived.</summary>
		private bool Started()
		{
			if (appId != null && userId != null)
				return true;
			if (OnNativeExceptionReceived != null)
				OnNativeExceptionReceived("SponsorPay plugin used before Start");
			return false;
		}
	}

	/// <summary>Holds the one plugin instance.</summary>
	public class SponsorPayPluginMonoBehaviour : UnityEngine.MonoBehaviour
	{
		private static readonly SponsorPayPlugin pluginInstance = new SponsorPayPlugin();

		public static SponsorPayPlugin PluginInstance { get { return pluginInstance; } }
	}
}
