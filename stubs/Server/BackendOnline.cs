// Stand-in for the game backend's online play actions (battle rooms, online counts, regions, king of the hill, ratings), written from the game's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;

namespace Server
{
    /// <summary>A battle offer: opened by RandomRoom (its Photon room is named "hostId_id"), closed by CloseRoom.</summary>
    public class BattleRoom
    {
        public int Id, Type, Version;
        public string Name, Region;
        public Account Host, Guest;
        public Car HostCar, GuestCar;
        public bool Closed, Over;
        /// <summary>Backend.Clock when the host opened or last refreshed it (UpdateRoom).</summary>
        public double Refreshed;
    }

    public partial class Backend
    {
        public readonly List<BattleRoom> Rooms = new List<BattleRoom>();
        /// <summary>The Photon region each player last connected to (SetRegion).</summary>
        public readonly Dictionary<Account, string> Regions = new Dictionary<Account, string>();
        /// <summary>King of the hill: wins per (region, round) and player, in order of entry; claimed bounties.</summary>
        public readonly Dictionary<(string, int), Dictionary<Account, int>> HillWins = new Dictionary<(string, int), Dictionary<Account, int>>();
        readonly HashSet<(string, int, Account)> hillClaimed = new HashSet<(string, int, Account)>();
        /// <summary>Unclaimed monthly rating bounties: the mmr of each car when a month ended.</summary>
        public readonly Dictionary<Account, List<int>> MmrBounties = new Dictionary<Account, List<int>>();
        /// <summary>Seconds on the rooms' clock (the host sets it to the game's); default: real time.</summary>
        public Func<double> Clock = () => Now;

        /// <summary>Runs an action as this player, as if the player's own client had sent it (host use: the other players).</summary>
        public JsonData As(Account a, string path, JsonData d)
        {
            lock (Sync)
                return Saved(actions[path].act(new Req { A = a, D = d ?? Obj() }));
        }

        /// <summary>The month ends: every car with a rating earns a bounty of its mmr.</summary>
        public void EndMonth()
        {
            lock (Sync)
                foreach (var a in Accounts)
                    foreach (var c in a.Cars.Values.Where(c => c.Mmr > 0))
                        (MmrBounties.TryGetValue(a, out var l) ? l : MmrBounties[a] = new List<int>()).Add(c.Mmr);
        }

        /// <summary>Moves configs.hillking.date so that the round of this level began 10 minutes ago (over: ended 10 minutes ago).</summary>
        public void HillRoundNow(int level, bool over = false)
        {
            lock (Sync)
            {
                double minutes = (level - 1) * (Num(HillConfig, "duration") + Num(HillConfig, "waiting")) + (over ? Num(HillConfig, "duration") : 0) + 10;
                HillConfig["date"] = DateTime.Now.AddMinutes(-minutes).ToString("yyyy-MM-dd HH:mm:ss");
            }
        }

        IEnumerable<Car> AllCars => Accounts.SelectMany(a => a.Cars.Values);
        Account Owner(Car c) => Accounts.First(a => a.Cars.ContainsValue(c));
        /// <summary>Not closed, and refreshed by its host within battle_expiration_time.</summary>
        bool Open(BattleRoom x) => !x.Closed && Clock() - x.Refreshed <= Num(Config, "battle_expiration_time");
        BattleRoom RoomOf(Req r) => Rooms.FirstOrDefault(x => x.Id == Int(r.D, "id") && (x.Host == r.A || x.Guest == r.A));

        [Action("game/set_region/")]
        JsonData SetRegion(Req r)
        {
            Regions[r.A] = Str(r.D, "r");
            return Ok();
        }

        /// <summary>{all:1} → online players per region; else counts for region r and the open offers there ({l} = of that rating).</summary>
        [Action("game/get_online/")]
        JsonData UpdateOnlineInfo(Req r)
        {
            var online = Accounts.Where(a => a.Session != null).ToList();
            var j = Ok();
            if (Int(r.D, "all") == 1)
            {
                j["online"] = Obj();
                foreach (var g in online.Where(Regions.ContainsKey).GroupBy(a => Regions[a]))
                    j["online"][g.Key] = g.Count();
                return j;
            }
            string region = Str(r.D, "r");
            var open = Rooms.Where(x => Open(x) && x.Region == region && x.Version == Int(r.D, "v")).ToList();
            j["rooms"] = open.Count;
            j["online"] = online.Count;
            j["region"] = online.Count(a => Regions.GetValueOrDefault(a) == region);
            j["list"] = Obj();
            foreach (var x in open.Where(x => x.Type == 0 && x.Host != r.A && (!r.D.ContainsKey("l") || x.HostCar.Rating == Int(r.D, "l"))))
            {
                var o = j["list"][x.Id.ToString()] = Obj();
                o["room"] = x.Name;
                o["car"] = x.HostCar.Data;
                o["name"] = x.Host.Name;
                o["rating"] = x.HostCar.Rating;
            }
            return j;
        }

