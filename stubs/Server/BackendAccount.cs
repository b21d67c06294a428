// Stand-in for the game backend's account actions (sign-up, login, confirm, bind, state), written from the game's calls.
using System;
using System.Linq;
using LitJson;

namespace Server
{
    public partial class Backend
    {
        static readonly Random random = new Random();

        /// <summary>A new account with the start currencies and the start car of config.json.</summary>
        public Account NewAccount(string service)
        {
            lock (Sync)
            {
                var a = new Account { Id = ++lastAccountId, Service = service, Gold = Int(Config, "gold"), Silver = Int(Config, "silver"), Crystal = Int(Config, "crystal") };
                a.Name = "Player" + a.Id;
                var car = NewCar();
                a.Cars[car.Id.ToString()] = car;
                Accounts.Add(a);
                return a;
            }
        }

        Car NewCar()
        {
            var start = Config["car"];
            var car = new Car { Id = ++lastCarId, Title = Str(start, "title"), Flag = Str(start, "flag"), Data = Copy(start["car"]), Mmr = Int(start, "mmr"), Settings = Obj() };
            car.Settings["hangar"] = Obj();
            car.Settings["phrases"] = Obj();
            foreach (string k in start["details"].Keys)
                car.Details[k] = start["details"][k].ToString();
            car.Rating = Rating(car.Data);
            return car;
        }

        static string NewSecret(int digits) =>
            string.Concat(Enumerable.Range(0, digits).Select(_ => random.Next(10)));

        /// <summary>The login-family reply (Core.authData), with a new session id.</summary>
        JsonData Auth(Account a)
        {
            a.Session = Guid.NewGuid().ToString("N");
            var j = Ok();
            j["i"] = a.Session;
            j["t"] = Now;
            j["user"] = a.User();
            j["cars"] = a.CarsJson();
            j["configs"] = Config["configs"];
            DailyBounty(a, j["user"]);
            if (a.Service == "temp")
            {
                j["user_id"] = a.Id.ToString();
                j["pass"] = a.Pass;
            }
            else if (a.Service == "fb" || a.Service == "gp")
                j["user_id"] = a.Service + "_" + (a.Service == "fb" ? a.Fb : a.Gp);
            return j;
        }

        /// <summary>
        /// The first login of a calendar day moves the streak (the next day after a login yesterday, else the first,
        /// again after the last), credits that day's daily_bounties prize and tells its index (user.bounty_days);
        /// the counters of this reply are still without it: the client asks for Updates when the tiles are tapped.
        /// </summary>
        void DailyBounty(Account a, JsonData user)
        {
            int today = DateOnly.FromDateTime(DateTime.Now).DayNumber;
            if (a.LoginDay == today)
                return;
            var prizes = Config["daily_bounties"];
            a.BountyDays = a.LoginDay == today - 1 ? (a.BountyDays + 1) % prizes.Count : 0;
            a.LoginDay = today;
            a.Gold += Int(prizes[a.BountyDays], "gold");
            a.Silver += Int(prizes[a.BountyDays], "silver");
            user["bounty_days"] = a.BountyDays;
        }

        Account ByEmail(string email) =>
            Accounts.FirstOrDefault(a => email != null && string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));

        /// <summary>Social login: the account bound to this fb/gp id, else a new one.</summary>
        JsonData Social(Req r, string service)
        {
            string id = Str(r.D, "user_id");
            if (string.IsNullOrEmpty(id))
                return Err("user_not_found");
            var a = Accounts.FirstOrDefault(x => (service == "fb" ? x.Fb : x.Gp) == id);
            if (a == null)
            {
                a = NewAccount(service);
                a.Name = Str(r.D, "name") ?? a.Name;
                a.Email = Str(r.D, "email");
                if (service == "fb") a.Fb = id; else a.Gp = id;
            }
            return Auth(a);
        }

        [Action("auth/singup/", Open = true)]
        JsonData Singup(Req r)
        {
            string service = Str(r.D, "service");
            if (service == "fb" || service == "gp")
                return Social(r, service);
            if (service == "temp")
            {
                var t = NewAccount("temp");
                t.Pass = NewSecret(12);
                t.Lang = Str(r.D, "lang") ?? t.Lang;
                return Auth(t);
            }
            if (service != "email")
                return Err("unknown_service");
            string email = Str(r.D, "email") ?? Str(r.D, "user_id"), pass = Str(r.D, "pass");
            if (string.IsNullOrEmpty(email))
                return Err("email_empty");
            if (string.IsNullOrEmpty(pass))
                return Err("pass_empty");
            var a = ByEmail(email);
            if (a != null && a.Code == null)
                return Err("email_exists");
            a = a ?? NewAccount("email");
            a.Email = email;
            a.Pass = pass;
            a.Name = Str(r.D, "name") ?? a.Name;
            a.Code = NewSecret(6);
            Log?.Invoke("mail to " + email + ": verification code " + a.Code);
            var j = Ok();
            j["verification"] = 1;
            return j;
        }

