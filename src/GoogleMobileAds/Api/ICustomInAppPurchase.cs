/*
 * A purchase handed to a custom processor, which reports its outcome through RecordResolution.
 */
namespace GoogleMobileAds.Api {
    public interface ICustomInAppPurchase {
        string ProductId { get; }
        void RecordResolution(PurchaseResolutionType resolution);
    }
}