        /// <summary>{car,v,r,t} → {room,id}: an open room of another player of this type, version and region, else a new one of the caller's.</summary>
        [Action("game/random/")]
        JsonData RandomRoom(Req r)
        {
            if (!r.A.Cars.TryGetValue(Str(r.D, "car") ?? "", out var car))
                return Err("car_not_found");
            foreach (var x in Rooms.Where(x => x.Host == r.A))
                x.Closed = true;
            string region = Str(r.D, "r");
            int type = Int(r.D, "t"), version = Int(r.D, "v");
            var room = Rooms.FirstOrDefault(x => Open(x) && x.Region == region && x.Type == type && x.Version == version);
            if (room == null)
            {
                room = new BattleRoom { Id = Rooms.Count + 1, Region = region, Type = type, Version = version, Host = r.A, HostCar = car, Refreshed = Clock() };
                room.Name = r.A.Id + "_" + room.Id;
                Rooms.Add(room);
            }
            var j = Ok();
            j["room"] = room.Name;
            j["id"] = room.Id;
            return j;
        }

        [Action("game/update_room/")]
        JsonData UpdateRoom(Req r)
        {
            if (!(RoomOf(r) is BattleRoom x && Open(x)))
                return Err("room_not_found");
            x.Refreshed = Clock();
            return Ok();
        }

        /// <summary>{id, car?}: the room closes; car = the guest's car when a match begins (0 for a bot).</summary>
        [Action("game/close/")]
        JsonData CloseRoom(Req r)
        {
            var x = RoomOf(r);
            if (x == null)
                return Err("room_not_found");
            x.Closed = true;
            var guest = AllCars.FirstOrDefault(c => c.Id == Int(r.D, "car"));
            if (guest != null && x.GuestCar == null)
            {
                x.GuestCar = guest;
                x.Guest = Owner(guest);
                if (x.Type == 1)
                    foreach (var a in new[] { x.Host, x.Guest })
                        Hill(x.Region, HillRound(out _)).TryAdd(a, 0);
            }
            return Ok();
        }

        /// <summary>WinGame of an online match {w: 1 when the master (host) lost, id}: rating, wins and silver; a hill-king win.</summary>
        JsonData OnlineWin(Req r)
        {
            var x = RoomOf(r);
            if (x?.GuestCar == null || x.Over)
                return Err("room_not_found");
            x.Over = true;
            bool guestWon = Int(r.D, "w") == 1;
            Car win = guestWon ? x.GuestCar : x.HostCar, lose = guestWon ? x.HostCar : x.GuestCar;
            var winner = guestWon ? x.Guest : x.Host;
            win.Wins++;
            win.Mmr += Int(Config, "win_mmr");
            lose.Mmr = Math.Max(0, lose.Mmr - Int(Config, "loose_mmr"));
            winner.Silver += Int(Config, "silver_for_win");
            if (x.Type == 1)
                Hill(x.Region, HillRound(out _))[winner] = Hill(x.Region, HillRound(out _)).GetValueOrDefault(winner) + 1;
            var j = WithMoney(Ok(), r.A);
            j["u"]["mmr"] = Obj();
            foreach (var c in new[] { win, lose }.Where(r.A.Cars.ContainsValue))
            {
                var m = j["u"]["mmr"][c.Id.ToString()] = Obj();
                m["mmr"] = c.Mmr;
            }
            return j;
        }

        #region King of the hill
        JsonData HillConfig => Config["configs"]["hillking"];

        /// <summary>The latest round that began, counted from configs.hillking as the client counts it, and whether it still runs.</summary>
        int HillRound(out bool running)
        {
            double period = Num(HillConfig, "duration") + Num(HillConfig, "waiting");
            var start = DateTime.Parse(Str(HillConfig, "date"));
            int round = (int)Math.Floor((int)(DateTime.Now - start).TotalHours * 60 / period);
            running = DateTime.Now < start.AddMinutes(round * period + Num(HillConfig, "duration"));
            return round;
        }

        Dictionary<Account, int> Hill(string region, int round) =>
            HillWins.TryGetValue((region, round), out var t) ? t : HillWins[(region, round)] = new Dictionary<Account, int>();

        static List<KeyValuePair<Account, int>> Standing(Dictionary<Account, int> t) => t.OrderByDescending(e => e.Value).ToList();

