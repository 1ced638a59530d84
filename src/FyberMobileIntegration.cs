/*
 * Drives the SponsorPay plugin for rewarded video, offer wall and interstitial ads. Start attaches
 * handlers to the plugin's events, and Initialize resets the plugin parameters and starts the
 * plugin with the app id and the player's login id. Each Display method starts one kind of request
 * only when showOffer is clear, then sets it, so only one offer is in progress at a time. The
 * plugin callbacks clear the flag when no offer exists, an error occurs, an ad closes or a result
 * arrives. A finished video or offer wall triggers a coin request, and the currency reply is only
 * logged.
 */
using SponsorPay;
using System.Collections.Generic;
using UnityEngine;

class FyberMobileIntegration : IFyberIntegration
{
  private const string appId = "YOUR_FYBER_APP_ID";
  private const string securityToken = "YOUR_FYBER_SECURITY_TOKEN";
  private ClientTransportManager transport;
  	
	/// <summary>
	/// True while an offer, video or interstitial request is in progress. The Display methods do
	/// nothing while it is set, and the SDK callbacks clear it.
	/// </summary>
	private bool showOffer = false;

  public FyberMobileIntegration(ILogger logger, ClientTransportManager transport)
    : base(logger)
  {
    this.transport = transport;
  }

  public override void Start()
  {
    base.Start();
    // Handlers are attached here, so Start should run before Initialize for SDK responses to reach
    // this class.
    Subscribe();
  }

	private void Subscribe()
	{
		SponsorPayPlugin plugin = SponsorPayPluginMonoBehaviour.PluginInstance;
    
    plugin.OnNativeExceptionReceived += OnNativeExceptionReceivedFromSDK;
    plugin.OnBrandEngageRequestResponseReceived += OnSPBrandEngageResponseReceived;
    
    plugin.OnBrandEngageRequestErrorReceived += OnSPBrandEngageErrorReceived;
    plugin.OnBrandEngageResultReceived += OnMBEResultReceived;
    // Video and offer wall results share one handler, which clears showOffer for both.
    plugin.OnOfferWallResultReceived += OnMBEResultReceived;
    plugin.OnSuccessfulCurrencyRequestReceived += OnSuccessfulCurrencyRequestReceived;
    plugin.OnDeltaOfCoinsRequestFailed += OnSPDeltaOfCoinsRequestFailed;
    
    plugin.OnInterstitialRequestResponseReceived += OnSPInterstitialResponseReceived;
    plugin.OnInterstitialRequestErrorReceived += OnSPInterstitialErrorReceived;
    plugin.OnInterstitialStatusCloseReceived += OnSPInterstitialStatusCloseReceived;
    plugin.OnInterstitialStatusErrorReceived += OnSPInterstitialStatusErrorReceived;
	}

  public override void Initialize(string loginId)
  {
    this.loginId = loginId;
    SponsorPayPlugin plugin = SponsorPayPluginMonoBehaviour.PluginInstance;
    ILogger.Instance.Send("Fyber ~ Start: appId = " + appId + ", userId = " + loginId);
    {
      // Clearing first keeps parameters from an earlier Initialize from carrying over.
      plugin.RemoveAllParameters();
      Dictionary<string, string> parameters = new Dictionary<string, string>();
      // pub0 and pub1 carry the app id and the login id as extra parameters.
      parameters.Add("pub0", appId);
      parameters.Add("pub1", loginId);
      plugin.AddParameters(parameters);
    }
    plugin.Start(appId, loginId, securityToken);
  }

  private void OnNativeExceptionReceivedFromSDK(string message)
  {
    ILogger.Instance.Send("Fyber ~ OnNativeExceptionReceivedFromSDK: " + message, ErrorLevel.error);
  }

  private void OnSPBrandEngageResponseReceived(bool offersAvailable)
  {
    ILogger.Instance.Send("Fyber ~ OnSPBrandEngageResponseReceived: offersAvailable = " + offersAvailable);
    // When offers exist the video starts and showOffer stays set until OnMBEResultReceived.
    // Otherwise the flag is cleared so another request can be made.
    if (offersAvailable)
    {
      SponsorPayPlugin plugin = SponsorPayPluginMonoBehaviour.PluginInstance;
      plugin.StartBrandEngage();
    }
    else
      showOffer = false;
  }