        [Action("auth/login/", Open = true)]
        JsonData Login(Req r)
        {
            string service = Str(r.D, "service"), id = Str(r.D, "user_id");
            Account a;
            if (service == "email")
                a = ByEmail(id);
            else if (service == "temp")
                a = Accounts.FirstOrDefault(x => x.Service == "temp" && x.Id.ToString() == id);
            else
                return Err("unknown_service");
            if (a == null)
                return Err("user_not_found");
            if (a.Pass != Str(r.D, "pass"))
                return Err("wrong_password");
            if (a.Code != null)
                return Err("email_not_verified");
            a.Lang = Str(r.D, "lang") ?? a.Lang;
            return Auth(a);
        }

        [Action("auth/confirm/", Open = true)]
        JsonData Regcode(Req r)
        {
            var a = ByEmail(Str(r.D, "user_id"));
            if (a == null)
                return Err("user_not_found");
            if (a.Code == null || a.Code != Str(r.D, "code"))
                return Err("wrong_code");
            a.Code = null;
            return Auth(a);
        }

        /// <summary>
        /// From a logged-in (guest) account: fb/gp logs into the account bound to that id, else binds it
        /// here; e-mail with a name binds a new e-mail login here, without a name it logs into that e-mail's account.
        /// </summary>
        [Action("auth/bind/")]        JsonData BindSocial(Req r)
        {
            string service = Str(r.D, "service"), id = Str(r.D, "user_id");
            var a = r.A;
            if (service == "fb" || service == "gp")
            {
                if (string.IsNullOrEmpty(id))
                    return Err("user_not_found");
                if (Accounts.Any(x => (service == "fb" ? x.Fb : x.Gp) == id))
                    return Social(r, service);
                if (service == "fb") a.Fb = id; else a.Gp = id;
            }
            else if (service == "email")
            {
                var owner = ByEmail(id);
                if (Str(r.D, "name") == null)
                {
                    if (owner == null)
                        return Err("user_not_found");
                    if (owner.Pass != Str(r.D, "pass"))
                        return Err("wrong_password");
                    return Auth(owner);
                }
                if (owner != null)
                    return Err("email_exists");
                if (string.IsNullOrEmpty(Str(r.D, "pass")))
                    return Err("pass_empty");
                a.Email = id;
                a.Pass = Str(r.D, "pass");
                a.Code = null;
            }
            else
                return Err("unknown_service");
            a.Service = service;
            a.Name = Str(r.D, "name") ?? a.Name;
            return Auth(a);
        }

        [Action("game/set_lang/")]
        JsonData SetLang(Req r)
        {
            r.A.Lang = Str(r.D, "l") ?? r.A.Lang;
            return Ok();
        }

        [Action("game/set_state/")]
        JsonData PlayerState(Req r)
        {
            r.A.State = Str(r.D, "in");
            r.A.Lang = Str(r.D, "l") ?? r.A.Lang;
            return Ok();
        }

        /// <summary>Currencies and each car's mmr.</summary>
        [Action("game/get_updates/")]        JsonData Updates(Req r)
        {
            var j = WithMoney(Ok(), r.A);
            var mmr = Obj();
            foreach (var c in r.A.Cars.Values)
            {
                mmr[c.Id.ToString()] = Obj();
                mmr[c.Id.ToString()]["mmr"] = c.Mmr;
            }
            j["u"]["mmr"] = mmr;
            return j;
        }

        /// <summary>Edited cars kept on the device while offline: {carId:{title,car,settings}}; reply cars.</summary>
        [Action("save/cars/")]        JsonData SaveCars(Req r)
        {
            foreach (string id in r.D.Keys)
                if (r.A.Cars.TryGetValue(id, out var car))
                    Apply(car, r.D[id]);
            var j = Ok();
            j["cars"] = r.A.CarsJson();
            return j;
        }
    }
}
