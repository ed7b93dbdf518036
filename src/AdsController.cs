using System;
using GoogleMobileAds.Api;
using UnityEngine;

public class AdsController : MonoBehaviour
{
    private const string ANDROID_APP_ID = "YOUR_ANDROID_APP_ID";
    private const string ANDROID_INTERSTITIAL_ID = "YOUR_ANDROID_INTERSTITIAL_ID";
    private const string ANDROID_BANNER_ID = "111";

    private const string IOS_APP_ID = "YOUR_IOS_APP_ID";
    private const string IOS_INTERSTITIAL_ID = "YOUR_IOS_INTERSTITIAL_ID";
    private const string IOS_BANNER_ID = "111";

    private InterstitialAd interstitial;
    private BannerView bannerView;

    void Start ()
	{
		#if UNITY_ANDROID
		string appId = ANDROID_APP_ID;
		#elif UNITY_IPHONE
		string appId = IOS_APP_ID;
        #else
        string appId = ANDROID_APP_ID;
		#endif

        MobileAds.SetiOSAppPauseOnBackground(true);

        // Initialize the Google Mobile Ads SDK.
        MobileAds.Initialize(appId);

        RequestAds();
	}

    public void RequestAds()
    {
        if(Service.instance.data.ads_free == false)
        {
            RequestInterstitial();
        }
    }

    // Returns an ad request with custom ad targeting.
    private AdRequest CreateAdRequest()
    {
        return new AdRequest.Builder()
            .AddTestDevice("YOUR_TEST_DEVICE_ID")
            .AddKeyword("game")
            .TagForChildDirectedTreatment(false)
            .Build();
    }


    /*---------- INTERSTITIAL ----------*/
    public void RequestInterstitial()
    {
        #if UNITY_ANDROID
        string adUnitId = ANDROID_INTERSTITIAL_ID;
        #elif UNITY_IPHONE
        string adUnitId = IOS_INTERSTITIAL_ID;
        #else
        string adUnitId = ANDROID_INTERSTITIAL_ID;
        #endif
        
        // Clean up interstitial ad before creating a new one.
        if (interstitial != null) {
            interstitial.Destroy();
        }

        // Create an interstitial.
        interstitial = new InterstitialAd(adUnitId);

        // Register for ad events.
        interstitial.OnAdLoaded += HandleInterstitialLoaded;
        interstitial.OnAdFailedToLoad += HandleInterstitialFailedToLoad;
        interstitial.OnAdOpening += HandleInterstitialOpened;
        interstitial.OnAdClosed += HandleInterstitialClosed;
        interstitial.OnAdLeavingApplication += HandleInterstitialLeftApplication;

        // Load an interstitial ad.
        interstitial.LoadAd(CreateAdRequest());
    }
    public void ShowInterstitial()
    {
        if(interstitial.IsLoaded())
        {
            interstitial.Show();
        }
        else
        {
            Debug.Log("[MyLog] Interstitial is not ready yet");
            RequestAds();
        }
    }
        
    // Handle Interstitial receives an ad.
    public void HandleInterstitialLoaded(object sender, EventArgs args) {
        Debug.Log("HandleInterstitialLoaded event received");
    }
    public void HandleInterstitialFailedToLoad(object sender, AdFailedToLoadEventArgs args) {
        Debug.Log("HandleInterstitialFailedToLoad event received with message: " + args.Message);
    }
    public void HandleInterstitialOpened(object sender, EventArgs args) {
        Debug.Log("HandleInterstitialOpened event received");
    }
    public void HandleInterstitialClosed(object sender, EventArgs args) {
        Debug.Log("HandleInterstitialClosed event received");
    }
    public void HandleInterstitialLeftApplication(object sender, EventArgs args) {
        Debug.Log("HandleInterstitialLeftApplication event received");
    }
    /*---------------*/


    /*---------- BANNER ----------*/
    public void RequestBanner()
    {
        #if UNITY_ANDROID
        string adUnitId = ANDROID_BANNER_ID;
        #elif UNITY_IPHONE
        string adUnitId = IOS_BANNER_ID;
        #else
        string adUnitId = ANDROID_BANNER_ID;
        #endif
        
        // Create a smart banner at the bottom of the screen.
        bannerView = new BannerView(adUnitId, AdSize.SmartBanner, AdPosition.Bottom);

        bannerView.OnAdLoaded += HandleOnAdLoaded;
        bannerView.OnAdFailedToLoad += HandleOnAdFailedToLoad;
        bannerView.OnAdOpening += HandleOnAdOpened;
        bannerView.OnAdClosed += HandleOnAdClosed;
        bannerView.OnAdLeavingApplication += HandleOnAdLeavingApplication;
        
        // Load a banner ad.
        bannerView.LoadAd(CreateAdRequest());
    }
    public void SetBannerActive(bool state)
    {
        if(bannerView == null)
        {
            Debug.Log("[MyLog] bannerView = null");
            if(state) RequestBanner();
            return;
        }

        if(state)
        {
            bannerView.Show();
        }
        else
        {
            bannerView.Hide();
        }
    }

    public void HandleOnAdLoaded(object sender, EventArgs args)
	{
		Debug.Log("[MyLog] HandleOnBannerLoaded event received");
	}

	public void HandleOnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
	{
		Debug.Log("[MyLog] HandleOnBannerFailedToLoad event received with message: " + args.Message);
	}

	public void HandleOnAdOpened(object sender, EventArgs args)
	{
		Debug.Log("[MyLog] HandleOnBannerOpened event received");
	}
	
	public void HandleOnAdClosed(object sender, EventArgs args)
	{
        Debug.Log("[MyLog] HandleOnBannerClosed event received");
    }

    public void HandleOnAdLeavingApplication(object sender, EventArgs args)
	{
        Debug.Log("[MyLog] HandleOnBannerLeavingApplication event received");
    }
    /*----------------*/

}
