/*
 * Gender values, with Unknown as 0, so it is the default.
 */
namespace GoogleMobileAds.Api {
    public enum Gender {
        Unknown,
        Male,
        Female
    }
}
