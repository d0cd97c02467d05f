using System.Collections.Generic;

namespace Vagrus.Data.Model
{
	/// <summary>
	/// Built texts kept under a key until Clear; Get gives null for a key not cached.
	/// </summary>
	public class TextCache
	{
		private readonly Dictionary<string, TextCacheEntry> entries = new Dictionary<string, TextCacheEntry>();

		public string Get(string id) => entries.TryGetValue(id, out TextCacheEntry entry) ? entry.text : null;

		public void Add(string id, string text) => entries[id] = new TextCacheEntry(id, text);

		public void Clear() => entries.Clear();
	}
}
