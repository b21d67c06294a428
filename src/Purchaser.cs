/*
 * Handles in-app purchases and rewarded video ads. OnStart subscribes to billing and AdMob events
 * and requests the product list built from GameSettings.Products keys. It also polls ad
 * availability every 10 seconds to show a coin and preload an ad. A purchased transaction is sent
 * to the server receipt check, whose reply completes the transaction's verification. AdMob
 * handlers only set flags, which OnUpdate turns into HandleAdsResult. A finished ad asks the
 * server for a gold reward.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using VoxelBusters.NativePlugins;
using GoogleMobileAds.Api;
using UnityEngine.Advertisements;

public class Purchaser : MonoBehaviour, IAwakeable, IUpdateable {
    public ProductPanel productPrefab;
    public Transform productsGrid;
    public Transform silverGrid;
    public Transform crystalGrid;
    public GameObject coin;
    public AudioClip counSound;

    /// <summary>
    /// False, so every Unity Ads branch is skipped and only AdMob ads are loaded and shown.
    /// </summary>
    bool useUnityAds = false;
    /// <summary>
    /// Set when a load request goes out and cleared on failure, reward or close, so CheckAd keeps
    /// at most one request pending.
    /// </summary>
    bool loadingAd;
    /// <summary>
    /// Both flags are set by AdMob event handlers and read and cleared in OnUpdate.
    /// </summary>
    bool rewarded;
    bool closed;

    /// <summary>
    /// Static so the static BuyProduct can find products; InitializePurchasing replaces it on each
    /// call.
    /// </summary>
    static List<BillingProduct> products;
    /// <summary>
    /// Carries the transaction from OnDidFinishTransaction to CheckReceiptCallback; a newer
    /// transaction overwrites it.
    /// </summary>
    static BillingTransaction currentTransaction;
    static Action<JsonData> dv;

    public void OnAwake(){
    }

    public void OnStart(){
        Billing.DidFinishRequestForBillingProductsEvent += OnDidFinishProductsRequest;
        Billing.DidFinishProductPurchaseEvent += OnDidFinishTransaction;
        RewardBasedVideoAd.Instance.OnAdLoaded += OnAdMobLoaded;
        RewardBasedVideoAd.Instance.OnAdFailedToLoad += OnAdMobFailed;
        RewardBasedVideoAd.Instance.OnAdRewarded += OnAdMobRewarded;
        RewardBasedVideoAd.Instance.OnAdClosed += OnAdMobClosed;
        InitializePurchasing();

        if (useUnityAds && !Advertisement.isInitialized)
            Advertisement.Initialize(GameSettings.AdsAndroidId);

        // The first check runs 3 seconds after start, then one every 10 seconds, called by method
        // name.
        InvokeRepeating("CheckAd", 3, 10);
    }

    void OnEnable() {
    }

    /// <summary>
    /// Removes exactly the handlers added in OnStart, so the static and singleton events stop
    /// calling into this destroyed component.
    /// </summary>
    void OnDestroy() {
        Billing.DidFinishRequestForBillingProductsEvent -= OnDidFinishProductsRequest;
        Billing.DidFinishProductPurchaseEvent -= OnDidFinishTransaction;
        RewardBasedVideoAd.Instance.OnAdLoaded -= OnAdMobLoaded;
        RewardBasedVideoAd.Instance.OnAdFailedToLoad -= OnAdMobFailed;
        RewardBasedVideoAd.Instance.OnAdRewarded -= OnAdMobRewarded;
        RewardBasedVideoAd.Instance.OnAdClosed -= OnAdMobClosed;
    }

    void InitializePurchasing() {
        productsGrid.RemoveChildren();
        products = new List<BillingProduct>();

            foreach (string key in GameSettings.Products.Keys) {
                // Store ids are the app identifier, a dot, then the settings key. For example,
                // identifier "a.b" with key "gold100" gives "a.b.gold100", used for editor,
                // Android and iOS alike.
                string id = Application.identifier + "." + key;
                products.Add(BillingProduct.Create(id, true, PlatformID.Editor(id), PlatformID.Android(id), PlatformID.IOS(id)));
            }
            NPBinding.Billing.RequestForBillingProducts(products.ToArray());
    }

    static bool IsInitialized() {
        return NPBinding.Billing.IsAvailable();
    }

    /// <summary>
    /// Matches the full store id. On a match the loading indicator stays on until
    /// OnDidFinishTransaction hides it. Otherwise a no_product message replaces it.
    /// </summary>
    public static void BuyProduct(string productId) {
        try {
            if (IsInitialized()) {
                Gui.Loading(true, "loading");
                foreach (BillingProduct product in products) {
                    if (product.ProductIdentifier == productId) {
                        NPBinding.Billing.BuyProduct(product);
                        return;
                    }
                }
                ConfirmPanel.Show(Localization.Get("no_product"));
                Gui.Loading(false, "loading");
            } else
                ConfirmPanel.Show(Localization.Get("iap_not_initialized"));
        } catch (Exception e) {
            Debug.LogError("BuyProductID: FAIL. Exception during purchase. " + e);
        }
    }

    void OnDidFinishProductsRequest(BillingProduct[] _regProductsList, string _error) {
        // On a request error, panels are still built from GameSettings alone, without a store
        // price. The exception is thrown only after that.
        if (_error != null) {
            foreach (string key in GameSettings.Products.Keys) {
                string id = Application.identifier + "." + key;
                // Grid is chosen by key prefix: "gold" goes to productsGrid, "silver" to
                // silverGrid, and anything else to crystalGrid.
                ProductPanel panel = CWUtils.Instantiate(productPrefab, key.StartsWith("gold") ? productsGrid : key.StartsWith("silver") ? silverGrid : crystalGrid, true, true, true);
                panel.Init(id, GameSettings.Products[key]);
            }
            throw new Exception("OnDidFinishProductsRequest Error " + _error);
        } else {
            foreach (BillingProduct product in _regProductsList) {
                // Strips the identifier prefix back to the settings key, so "a.b.silver5" becomes
                // "silver5", which is then looked up in GameSettings.Products.
                string productKey = product.ProductIdentifier.Replace(Application.identifier + ".", string.Empty);
                ProductPanel panel = CWUtils.Instantiate(productPrefab, productKey.StartsWith("gold") ? productsGrid : productKey.StartsWith("silver") ? silverGrid : crystalGrid, true, true, true);
                panel.Init(product.ProductIdentifier, product.LocalizedPrice, GameSettings.Products[productKey]);
            }
        }
    }

    void OnDidFinishTransaction(BillingTransaction transaction) {
        // Stored before any check, so the receipt callback can report verification for this
        // transaction.
        currentTransaction = transaction;
        Gui.Loading(false, "loading");
        if (transaction == null) {
            ConfirmPanel.Show(Localization.Get("error_purchase"));
            throw new Exception("Purchasing transaction is null");
        } else {
            // Only PURCHASED goes to the server; every other state shows error_purchase and throws
            // with the state and error.
            if (transaction.TransactionState == eBillingTransactionState.PURCHASED)
                CheckReceipt(transaction.RawPurchaseData);
            else {
                ConfirmPanel.Show(Localization.Get("error_purchase"));
                throw new Exception("TransactionState: " + transaction.TransactionState + "  Error: " + transaction.Error);
            }
        }
    }

    static void CheckReceipt(string receipt) {
        Gui.Loading(true, "shop...");
        JsonData data = new JsonData();
        data["receipt"] = receipt;
        // The store name is fixed, so every receipt is checked as a Google Play receipt.
        data["store"] = "GooglePlay"; // GooglePlay
        PHP.Request(PHPAction.CheckReceipt, data, CheckReceiptCallback);
    }

    static void CheckReceiptCallback(JsonData response) {
        // On success it reports SUCCESS and shows the message even when no transaction is pending;
        // on failure it reports FAILED with no message. Either way the pending transaction is
        // cleared.
        if (PHP.IsSuccess(response)) {
            if (currentTransaction != null) {
                currentTransaction.OnCustomVerificationFinished(eBillingTransactionVerificationState.SUCCESS);
                currentTransaction = null;
            }
            ConfirmPanel.Show(Localization.Get("purchase_success"));
        } else if (currentTransaction != null) {
            currentTransaction.OnCustomVerificationFinished(eBillingTransactionVerificationState.FAILED);
            currentTransaction = null;
        }

        Gui.Loading(false, "loading");
    }

    void CheckAd()
    {
        // True when the coin is hidden, so the sound plays only when the coin first appears, not
        // on every poll.
        var newAd = !coin.activeSelf;
        if (useUnityAds && Advertisement.IsReady("rewardedVideo"))
        {
            coin.SetActive(true);
            if (newAd)
                SoundManager.Play(counSound);
        }
        else if (RewardBasedVideoAd.Instance.IsLoaded())
        {
            coin.SetActive(true);
            if (newAd)
                SoundManager.Play(counSound);
        }
        else if (!loadingAd)
        {
            loadingAd = true;
            AdRequest request = new AdRequest.Builder()
                .Build();
            RewardBasedVideoAd.Instance.LoadAd(request, GameSettings.GoogleAdMobAndroidId);
        }
    }

    void OnAdMobFailed(object sender, EventArgs e)
    {
        loadingAd = false;
    }

    /// <summary>
    /// Loading leaves loadingAd set; CheckAd's IsLoaded branch comes first, so no new request is
    /// made.
    /// </summary>
    void OnAdMobLoaded(object sender, EventArgs e) {
    }

    void OnAdMobRewarded(object sender, Reward e)
    {
        rewarded = true;
        loadingAd = false;
    }

    void OnAdMobClosed(object sender, EventArgs e)
    {
        loadingAd = false;
        closed = true;
    }

    public void OnUpdate() {
        // If reward and close are both seen in the same frame, reward wins and the close is
        // dropped, giving Finished only.
        if (rewarded)
        {
            rewarded = false;
            closed = false;
            HandleAdsResult(ShowResult.Finished);
        }
        else if (closed)
        {
            closed = false;
            HandleAdsResult(ShowResult.Skipped);
        }
    }

    public void ShowAdForGold()
    {
        // Inside a Photon room the player must confirm first; AdAfterBid then cancels the match
        // before showing the ad.
        if (PhotonNetwork.room == null)
        	Core.Coroutine(CheckForAds());
        else
        	ConfirmPanel.Show(Localization.Get("ads_while_bid"), AdAfterBid);
    }

    void AdAfterBid(bool confirmed) {
    	if (confirmed && BattlesList.self) {
			BattlesList.self.CancelMatch();
			Core.Coroutine(CheckForAds());
    	}
    }

    IEnumerator CheckForAds()
    {
        Gui.Loading(true, "loading");

        // Polls once a second: seconds rises before each wait and the loop breaks after seconds
        // passes 10, so at most 11 one-second waits.
        int seconds = 0;
        if (useUnityAds)
        {
            while (!Advertisement.IsReady("rewardedVideo") && !RewardBasedVideoAd.Instance.IsLoaded())
            {
                seconds++;
                yield return new WaitForSeconds(1);
                if (seconds > 10)
                    break;
            }
        }
        else
        {
            while (!RewardBasedVideoAd.Instance.IsLoaded())
            {
                seconds++;
                yield return new WaitForSeconds(1);
                if (seconds > 10)
                    break;
            }
        }

        // Hidden before showing; CheckAd shows it again once another ad loads.
        coin.SetActive(false);
        if (useUnityAds && Advertisement.IsReady("rewardedVideo"))
        {
            ShowOptions options = new ShowOptions();
            // Unity Ads reports its result through this callback directly, while the AdMob path
            // goes through events and OnUpdate.
            options.resultCallback = HandleAdsResult;
            Advertisement.Show("rewardedVideo", options);
        }
        else if (RewardBasedVideoAd.Instance.IsLoaded())
        {
            RewardBasedVideoAd.Instance.Show();
        }
        else
            ConfirmPanel.Show(Localization.Get("ad_result_not_ready"));

        // Hidden right after the ad is started, not when it ends.
        Gui.Loading(false, "loading");
        yield break;
    }

    void HandleAdsResult(ShowResult result)
    {
        switch (result)
        {
            // Only a finished ad asks the server for gold; the loading indicator stays on until
            // RewardForAdsCallback.
            case ShowResult.Finished:
                Gui.Loading(true, "loading");
                JsonData data = new JsonData();
                data["gold"] = true;
                PHP.Request(PHPAction.RewardForAds, data, RewardForAdsCallback);
                break;
            case ShowResult.Skipped:
                ConfirmPanel.Show(Localization.Get("ad_result_skipped"));
                break;
            case ShowResult.Failed:
                ConfirmPanel.Show(Localization.Get("ad_result_failed"));
                break;
        }
    }

    void RewardForAdsCallback(JsonData responce)
    {
        // Calls PHP.IsSuccess on the reply but ignores its return value, then hides the loading
        // indicator.
        PHP.IsSuccess(responce);
        Gui.Loading(false, "loading");
    }
}
