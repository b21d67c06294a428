/*
 * The result of a completed purchase, identified by product id and closed with FinishPurchase.
 */
namespace GoogleMobileAds.Api {
    public interface IInAppPurchaseResult {
        string ProductId { get; }
        void FinishPurchase();
    }
}
