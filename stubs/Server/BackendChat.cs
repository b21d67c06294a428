// Stand-in for the game backend's chat and profile actions (rooms, private messages, ignores, profiles, names), written from the game's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;

namespace Server
{
    /// <summary>A chat message: in a room of one language (Room set), or private (To set).</summary>
    public class ChatNote
    {
        public int Id, From, To, Time;
        public string Room, Lang, Text;
        public bool Read;
        /// <summary>Accounts that deleted this conversation.</summary>
        public List<int> Hidden = new List<int>();
    }

    public partial class Backend
    {
        public readonly List<ChatNote> Chat = new List<ChatNote>();
        /// <summary>Ignored user ids, by account id.</summary>
        public readonly Dictionary<int, HashSet<string>> Ignores = new Dictionary<int, HashSet<string>>();
        /// <summary>The last message id; a client marks "seen up to" with it (gl, cl), and forces gl to at least 1.</summary>
        int lastNoteId = 1;

        /// <summary>Stores a message of an account: to a user, or to a room in a language.</summary>
        public ChatNote Say(Account from, string text, int to = 0, string room = null, string lang = null)
        {
            lock (Sync)
            {
                var n = new ChatNote { Id = ++lastNoteId, From = from.Id, To = to, Room = room, Lang = lang, Text = text, Time = Now };
                Chat.Add(n);
                return n;
            }
        }

        HashSet<string> Ignored(int id) => Ignores.TryGetValue(id, out var s) ? s : Ignores[id] = new HashSet<string>();

        IEnumerable<ChatNote> Conversation(int me, string other) =>
            Chat.Where(n => n.Room == null && (n.From == me && n.To.ToString() == other || n.To == me && n.From.ToString() == other));

        [Action("chat/get_data/")]
        JsonData ChatGetData(Req r) => ChatReply(r, 0);

        [Action("chat/check/")]
        JsonData ChatCheck(Req r) => ChatReply(r, Int(r.D, "cl"));

        /// <summary>
        /// The room's messages after gl (with gl 0 the last 50, own ones marked; later only others'),
        /// and the private ones after cl (with cl 0 every conversation not deleted; later only incoming).
        /// </summary>
        JsonData ChatReply(Req r, int cl)
        {
            int me = r.A.Id, gl = Int(r.D, "gl");
            string room = Str(r.D, "room"), lang = Str(r.D, "lang");
            var j = Ok();
            j["room"] = room;
            j["gl"] = lastNoteId;
            j["global"] = Arr(Chat.Where(n => n.Room == room && n.Lang == lang && n.Id > gl && (gl == 0 || n.From != me)).TakeLast(50).Select(n =>
            {
                var m = Arr(new JsonData[] { ById(n.From.ToString())?.Name, n.Text });
                if (n.From == me) m.Add(1);
                return m;
            }));
            var chat = Obj();
            foreach (var n in Chat.Where(n => n.Room == null && n.Id > cl && !n.Hidden.Contains(me) && (n.To == me || cl == 0 && n.From == me)))
            {
                bool income = n.To == me;
                string other = (income ? n.From : n.To).ToString();
                if (!chat.ContainsKey(other))
                {
                    chat[other] = Obj();
                    chat[other]["n"] = ById(other)?.Name;
                    chat[other]["m"] = Arr();
                }
                chat[other]["l"] = n.Time;
                chat[other]["m"].Add(Arr(new JsonData[] { income ? 1 : 0, n.Text, income && !n.Read ? 0 : 1, n.Time }));
            }
            j["chat"] = chat;
            j["cl"] = lastNoteId;
            j["bs"] = Arr(Ignored(me).Select(x => new JsonData(x)));
            return j;
        }

        /// <summary>{id,msg} to a player, else {msg,lang,room} to a room.</summary>
        [Action("chat/send/")]
        JsonData ChatSend(Req r)
        {
            string text = Str(r.D, "msg");
            if (!r.D.ContainsKey("id"))
                Say(r.A, text, room: Str(r.D, "room"), lang: Str(r.D, "lang"));
            else if (ById(Str(r.D, "id")) is Account to)
                Say(r.A, text, to.Id);
            else
                return Err("user_not_found");
            return Ok();
        }

        /// <summary>Marks the messages from id read, up to the client's last poll mark t.</summary>
        [Action("chat/read/")]
        JsonData ChatRead(Req r)
        {
            foreach (var n in Conversation(r.A.Id, Str(r.D, "id")).Where(n => n.To == r.A.Id && n.Id <= Int(r.D, "t")))
                n.Read = true;
            return Ok();
        }

        /// <summary>Hides the conversation with id from this account only.</summary>
        [Action("chat/delete/")]
        JsonData ChatDelete(Req r)
        {
            foreach (var n in Conversation(r.A.Id, Str(r.D, "id")))
                n.Hidden.Add(r.A.Id);
            return Ok();
        }

        [Action("chat/ignore/")]
        JsonData ChatIgnore(Req r)
        {
            Ignored(r.A.Id).Add(Str(r.D, "id"));
            return Ok();
        }

        [Action("chat/unignore/")]
        JsonData ChatUnignore(Req r)
        {
            Ignored(r.A.Id).Remove(Str(r.D, "id"));
            return Ok();
        }

        /// <summary>Page p (10 a page) of the other logged-in players whose name holds s: {users{id:name},states{id:state}}.</summary>
        [Action("chat/get_online/")]
        JsonData ChatGetOnline(Req r)
        {
            string s = Str(r.D, "s") ?? "";
            var j = Ok();
            j["users"] = Obj();
            j["states"] = Obj();
            foreach (var a in Accounts.Where(a => a != r.A && a.Session != null && a.State != null && a.Name.Contains(s, StringComparison.OrdinalIgnoreCase)).Skip(10 * Int(r.D, "p")).Take(10))
            {
                j["users"][a.Id.ToString()] = a.Name;
                j["states"][a.Id.ToString()] = a.State;
            }
            return j;
        }

        [Action("chat/profile/")]
        JsonData ChatGetProfile(Req r)
        {
            var a = ById(Str(r.D, "id"));
            if (a == null)
                return Err("user_not_found");
            var j = Ok();
            j["lang"] = a.Lang;
            j["cars"] = Obj();
            foreach (var c in a.Cars.Values)
            {
                var o = Obj();
                o["title"] = c.Title;
                o["car"] = c.Data;
                o["rating"] = c.Rating;
                o["mmr"] = c.Mmr;
                o["wins"] = c.Wins;
                o["bot_wins"] = c.BotWins;
                if (c.Flag != null)
                    o["flag"] = c.Flag;
                j["cars"][c.Id.ToString()] = o;
            }
            return j;
        }

        [Action("save/nickname/")]
        JsonData ChangeNickName(Req r)
        {
            string name = Str(r.D, "name")?.Trim();
            if (string.IsNullOrEmpty(name))
                return Err("name_empty");
            r.A.Name = name;
            return Ok();
        }
    }
}