  private void OnSPBrandEngageErrorReceived(string message)
  {
    ILogger.Instance.Send("Fyber ~ OnSPBrandEngageResponseReceived: " + message, ErrorLevel.error);
    showOffer = false;
  }

  public void OnMBEResultReceived(string message)
  {
    ILogger.Instance.Send("Fyber ~ OnMBEResultReceived: " + message);
		
		showOffer = false;
		
    // Result was OK / CLOSE_FINISHED.
    if (string.Compare(message, "CLOSE_FINISHED") == 0)
    {
      SponsorPayPlugin plugin = SponsorPayPluginMonoBehaviour.PluginInstance;
      // This only starts a currency request; the reply is logged in
      // OnSuccessfulCurrencyRequestReceived or OnSPDeltaOfCoinsRequestFailed.
      plugin.RequestNewCoins();
    }
  }

  public void OnSuccessfulCurrencyRequestReceived(SuccessfulCurrencyResponse response)
  {
    ILogger.Instance.Send("Fyber ~ OnSuccessfulCurrencyRequestReceived: CurrencyId = " + response.CurrencyId + ", CurrencyName = " + response.CurrencyName + ", DeltaOfCoins = " + response.DeltaOfCoins + ", LatestTransactionId = " + response.LatestTransactionId + ", State = " + transport.CurrentState);
  }

  public void OnSPDeltaOfCoinsRequestFailed(RequestError error)
  {
    ILogger.Instance.Send("Fyber ~ OnSPDeltaOfCoinsRequestFailed: " + error.Message);
  }

  public override void DisplayVideoOffer()
  {
    // The logged value is true when a request will actually be made.
    ILogger.Instance.Send("Fyber ~ DisplayVideoOffer = " + (!showOffer).ToString());

    if (!showOffer)
    {
      SponsorPayPlugin plugin = SponsorPayPluginMonoBehaviour.PluginInstance;
      plugin.RequestBrandEngageOffers((string)null, false);
			showOffer = true;
    }
  }

  public override void DisplayOffer()
  {
    ILogger.Instance.Send("Fyber ~ DisplayOffer = " + (!showOffer).ToString());
    if (!showOffer)
    {
      SponsorPayPlugin plugin = SponsorPayPluginMonoBehaviour.PluginInstance;
      plugin.LaunchOfferWall((string)null);
      showOffer = true;
    }
  }

  public override void DisplayInterstitial()
  {
    ILogger.Instance.Send("Fyber ~ DisplayInterstitial = " + (!showOffer).ToString());
    if (!showOffer)
    {
      SponsorPayPlugin plugin = SponsorPayPluginMonoBehaviour.PluginInstance;
      plugin.RequestInterstitialAds();
			showOffer = true;
    }
  }

  public void OnSPInterstitialResponseReceived(bool adsAvailable)
  {
    ILogger.Instance.Send("Fyber ~ OnSPInterstitialResponseReceived: adsAvailable = " + adsAvailable);
    if (adsAvailable)
    {
      SponsorPayPlugin plugin = SponsorPayPluginMonoBehaviour.PluginInstance;
      // showOffer stays set until a close or status error callback arrives.
      plugin.ShowInterstitialAd();
    }
    else
    	showOffer = false;	
  }

  public void OnSPInterstitialErrorReceived(string errorMessage)
  {
    ILogger.Instance.Send("Fyber ~ OnSPInterstitialErrorReceived: " + errorMessage, ErrorLevel.error);
		showOffer = false;
  }

  public void OnSPInterstitialStatusCloseReceived(string closeReason)
  {
    ILogger.Instance.Send("Fyber ~ OnSPInterstitialStatusCloseReceived: " + closeReason);
		showOffer = false;
  }

  public void OnSPInterstitialStatusErrorReceived(string errorMessage)
  {
    ILogger.Instance.Send("Fyber ~ OnSPInterstitialStatusErrorReceived: " + errorMessage, ErrorLevel.error);
    showOffer = false;
  }
}
