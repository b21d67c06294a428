// Stand-in for the game backend's garage and shop actions (cars, builds, parts, research, purchases), written from the game's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LitJson;

namespace Server
{
    public partial class Backend
    {
        /// <summary>Resources/Bundles/lab.json, the data the client reads; null while missing.</summary>
        public JsonData Lab
        {
            get
            {
                string file = Path.Combine(resources, "Bundles", "lab.json");
                if (lab == null && File.Exists(file))
                    lab = JsonMapper.ToObject(File.ReadAllText(file));
                return lab;
            }
        }

        JsonData LabData(string key) =>
            key != null && Lab != null && Lab["data"].ContainsKey(key) ? Lab["data"][key] : null;

        /// <summary>Lab key of a part name ("gun" or "gun-3"), as Laboratory.GetLabItemKey; null if unknown.</summary>
        string LabKey(string name)
        {
            if (LabData(name) != null)
                return name;
            var split = name.Split('-');
            return split.Length > 1 && LabData(split[0]) != null ? split[0] : null;
        }

        /// <summary>Gold to finish a research early (CWUtils.TimeToGold).</summary>
        public static int TimeToGold(int seconds) => seconds <= 0 ? 0 : (seconds + 59) / 60;

        /// <summary>Sum of the lab ratings "r" of the body and every part named by a lab key, as VehicleBase.CalcLevel.</summary>
        int Rating(JsonData data)
        {
            int sum = 0;
            foreach (var name in Parts(data))
                sum += Int(LabData(name), "r");
            return sum;
        }

        static IEnumerable<string> Parts(JsonData data)
        {
            if (Str(data, "b") != null)
                yield return Str(data, "b");
            if (data != null && data.ContainsKey("h") && data["h"].IsObject)
                foreach (string k in data["h"].Keys)
                    yield return data["h"][k].ToString();
        }

        /// <summary>
        /// What a car owns of a part: a stored "count-level[-endTs]", else a part without research price
        /// comes free with its count "c" (as Hangar does). has = researched (or researching).
        /// </summary>
        (int count, int level, int end, bool has) Owned(Car car, string key)
        {
            if (car.Details.TryGetValue(key, out var s))
            {
                var v = s.Split('-');
                return (int.Parse(v[0]), int.Parse(v[1]), v.Length > 2 && v[2] != "" ? int.Parse(v[2]) : 0, true);
            }
            var d = LabData(key);
            bool free = Int(d, "g") == 0 && Int(d, "s") == 0 && Int(d, "cr") == 0;
            return (free ? Int(d, "c") : 0, 1, 0, free);
        }

        static void SetOwned(Car car, string key, int count, int level, int end = 0) =>
            car.Details[key] = count + "-" + level + (end > 0 ? "-" + end : "");

        static bool Pay(Account a, int gold, int silver, int crystal)
        {
            if (a.Gold < gold || a.Silver < silver || a.Crystal < crystal)
                return false;
            a.Gold -= gold;
            a.Silver -= silver;
            a.Crystal -= crystal;
            return true;
        }

        /// <summary>A car may use only parts it owns, researched, at most its count and level.</summary>
        bool Valid(Car car, JsonData data)
        {
            if (data == null || !data.IsObject)
                return false;
            var used = new Dictionary<string, int>();
            foreach (var name in Parts(data).Where(n => n != "0"))
            {
                string key = LabKey(name);
                if (key == null)
                    return false;
                var o = Owned(car, key);
                int level = 1;
                used[key] = used.GetValueOrDefault(key) + 1;
                if (key != name && !int.TryParse(name.Substring(key.Length + 1), out level) || !o.has || o.end > Now || level > o.level || used[key] > o.count)
                    return false;
            }
            return true;
        }

        /// <summary>Stores {title,car,settings} if the car is valid.</summary>
        bool Apply(Car car, JsonData edit)
        {
            var data = edit.ContainsKey("car") ? edit["car"] : null;
            if (!Valid(car, data))
                return false;
            car.Data = data;
            car.Title = Str(edit, "title") ?? car.Title;
            if (edit.ContainsKey("settings") && edit["settings"] != null && edit["settings"].IsObject)
                car.Settings = edit["settings"];
            car.Rating = Rating(data);
            return true;
        }

