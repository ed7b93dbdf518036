// Stand-in for the Google Mobile Ads plug-in, not the plug-in: no ad network is reached. It prints
// what an ad does and raises the events that the game listens to. An interstitial loads at once and
// is used up by Show; a banner shows once loaded.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static void SetiOSAppPauseOnBackground(bool pause) { }
        public static void Initialize(string appId) => Debug.Log("[Ads] Initialize " + appId);
    }

    public class AdRequest
    {
        public class Builder
        {
            /// <summary>
            /// The builder ignores every setting, where the plug-in records test devices, keywords
            /// and the child-directed tag in the request.
            /// </summary>
            public Builder AddTestDevice(string deviceId) => this;
            public Builder AddKeyword(string keyword) => this;
            public Builder TagForChildDirectedTreatment(bool tagForChildDirectedTreatment) => this;
            public AdRequest Build() => new AdRequest();
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message;
    }

    public class AdSize
    {
        public static readonly AdSize SmartBanner = new AdSize();
    }

    public enum AdPosition { Bottom }

    public class Ad
    {
        public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdClosed, OnAdLeavingApplication;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        protected readonly string unit;
        protected bool loaded;

        protected Ad(string unit) { this.unit = unit; }

        public virtual void LoadAd(AdRequest request)
        {
            loaded = true;
            Debug.Log("[Ads] " + unit + " loaded");
            OnAdLoaded?.Invoke(this, EventArgs.Empty);
        }

        protected void Open()
        {
            Debug.Log("[Ads] " + unit + " shown");
            OnAdOpening?.Invoke(this, EventArgs.Empty);
        }

        protected void Close() => OnAdClosed?.Invoke(this, EventArgs.Empty);
    }

    public class InterstitialAd : Ad
    {
        public InterstitialAd(string adUnitId) : base("Interstitial " + adUnitId) { }
        public bool IsLoaded() => loaded;
        public void Destroy() => loaded = false;

        public void Show()
        {
            loaded = false;
            Open();
            // Closes straight after opening, where a real interstitial stays up until the user
            // dismisses it.
            Close();
        }
    }

    public class BannerView : Ad
    {
        public BannerView(string adUnitId, AdSize adSize, AdPosition position) : base("Banner " + adUnitId) { }

        public override void LoadAd(AdRequest request)
        {
            base.LoadAd(request);
            Show();
        }

        public void Show() => Open();
        public void Hide() => Debug.Log("[Ads] " + unit + " hidden");
    }
}
