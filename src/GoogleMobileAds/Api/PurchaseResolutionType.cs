/*
 * Outcomes a purchase can be recorded with; Failure is 0 and so is the default.
 */
namespace GoogleMobileAds.Api {
    public enum PurchaseResolutionType {
        Failure,
        Success,
        Cancelled,
        InvalidProduct
    }
}
