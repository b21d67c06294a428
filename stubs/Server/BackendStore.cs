// Stand-in for the game backend's database: what it holds about players, kept in one JSON file across starts.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LitJson;

namespace Server
{
    public partial class Backend
    {
        /// <summary>The file: accounts with their cars, chat messages, ignores, unclaimed rating bounties, id counters (no rooms; sessions dropped when read).</summary>
        class Store
        {
            public int LastAccountId, LastCarId, LastNoteId;
            public List<Account> Accounts;
            public List<ChatNote> Chat;
            public Dictionary<string, List<string>> Ignores;
            public Dictionary<string, List<int>> MmrBounties;
        }

        /// <summary>The file's path; null: kept in memory only.</summary>
        readonly string dataFile;
        string saved;

        void Load()
        {
            if (dataFile == null || !File.Exists(dataFile))
                return;
            var s = JsonMapper.ToObject<Store>(saved = File.ReadAllText(dataFile));
            (lastAccountId, lastCarId, lastNoteId) = (s.LastAccountId, s.LastCarId, s.LastNoteId);
            Accounts.AddRange(s.Accounts);
            Accounts.ForEach(a => a.Session = null);
            foreach (var c in Accounts.SelectMany(a => a.Cars.Values))
                foreach (var j in c.Builds.Append(c.Data).Append(c.Settings))
                    Typed(j);
            Chat.AddRange(s.Chat);
            foreach (var kv in s.Ignores)
                Ignores[int.Parse(kv.Key)] = new HashSet<string>(kv.Value);
            foreach (var kv in s.MmrBounties)
                MmrBounties[ById(kv.Key)] = kv.Value;
        }

        /// <summary>JsonMapper reads an empty object inside a JsonData field as untyped: an object again.</summary>
        static void Typed(JsonData j)
        {
            if (j != null && j.GetJsonType() == JsonType.None)
                j.SetJsonType(JsonType.Object);
            for (int i = 0; j != null && (j.IsObject || j.IsArray) && i < j.Count; i++)
                Typed(j[i]);
        }

        /// <summary>Writes the file when what it holds has changed.</summary>
        void Save()
        {
            if (dataFile == null)
                return;
            var w = new JsonWriter();
            JsonMapper.ToJson(new Store
            {
                LastAccountId = lastAccountId, LastCarId = lastCarId, LastNoteId = lastNoteId, Accounts = Accounts, Chat = Chat,
                Ignores = Ignores.ToDictionary(e => e.Key.ToString(), e => e.Value.ToList()),
                MmrBounties = MmrBounties.ToDictionary(e => e.Key.Id.ToString(), e => e.Value),
            }, w);
            if (w.ToString() == saved)
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(dataFile));
            File.WriteAllText(dataFile, saved = w.ToString());
        }
    }
}