        /// <summary>{id,title,car,settings} → {r,id,rating}; errors also carry id.</summary>
        [Action("save/car/")]        JsonData SaveCar(Req r)
        {
            string id = Str(r.D, "id");
            var j = r.A.Cars.TryGetValue(id ?? "", out var car) ? Apply(car, r.D) ? Ok() : Err("details_error") : Err("car_not_found");
            j["id"] = id;
            if (car != null)
                j["rating"] = car.Rating;
            return j;
        }

        /// <summary>{save:true,id,car:"json"} adds a build; {save:false,id,index} removes one.</summary>
        [Action("save/build/")]        JsonData SaveBuild(Req r)
        {
            if (!r.A.Cars.TryGetValue(Str(r.D, "id") ?? "", out var car))
                return Err("car_not_found");
            if (r.D.ContainsKey("save") && r.D["save"].IsBoolean && !(bool)r.D["save"])
            {
                int i = Int(r.D, "index");
                if (i < 0 || i >= car.Builds.Count)
                    return Err("build_not_found");
                car.Builds.RemoveAt(i);
                return Ok();
            }
            var build = JsonMapper.ToObject(Str(r.D, "car") ?? "null");
            if (build == null || !build.IsObject)
                return Err("details_error");
            if (car.Builds.Any(b => b.ToJson() == build.ToJson()))
                return Err("build_exists");
            car.Builds.Add(build);
            return Ok();
        }

        /// <summary>Shared part of the detail actions: the car and the lab entry of {car,key}.</summary>
        JsonData Detail(Req r, Func<Car, string, JsonData, JsonData> act)
        {
            if (!r.A.Cars.TryGetValue(Str(r.D, "car") ?? "", out var car))
                return Err("car_not_found");
            string key = Str(r.D, "key");
            var d = LabData(key);
            return d == null ? Err("details_error") : act(car, key, d);
        }

        /// <summary>{r,c:count,l:level,t?:researchEndTs,u} read by DetailInfo.BuyCallback.</summary>
        JsonData DetailReply(Account a, Car car, string key)
        {
            var o = Owned(car, key);
            var j = WithMoney(Ok(), a);
            j["c"] = o.count;
            j["l"] = o.level;
            if (o.end > Now)
                j["t"] = o.end;
            return j;
        }

        [Action("shop/buy_detail/")]
        JsonData BuyDetail(Req r) => Detail(r, (car, key, d) =>
        {
            var o = Owned(car, key);
            if (!o.has || o.end > Now)
                return Err("not_researched");
            if (o.count >= Int(d, "m"))
                return Err("detail_max_count");
            if (!Pay(r.A, Int(d, "bg"), Int(d, "bs"), Int(d, "bcr")))
                return Err("no_currency");
            SetOwned(car, key, o.count + 1, o.level);
            return DetailReply(r.A, car, key);
        });

        [Action("shop/upgrade_detail/")]
        JsonData UpgradeDetail(Req r) => Detail(r, (car, key, d) =>
        {
            var o = Owned(car, key);
            if (!o.has || o.end > Now)
                return Err("not_researched");
            var steps = d.ContainsKey("l") ? d["l"] : null;
            if (steps == null || o.level > steps.Count)
                return Err("detail_max_level");
            if (!Pay(r.A, Int(steps[o.level - 1], "g"), Int(steps[o.level - 1], "s"), 0))
                return Err("no_currency");
            SetOwned(car, key, o.count, o.level + 1);
            return DetailReply(r.A, car, key);
        });

