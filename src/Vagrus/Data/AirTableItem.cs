using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace Vagrus.Data
{
    /// <summary>
    /// Base for content records. Each closed T has its own static pool keyed by ID, shared by every
    /// instance of that type. Records are engine objects, as callers Instantiate and cast them.
    /// </summary>
    public abstract class AirTableItem<T> : Object where T : AirTableItem<T>, new()
    {
        protected static readonly Dictionary<string, T> pool = new Dictionary<string, T>();

        public static Game game;

        private string airtableID;
        
        public string ID { get { return this.airtableID; } }

        public string airtableUID => this.airtableID;

        /// <summary>
        /// Registers under id, replacing any earlier entry with the same id.
        /// </summary>
        public static T CreateEntry(string id)
        {
            T item = new T();
            item.airtableID = id;
            return AirTableItem<T>.pool[id] = item;
        }

        /// <summary>
        /// Null or empty IDs return null without touching the dictionary, and an unknown ID also
        /// gives null.
        /// </summary>
        public static T FindByUID(string id)
        {
            if (string.IsNullOrEmpty(id)) return default(T);
            T val = default(T);
            return AirTableItem<T>.pool.TryGetValue(id, out val) ? val : default(T);
        }

        public static IEnumerable<T> GetAll() => AirTableItem<T>.pool.Values;

        public static int Count => AirTableItem<T>.pool.Values.Count;

        /// <summary>
        /// Reads Resources/AirTable/&lt;T&gt;.json, a JSON array of records with their "id". Every
        /// record is loaded before any RunAfterSync, so records may refer to each other by id.
        /// </summary>
        public static void LoadPool()
        {
            TextAsset asset = Resources.Load<TextAsset>("AirTable/" + typeof(T).Name);
            AirTableItem<T>.pool.Clear();
            List<(T, string)> loaded = new List<(T, string)>();
            using (JsonDocument doc = JsonDocument.Parse(asset.text))
            {
                foreach (JsonElement record in doc.RootElement.EnumerateArray())
                {
                    string json = record.GetRawText();
                    T item = CreateEntry(record.GetProperty("id").GetString());
                    item.LoadFromJSON(json);
                    loaded.Add((item, json));
                }
            }
            foreach ((T item, string json) in loaded) item.RunAfterSync(json);
        }

        /// <summary>
        /// A new list of the records in load order; only the available ones when available is set,
        /// ordered by name when sorted is set.
        /// </summary>
        public static List<T> GetPool(bool available = false, bool sorted = false)
        {
            List<T> list = new List<T>();
            foreach (T item in AirTableItem<T>.pool.Values) if (!available || item.IsAvailable()) list.Add(item);
            if (sorted) list.Sort((a, b) => string.CompareOrdinal(a.GetName(), b.GetName()));
            return list;
        }

        /// <summary>
        /// The records of the given ids, in order; unknown ids are left out.
        /// </summary>
        public static List<T> FindAllByUID(IEnumerable<string> ids)
        {
            List<T> list = new List<T>();
            if (ids != null) foreach (string id in ids) { T item = FindByUID(id); if (item != null) list.Add(item); }
            return list;
        }

        public static T FindByName(string name)
        {
            foreach (T item in AirTableItem<T>.pool.Values) if (item.GetName() == name) return item;
            return default(T);
        }

        /// <summary>
        /// Records without a name field are named by their id.
        /// </summary>
        public virtual string GetName() => this.ID;
        public virtual string GetTitle() => GetName();
        public virtual string GetUID() => this.ID;
        public virtual string GetID() => this.ID;
        public virtual bool IsAvailable() => true;

        public virtual void LoadFromJSON(string jsonData) => JsonUtility.FromJsonOverwrite(jsonData, this);

        public virtual void RunAfterSync(string jsonData) { }

        /// <summary>
        /// Lets records be tested as conditions, the way the code elsewhere writes "if (node)" and
        /// "!!gameEvent".
        /// </summary>
        public static implicit operator bool(AirTableItem<T> item) => item != null;
        public static bool operator !(AirTableItem<T> item) => item == null;
        public override string ToString() => typeof(T) + " {" + this.ID + "}";

        /// <summary>
        /// A traded record's price: Local is the current market's price; a market that does not
        /// trade it gives the base price.
        /// </summary>
        protected int TradePrice(int basePrice, PriceMode mode)
        {
            if (mode == PriceMode.Local && Game.game.caravan.curNode)
            {
                int local = Game.game.caravan.curNode.GetProductPrice(GetID());
                if (local > 0) return local;
            }
            return basePrice;
        }

        protected int TradeMarketPrice(int basePrice, MarketBlock marketBlock)
        {
            return UnityEngine.Mathf.RoundToInt(TradePrice(basePrice, PriceMode.Local) * UnityEngine.Mathf.Abs(marketBlock.qty) * marketBlock.priceRate / 100f);
        }
    }
}
