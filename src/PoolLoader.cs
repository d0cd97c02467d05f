using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;
using Vagrus.Data;

/// <summary>
/// Loads the scripted content from Resources: Journals.json and Codex.json (JSON arrays of
/// records with their "uid") and Events.json (an array of event chunks, JsonEventChunk).
/// </summary>
public static class PoolLoader
{
	static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

	public static void Load()
	{
		LoadRecords<Journal>("Journals");
		LoadRecords<CodexEntry>("Codex");

		List<JsonEventChunk> chunks = JsonSerializer.Deserialize<List<JsonEventChunk>>(Resources.Load<TextAsset>("Events").text, options);
		List<GameEvent> events = new List<GameEvent>();
		foreach (JsonEventChunk chunk in chunks) events.Add(GameEvent.Create(chunk));
		// Rules may name any event or step, so they are read once all exist.
		for (int i = 0; i < chunks.Count; i++) events[i].Link(chunks[i]);
	}

	/// <summary>
	/// Like AirTableItem.LoadPool, from another file and keyed by "uid".
	/// </summary>
	static void LoadRecords<T>(string path) where T : AirTableItem<T>, new()
	{
		List<(T, string)> loaded = new List<(T, string)>();
		using (JsonDocument doc = JsonDocument.Parse(Resources.Load<TextAsset>(path).text))
		{
			foreach (JsonElement record in doc.RootElement.EnumerateArray())
			{
				string json = record.GetRawText();
				T item = AirTableItem<T>.CreateEntry(record.GetProperty("uid").GetString());
				item.LoadFromJSON(json);
				loaded.Add((item, json));
			}
		}
		foreach ((T item, string json) in loaded) item.RunAfterSync(json);
	}
}