        /// <summary>The player's unclaimed prizes of finished rounds: min(players×level, max_bounty)×perc^place, for a place with wins.</summary>
        int HillBounty(Account a, string region, bool claim)
        {
            int current = HillRound(out bool running), sum = 0;
            foreach (var ((reg, round), t) in HillWins.Where(e => e.Key.Item1 == region && (e.Key.Item2 < current || !running)))
            {
                int place = Standing(t).FindIndex(e => e.Key == a);
                if (place < 0 || t[a] == 0 || hillClaimed.Contains((reg, round, a)))
                    continue;
                int level = round % Int(HillConfig, "levels") + 1;
                sum += (int)Math.Round(Math.Min(t.Count * level, Int(HillConfig, "max_bounty")) * Math.Pow(Num(HillConfig, "perc"), place));
                if (claim)
                    hillClaimed.Add((reg, round, a));
            }
            return sum;
        }

        /// <summary>{region} → {bounty, all, list[{name,wins}] (top 10), my{wins,place}} of the latest round.</summary>
        [Action("hillking/get_list/")]
        JsonData HillKingGetList(Req r)
        {
            string region = Str(r.D, "region");
            var t = Standing(Hill(region, HillRound(out _)));
            var j = Ok();
            j["bounty"] = HillBounty(r.A, region, false);
            j["all"] = t.Count;
            j["list"] = Arr(t.Take(10).Select(e =>
            {
                var o = Obj();
                o["name"] = e.Key.Name;
                o["wins"] = e.Value;
                return o;
            }));
            int place = t.FindIndex(e => e.Key == r.A);
            if (place >= 0)
            {
                j["my"] = Obj();
                j["my"]["wins"] = t[place].Value;
                j["my"]["place"] = place;
            }
            return j;
        }

        [Action("hillking/get_bounty/")]
        JsonData HillKingGetBounty(Req r)
        {
            r.A.Silver += HillBounty(r.A, Str(r.D, "region"), true);
            return WithMoney(Ok(), r.A);
        }
        #endregion

        #region Ratings
        /// <summary>
        /// {car, flag: false|code, s: page, l: count} → {mmr{mmr,global,local}, ratings[{r,mmr,title,user,flag}]}: cars with
        /// a rating by mmr (of that flag for a local list); page 0 holds the car itself, places are zero-based.
        /// </summary>
        [Action("game/get_mmr_list/")]
        JsonData GetRatings(Req r)
        {
            if (!r.A.Cars.TryGetValue(Str(r.D, "car") ?? "", out var car))
                return Err("car_not_found");
            var all = AllCars.Where(c => c.Mmr > 0).OrderByDescending(c => c.Mmr).ThenBy(c => c.Id).ToList();
            var local = all.Where(c => c.Flag == car.Flag).ToList();
            var list = r.D.ContainsKey("flag") && r.D["flag"].IsString ? all.Where(c => c.Flag == (string)r.D["flag"]).ToList() : all;
            int count = Math.Max(1, Int(r.D, "l")), first = (Math.Max(0, list.IndexOf(car)) / count + Int(r.D, "s")) * count;
            var j = Ok();
            j["mmr"] = Obj();
            j["mmr"]["mmr"] = car.Mmr;
            j["mmr"]["global"] = all.IndexOf(car);
            j["mmr"]["local"] = local.IndexOf(car);
            j["ratings"] = Arr(list.Skip(first).Take(first < 0 ? 0 : count).Select((c, i) =>
            {
                var o = Obj();
                o["r"] = first + i;
                o["mmr"] = c.Mmr;
                o["title"] = c.Title;
                o["user"] = Owner(c).Name;
                o["flag"] = c.Flag;
                return o;
            }));
            return j;
        }

        /// <summary>→ {bounty:[{mmr}]}, the unclaimed monthly bounties.</summary>
        [Action("game/check_bounty/")]
        JsonData CheckMMRBounty(Req r)
        {
            var j = Ok();
            j["bounty"] = Arr(MmrBounties.GetValueOrDefault(r.A, new List<int>()).Select(m =>
            {
                var o = Obj();
                o["mmr"] = m;
                return o;
            }));
            return j;
        }

        /// <summary>{type: gold|silver}: the summed mmr times that currency's multiplier, once.</summary>
        [Action("game/get_bounty/")]
        JsonData GetMMRBounty(Req r)
        {
            if (!MmrBounties.Remove(r.A, out var l))
                return Err("no_bounty");
            bool gold = Str(r.D, "type") == "gold";
            int amount = (int)Math.Round(l.Sum() * Num(Config, gold ? "mmr_gold_multi" : "mmr_silver_multi"));
            if (gold) r.A.Gold += amount; else r.A.Silver += amount;
            return WithMoney(Ok(), r.A);
        }
        #endregion
    }
}
