// Stand-in for the game backend's store receipts and ad rewards, written from the game's calls.
using System.Collections.Generic;
using LitJson;

namespace Server
{
    public partial class Backend
    {
        /// <summary>Purchase tokens already credited: a receipt pays once.</summary>
        public readonly HashSet<string> Receipts = new HashSet<string>();

        /// <summary>
        /// A paid Google Play receipt ({productId, purchaseState:0, purchaseToken}) credits the amount and
        /// bonus of config "products"[key] once; the key's prefix names the currency, as the client's grids.
        /// </summary>
        [Action("shop/check/")]
        JsonData CheckReceipt(Req r)
        {
            JsonData receipt = null;
            try { receipt = JsonMapper.ToObject(Str(r.D, "receipt") ?? ""); } catch (JsonException) { }
            string id = Str(receipt, "productId") ?? "", key = id.Substring(id.LastIndexOf('.') + 1), token = Str(receipt, "purchaseToken");
            if (Str(r.D, "store") != "GooglePlay" || Str(receipt, "purchaseState") != "0" || token == null
                || !Config["products"].ContainsKey(key) || !Receipts.Add(token))
                return Err("error_purchase");
            var p = Config["products"][key];
            int amount = (int)p[1] + (int)p[2];
            if (key.StartsWith("gold")) r.A.Gold += amount;
            else if (key.StartsWith("silver")) r.A.Silver += amount;
            else r.A.Crystal += amount;
            return WithMoney(Ok(), r.A);
        }

        /// <summary>A watched ad: gold (d.gold true) or silver, by config "gold_for_ads"/"silver_for_ads".</summary>
        [Action("shop/reward/")]
        JsonData RewardForAds(Req r)
        {
            if (Str(r.D, "gold") == "True") r.A.Gold += (int)Config["gold_for_ads"];
            else r.A.Silver += (int)Config["silver_for_ads"];
            return WithMoney(Ok(), r.A);
        }
    }
}
