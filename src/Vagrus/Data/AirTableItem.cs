using System.Collections.Generic;

namespace Vagrus.Data
{
    /// <summary>
    /// Base for content records. Each closed T has its own static pool keyed by ID, shared by every
    /// instance of that type.
    /// </summary>
    public abstract class AirTableItem<T> where T : AirTableItem<T>, new()
    {
        protected static readonly Dictionary<string, T> pool = new Dictionary<string, T>();

        private string airtableID;
        
        public string ID { get { return this.airtableID; } }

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

        public abstract void LoadFromJSON(string jsonData);

        public virtual void RunAfterSync(string jsonData) { }

        /// <summary>
        /// Lets records be tested as conditions, the way the code elsewhere writes "if (node)" and
        /// "!!gameEvent".
        /// </summary>
        public static implicit operator bool(AirTableItem<T> item) => item != null;
        public static bool operator !(AirTableItem<T> item) => item == null;
        public override string ToString() => typeof(T) + " {" + this.ID + "}";
    }
}
