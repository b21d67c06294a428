/*
 * A platform client for a native express ad view. It creates the view, loads a request into it,
 * and shows, hides and destroys it. It reports lifecycle changes through its five events.
 */
using System;
using GoogleMobileAds.Api;

namespace GoogleMobileAds.Common {
    internal interface INativeExpressAdClient {
        event EventHandler<EventArgs> OnAdLoaded;
        event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        event EventHandler<EventArgs> OnAdOpening;
        event EventHandler<EventArgs> OnAdClosed;
        event EventHandler<EventArgs> OnAdLeavingApplication;

        /// <summary>
        /// The two overloads place the view either at a preset AdPosition or at explicit x and y
        /// coordinates.
        /// </summary>
        void CreateNativeExpressAdView(string adUnitId, AdSize adSize,
                AdPosition position);
        void CreateNativeExpressAdView(string adUnitId, AdSize adSize,
                int x, int y);

        void LoadAd(AdRequest request);
        void ShowNativeExpressAdView();
        void HideNativeExpressAdView();
        void DestroyNativeExpressAdView();
    }
}
