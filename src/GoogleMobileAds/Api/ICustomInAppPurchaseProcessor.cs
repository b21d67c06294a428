/*
 * Receives each in-app purchase that custom code is to handle.
 */
namespace GoogleMobileAds.Api {
    public interface ICustomInAppPurchaseProcessor {
        void ProcessInAppPurchase(ICustomInAppPurchase purchase);
    }
}
