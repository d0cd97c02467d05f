using System;
using System.Collections.Generic;

/// <summary>
/// What the save list shows of a save without reading the whole game: its file, times, modes,
/// required DLCs and where the leader stands. Stored as its own block in front of the save data.
/// </summary>
[Serializable]
public class SaveHeader
{
	public int version;
	public string build;
	public string file;
	public int timestamp;
	public int playtime;

	public bool prologue;
	public bool final;
	public bool tutorial;
	public bool demo;
	public bool isAutoSave;

	public bool easyMode;
	public bool noAchievementMode;
	public bool reachMaxDaysPass;
	public List<int> requiredDLCs;

	public string leaderName;
	public RaceType raceType;
	public BackgroundType backgroundType;
	public CallingType callingType;
	public AmbitionType ambitionType;
	public string curNode;
	public int daystamp;
	public int startdaystamp;

	// Set by the save list for slots that cannot be picked; not stored.
	[NonSerialized]
	public bool disabled;

	public SaveHeader()
	{
	}

	public SaveHeader(SaveData data)
	{
		version = data.version;
		build = data.build;
		file = data.file;
		timestamp = data.timestamp;
		playtime = data.playtime;
		prologue = data.prologue;
		final = data.final;
		tutorial = data.tutorial;
		demo = data.demo;
		isAutoSave = data.isAutoSave;
		easyMode = data.easyMode;
		noAchievementMode = data.noAchievementMode;
		reachMaxDaysPass = data.reachMaxDaysPass;
		requiredDLCs = data.requiredDLCs != null ? new List<int>(data.requiredDLCs) : new List<int>();
		leaderName = data.leaderName;
		raceType = data.raceType;
		backgroundType = data.backgroundType;
		callingType = data.callingType;
		ambitionType = data.ambitionType;
		curNode = data.node;
		daystamp = data.daystamp;
		startdaystamp = data.startdaystamp;
	}
}
