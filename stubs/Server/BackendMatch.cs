// Stand-in for the game backend's match results (bot and online wins, bot trials), written from the game's calls.
using System.IO;
using LitJson;

namespace Server
{
    public partial class Backend
    {
        JsonData trials;

        /// <summary>Resources/Bundles/bot_trials.json, the chapters the client reads.</summary>
        JsonData TrialsData => trials ??= JsonMapper.ToObject(File.ReadAllText(Path.Combine(resources, "Bundles", "bot_trials.json")));

        /// <summary>{t:true,b:difficulty,car} a bot beaten: silver by difficulty, reply silver (the menu's bonus); {t:false,…} online.</summary>
        [Action("game/win/")]
        JsonData WinGame(Req r)
        {
            if (Str(r.D, "t") != "True")
                return OnlineWin(r);
            if (!r.A.Cars.TryGetValue(Str(r.D, "car") ?? "", out var car))
                return Err("car_not_found");
            var prizes = Config["silver_for_bots"];
            int b = Int(r.D, "b");
            if (b < 0 || b >= prizes.Count)
                return Err("wrong_difficulty");
            car.BotWins++;
            r.A.Silver += (int)prizes[b];
            var j = WithMoney(Ok(), r.A);
            j["silver"] = (int)prizes[b];
            return j;
        }

        /// <summary>{c:chapter,i:trial,s:stars}: a trial won with more stars than before pays the new stars at its price per star.</summary>
        [Action("trials/check_bot/")]
        JsonData BotTrial(Req r)
        {
            int c = Int(r.D, "c"), i = Int(r.D, "i"), s = Int(r.D, "s");
            if (c < 0 || c >= TrialsData.Count || i < 0 || i >= TrialsData[c]["list"].Count || s < 1 || s > 3)
                return Err("wrong_trials_data");
            while (r.A.Trials.Count <= c)
                r.A.Trials.Add(Arr());
            var row = r.A.Trials[c];
            int old = i < row.Count ? (int)row[i] : 0;
            if (i > row.Count || s <= old)
                return Err("trial_not_scored");
            if (i == row.Count) row.Add(s); else row[i] = s;
            var trial = TrialsData[c]["list"][i];
            var price = trial.ContainsKey("g") || trial.ContainsKey("s") ? trial : Config["bot_trials_bounty"];
            if (price.ContainsKey("g")) r.A.Gold += (s - old) * (int)price["g"];
            else r.A.Silver += (s - old) * (int)price["s"];
            return WithMoney(Ok(), r.A);
        }
    }
}