        /// <summary>{car,key,count}: refund per unit RoundToInt(buyPrice*detail_sell_price); the free count stays.</summary>
        [Action("shop/sell_detail/")]        JsonData SellDetail(Req r) => Detail(r, (car, key, d) =>
        {
            var o = Owned(car, key);
            int n = r.D.ContainsKey("count") ? Int(r.D, "count") : 1;
            int g = Int(d, "bg"), s = Int(d, "bs"), cr = Int(d, "bcr");
            if (n < 1 || o.count - n < Int(d, "c") || g + s + cr == 0)
                return Err("cant_sell_detail");
            double k = Num(Config, "detail_sell_price");
            Func<int, int> refund = p => n * (int)Math.Round(p * k);
            r.A.Gold += refund(g);
            r.A.Silver += refund(s);
            r.A.Crystal += refund(cr);
            SetOwned(car, key, o.count - n, o.level, o.end);
            return DetailReply(r.A, car, key);
        });

        /// <summary>Charges g,s,cr and starts the research: it ends at now + t.</summary>
        [Action("shop/research_detail/")]        JsonData ResearchDetail(Req r) => Detail(r, (car, key, d) =>
        {
            if (Owned(car, key).has)
                return Err("already_researched");
            if (car.Details.Keys.Any(k => Owned(car, k).end > Now))
                return Err("another_research_in_progress");
            if (!Pay(r.A, Int(d, "g"), Int(d, "s"), Int(d, "cr")))
                return Err("no_currency");
            SetOwned(car, key, 0, 1, Int(d, "t") > 0 ? Now + Int(d, "t") : 0);
            return DetailReply(r.A, car, key);
        });

        /// <summary>Ends a running research now for TimeToGold(secondsLeft) gold.</summary>
        [Action("shop/finish_research/")]        JsonData FinishResearch(Req r) => Detail(r, (car, key, d) =>
        {
            var o = Owned(car, key);
            if (o.end <= Now)
                return Err("research_not_in_progress");
            if (!Pay(r.A, TimeToGold(o.end - Now), 0, 0))
                return Err("no_currency");
            SetOwned(car, key, o.count, o.level);
            return DetailReply(r.A, car, key);
        });

        /// <summary>{car,key}: a phrase of lab "phrases" at its g,s price.</summary>
        [Action("shop/buy_phrase/")]        JsonData BuyPhrase(Req r)
        {
            if (!r.A.Cars.TryGetValue(Str(r.D, "car") ?? "", out var car))
                return Err("car_not_found");
            string key = Str(r.D, "key");
            var p = Lab != null && Lab.ContainsKey("phrases") && key != null && Lab["phrases"].ContainsKey(key) ? Lab["phrases"][key] : null;
            if (p == null)
                return Err("phrase_not_found");
            if (car.Phrases.Contains(key))
                return Err("phrase_owned");
            if (!Pay(r.A, Int(p, "g"), Int(p, "s"), 0))
                return Err("no_currency");
            car.Phrases.Add(key);
            return WithMoney(Ok(), r.A);
        }

        /// <summary>{car,key}: the car's flag for flag_price gold.</summary>
        [Action("shop/buy_flag/")]        JsonData BuyFlag(Req r)
        {
            if (!r.A.Cars.TryGetValue(Str(r.D, "car") ?? "", out var car))
                return Err("car_not_found");
            string key = Str(r.D, "key");
            if (string.IsNullOrEmpty(key))
                return Err("flag_not_found");
            if (!Pay(r.A, Int(Config, "flag_price"), 0, 0))
                return Err("no_currency");
            car.Flag = key;
            return WithMoney(Ok(), r.A);
        }

        /// <summary>A new start car for car_price_gold/silver; reply car (full) and u.</summary>
        [Action("shop/buy_car/")]        JsonData BuyCar(Req r)
        {
            if (!Pay(r.A, Int(Config, "car_price_gold"), Int(Config, "car_price_silver"), 0))
                return Err("no_currency");
            var car = NewCar();
            r.A.Cars[car.Id.ToString()] = car;
            var j = WithMoney(Ok(), r.A);
            j["car"] = car.ToJson();
            return j;
        }

        /// <summary>Multipart field "avatar" (PNG), served back at GET game/avatar/&lt;userId&gt;.</summary>
        [Action("save/avatar/")]        JsonData SetAvatar(Req r)
        {
            if (!r.Form.TryGetValue("avatar", out var png) || png.Length == 0)
                return Err("avatar_error");
            r.A.Avatar = png;
            return Ok();
        }
    }
}
