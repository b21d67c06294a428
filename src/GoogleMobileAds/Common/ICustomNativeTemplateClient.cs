/*
 * Access to a loaded custom native template ad: its template id, its text and image assets by key,
 * its asset names, and click and impression reporting.
 */
using System.Collections.Generic;

namespace GoogleMobileAds.Common {
    internal interface ICustomNativeTemplateClient {
        string GetTemplateId();
        byte[] GetImageByteArray(string key);
        List<string> GetAvailableAssetNames();
        string GetText(string key);
        void PerformClick(string assetName);
        void RecordImpression();
    }
}
