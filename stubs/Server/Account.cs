// Stand-in for the game backend's player records (accounts and their cars, kept in the backend's file), written from the game's calls.
using System.Collections.Generic;
using System.Linq;
using LitJson;

namespace Server
{
    public class Account
    {
        public int Id;
        /// <summary>"email", "fb", "gp" or "temp".</summary>
        public string Service, Email, Pass, Name, Lang = "en", Fb, Gp, Session, State;
        /// <summary>E-mail verification code; null once confirmed.</summary>
        public string Code;
        public int Gold, Silver, Crystal;
        /// <summary>The daily login streak: the day index of the last login bounty (user.bounty_days) and that login's DateOnly.DayNumber.</summary>
        public int BountyDays, LoginDay;
        /// <summary>Bot trial stars per chapter: [[stars]].</summary>
        public JsonData Trials = Backend.Arr();
        public byte[] Avatar;
        public Dictionary<string, Car> Cars = new Dictionary<string, Car>();

        public JsonData User()
        {
            var u = Backend.Obj();
            u["id"] = Id.ToString();
            u["name"] = Name ?? "";
            u["service"] = Service;
            u["gold"] = Gold;
            u["silver"] = Silver;
            u["crystal"] = Crystal;
            u["trials"] = Trials;
            return u;
        }

        public JsonData CarsJson()
        {
            var cars = Backend.Obj();
            foreach (var c in Cars.Values)
                cars[c.Id.ToString()] = c.ToJson();
            return cars;
        }
    }

    public class Car
    {
        public int Id;
        public string Title, Flag;
        /// <summary>The car itself: {b:body, h:{slotKey:part}}.</summary>
        public JsonData Data;
        /// <summary>{hangar:{}, phrases:{partKey:[phraseKey]}} as the client saved it.</summary>
        public JsonData Settings;
        public List<string> Phrases = new List<string>();
        /// <summary>Owned parts: labKey → "count-level[-researchEndTs]".</summary>
        public Dictionary<string, string> Details = new Dictionary<string, string>();
        public List<JsonData> Builds = new List<JsonData>();
        public int Rating, Mmr, Wins, BotWins;

        public JsonData ToJson()
        {
            var c = Backend.Obj();
            c["id"] = Id.ToString();
            c["title"] = Title;
            c["car"] = Data;
            c["settings"] = Settings;
            var p = Backend.Obj();
            p["phrases"] = Backend.Arr(Phrases.Select(x => new JsonData(x)));
            p["flag"] = Flag;
            c["purchases"] = p;
            c["flag"] = Flag;
            var d = Backend.Obj();
            foreach (var kv in Details)
                d[kv.Key] = kv.Value;
            c["details"] = d;
            c["builds"] = Backend.Arr(Builds);
            c["rating"] = Rating;
            c["mmr"] = Mmr;
            c["wins"] = Wins;
            c["bot_wins"] = BotWins;
            return c;
        }
    }
}
