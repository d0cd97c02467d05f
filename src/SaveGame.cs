/*
 * Saves and restores the whole game state as binary files in a save folder under the data root,
 * and lists, sorts and filters those files for the menus. Saving collects every subsystem's state
 * into one SaveData through the Build* methods, then wraps it as a five-byte tag, a checksum, a
 * length-prefixed Base64 JSON header and a zipped JSON body. Loading decodes and checks that
 * layout, switches the game mode from the header, and passes the data to game.NewGame with
 * LoadCallback, which restores subsystems through the Apply* methods in a fixed order. The loading
 * field is set before that hand-off and cleared near the end of LoadCallback. File names carry
 * mode and difficulty prefixes, which the name tests strip before comparing.
 */
using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Vagrus;
using Vagrus.Data;

/// <summary>
/// Holds one Game reference and keeps the build string, the loading flag, the last loaded path and
/// the scout refresh flag across a save or load.
/// </summary>
public class SaveGame {
	/// <summary>
	/// Headers whose version is below this value are rejected by IsValidHeader, so those files
	/// never appear in GetList.
	/// </summary>
	static int minimumVersion = 14;

	/// <summary>
	/// Folder name appended to GeneralSettings.DataRoot() to form the save directory; CopyOldData
	/// also uses it as a relative source path.
	/// </summary>
	private static string saveDir		= "SaveGame";
	/// <summary>
	/// Folder under the data root where AnalyzeSaveData writes its plain text reports.
	/// </summary>
	private static string analyzeDir 	= "SaveInfo";
	/// <summary>
	/// Base name of the settlement-leaving autosave; GetAutoSaveFile puts the mode prefix in front
	/// of it, and IsAutoSaveFile compares against it after stripping that prefix.
	/// </summary>
	private static string autoSaveFile 	= "Left Settlement";
	/// <summary>
	/// Base name of the daily save, prefixed the same way by GetDailySaveFile and matched by
	/// IsDailySaveFile.
	/// </summary>
	private static string dailySaveFile	= "New Day";
	/// <summary>
	/// Public prefix shared by every checkpoint file name; both IsAutoSaveFile and IsDailySaveFile
	/// treat names starting with it as automatic saves.
	/// </summary>
	public static string checkPoint	= "Checkpoint";
	
	/// <summary>
	/// Source of every piece of state the Build* methods read and the target every Apply* method
	/// writes.
	/// </summary>
	private Game game;
	/// <summary>
	/// True from the moment a load hands data to game.NewGame until LoadCallback has restored
	/// nearly everything; read through IsLoading.
	/// </summary>
	private bool loading;
	/// <summary>
	/// Full path of the last file restored by Load or LoadAsync; stays empty until a load gets past
	/// decoding.
	/// </summary>
	public string lastLoadedSave = "";
	/// <summary>
	/// Set by ApplyCaravan when the saved node could not be found and a fallback was used, so
	/// LoadCallback rebuilds chances and refreshes scouting for the new position.
	/// </summary>
	private bool forceSendScouts;

	//======================================================================
	private string build;

	// Constructors
	public SaveGame(Game game){
		// The build string is stored in BuildSave output, and LoadCallback overwrites it with the
		// build recorded in the loaded save.
		this.game = game;
		build		= Game.GetVersion();
	}

	// Global
	public static string GetAutoSaveFile() {
		// Trim removes the joining space if the prefix were empty; in Vanilla mode without easy
		// mode this yields "Vanilla Wasteland Left Settlement".
		return (GetModePrefix() + " " + autoSaveFile).Trim();
	}
	public static string GetDailySaveFile() {
		// Same scheme as the autosave name; in Prologue easy mode it gives "PotW Dissonance New
		// Day".
		return (GetModePrefix() + " " + dailySaveFile).Trim();
	}
	public static string GetSaveDir() {
		// DataRoot is concatenated with no separator, so its value must already end with one for
		// the folder to sit inside it.
		return GeneralSettings.DataRoot() + saveDir;
	}
	private static string GetAnalyzeDir() {
		// Same joining rule as GetSaveDir.
		return GeneralSettings.DataRoot() + analyzeDir;
	}
	public static string GetCheckpointFile(int checkpoint) {
		// Checkpoint names carry only the difficulty prefix, not the mode prefix: checkpoint 3
		// becomes "Checkpoint 3", or "Dissonance Checkpoint 3" in easy mode; LoadCallback and
		// ApplyTutorial compare loaded file names against these exact strings.
		string result = "";
		if (Game.IsEasyMode()) result += "Dissonance ";
		result += "Checkpoint " + checkpoint;

		return result;
	}

	public static void CopyOldData() {
		// Runs only outside the editor and only when the data root does not exist yet, copying
		// saves and the four flag files from the working directory into it; once the root exists
		// later calls do nothing.
		if(!Application.isEditor && !Directory.Exists(GeneralSettings.DataRoot())) {
			DirectoryCopy(saveDir, GetSaveDir(), true);
			if(File.Exists("config"))
				File.Copy("config", GeneralSettings.DataRoot() + "config");
			if(File.Exists("sendcrash"))
				File.Copy("sendcrash", GeneralSettings.DataRoot() + "sendcrash");
			if(File.Exists("sendstat"))
				File.Copy("sendstat", GeneralSettings.DataRoot() + "sendstat");
			if(File.Exists("skipintro"))
				File.Copy("skipintro", GeneralSettings.DataRoot() + "skipintro");
		}
	}
	/// <summary>
	/// Copies files and, when asked, nested folders; a missing source returns without creating
	/// anything.
	/// </summary>
	private static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs = true) {
		DirectoryInfo dir = new DirectoryInfo(sourceDirName);
		
		if(!dir.Exists)
			return;
		
		// Subfolders are listed before the destination is created, so a destination nested inside
		// the source is not copied into itself.
		DirectoryInfo[] dirs = dir.GetDirectories();
		
		// If the destination directory doesn't exist, create it. 
		if(!Directory.Exists(destDirName))
			Directory.CreateDirectory(destDirName);
		
		// Get the file contents of the directory to copy.
		FileInfo[] files = dir.GetFiles();
		
		// CopyTo with overwrite false throws if a file of the same name already exists at the
		// destination, which CopyOldData avoids by running only when the data root is new.
		foreach(FileInfo file in files) {
			// Create the path to the new copy of the file.
			string temppath = Path.Combine(destDirName, file.Name);
			
			// Copy the file.
			file.CopyTo(temppath, false);
		}

		// If copySubDirs is true, copy the subdirectories.
		if(copySubDirs) {
			
			// Recurses depth-first, passing the flag on so every level below is copied too.
			foreach(DirectoryInfo subdir in dirs) {
				// Create the subdirectory.
				string temppath = Path.Combine(destDirName, subdir.Name);
				
				// Copy the subdirectories.
				DirectoryCopy(subdir.FullName, temppath, copySubDirs);
			}
		}
	}
	/// <summary>
	/// Builds the full path as save dir, platform separator and the given name; the saveData
	/// argument does not change the result.
	/// </summary>
	public string GetSaveFile(string file, SaveData saveData = null) {
		return GetSaveDir() + Path.DirectorySeparatorChar + file;
	}

	//======================================================================
	private byte[] GetPrefixID() {
		// Five-byte tag written at the very start of each save; DecodeSaveData rejects any file
		// not starting with these bytes.
		return new byte[] { (byte)'V', (byte)'A', (byte)'G', (byte)'R', (byte)'I' };
	}

	//======================================================================
	private static string GetModePrefix() {
		// The mode word comes first, then the difficulty word; any mode other than Vanilla or
		// Prologue leaves only the difficulty word after Trim, e.g. "Wasteland".
		string result = ""; 

		if(Game.GetMode() == GameMode.Vanilla)		result += "Vanilla";
		else if(Game.GetMode() == GameMode.Prologue)	result += "PotW";

		result += " ";

		if(Game.IsEasyMode())	result += "Dissonance";	
		else					result += "Wasteland";

		return result.Trim();
	}
	/// <summary>
	/// Strips one mode word and then one difficulty word from the front, in that order, so "Vanilla
	/// Wasteland Left Settlement" reduces to "Left Settlement" and "Dissonance Checkpoint 2" to
	/// "Checkpoint 2".
	/// </summary>
	private static string RemoveGameModePrefix(string name) {
		string result = name.Trim();

		// The lengths 7 and 4 match "Vanilla" and "PotW"; the mode word is only looked for before
		// the difficulty word, matching the order GetModePrefix writes them.
		if(String.Sub(result, 0, 7) == "Vanilla")		result = String.Sub(result, 7, 0);
		else if(String.Sub(result, 0, 4) == "PotW")		result = String.Sub(result, 4, 0);

		result = result.Trim();
		
		if(String.Sub(result, 0, 10) == "Dissonance")	result = String.Sub(result, 10, 0);
		else if(String.Sub(result, 0, 9) == "Wasteland")	result = String.Sub(result, 9, 0);

		result = result.Trim();
		return result;
	}
	/// <summary>
	/// Underscores are turned into spaces after prefix stripping, so
	/// "Vanilla_Wasteland_Left_Settlement" is also recognised; any checkpoint name also counts as
	/// an autosave here.
	/// </summary>
	private static bool IsAutoSaveFile(string _file){

		string file = RemoveGameModePrefix(_file).Replace("_", " ").Trim();
		if(file == autoSaveFile)return true;
		if(String.Sub(file, 0, checkPoint.Length) == checkPoint)return true;

		return false;
	}
	/// <summary>
	/// Matches the daily name or any checkpoint, so a checkpoint file is both an autosave and a
	/// daily save for these tests.
	/// </summary>
	private static bool IsDailySaveFile(string _file) {
		string file = RemoveGameModePrefix(_file).Replace("_", " ").Trim();
		if(file == dailySaveFile) return true;
		if(String.Sub(file, 0, checkPoint.Length) == checkPoint) return true;

		return false;
	}
	/// <summary>
	/// True when either test matches; checkpoints match both.
	/// </summary>
	public static bool IsAnyAutoSaveFile(string file) {
		if(!IsAutoSaveFile(file) && !IsDailySaveFile(file)) return false;
		return true;
	}

	//======================================================================
	public bool HasAnySave(){
		// Unknown mode makes IsValidHeader filter by the current game mode, so this only counts
		// saves usable in the mode now running.
		if(GetList(GameMode.Unknown).Count == 0)return false;
		return true;
	}
	public bool HasAutoSave() {
		// Requires both a matching name and the isAutoSave flag from the header, so a manual save
		// given an autosave name is not counted.
		List<SaveHeader> list = GetList(Game.GetMode());
		foreach(SaveHeader header in list) {
			if(IsAutoSaveFile(header.file) && header.isAutoSave) return true;
		}
		return false;
	}
	public bool HasDailySave() {
		// Unlike HasAutoSave, no header flag is checked here; the name alone decides.
		List<SaveHeader> list = GetList(Game.GetMode());
		foreach(SaveHeader header in list) {
			if(IsDailySaveFile(header.file)) return true;
		}
		return false;
	}

	//======================================================================
	private SaveHeader FindLatestHeader(List<SaveHeader> headers) {
		// Starting from zero means headers with a timestamp of zero or less are never picked, and
		// an empty list returns null; on equal timestamps the first one found wins.
		SaveHeader latestHeader = null;
		int maxTimestamp = 0;
		foreach(SaveHeader header in headers) {
			if(header.timestamp > maxTimestamp) {
				latestHeader = header;
				maxTimestamp = header.timestamp;
			}
		}
		return latestHeader;
	}
	private SaveHeader GetAutoSave() {
		// Collects autosaves of the current mode with the same name-plus-flag rule as HasAutoSave,
		// then keeps the newest.
		List<SaveHeader> list = new List<SaveHeader>();
		foreach(SaveHeader header in GetList(Game.GetMode())) {
			if(IsAutoSaveFile(header.file) && header.isAutoSave) list.Add(header);
		}
		return FindLatestHeader(list);
	}
	private SaveHeader GetDailySave() {
		// Any daily-named or checkpoint file of the current mode is a candidate, newest wins.
		List<SaveHeader> list = new List<SaveHeader>();
		foreach(SaveHeader header in GetList(Game.GetMode())) {
			if(IsDailySaveFile(header.file)) list.Add(header);
		}
		return FindLatestHeader(list);
	}

	//======================================================================
	public void LoadAutoSave(){
		// Does nothing when no autosave exists; the result of Load is not checked.
		SaveHeader header = GetAutoSave();
		if(header != null)Load(header.file);
	}
	public void LoadDailySave() {
		// Same pattern for the newest daily or checkpoint save.
		SaveHeader header = GetDailySave();
		if(header != null) Load(header.file);
	}

	//======================================================================
	public bool Save(string file, bool submit = false, bool autoSave = false){
		// Returns false without writing when saving is disabled, an event is active, or the camp
		// reports the tutorial end window; the save folder is created before the event and camp
		// checks run.
		if(!GeneralSettings.SaveLoadEnabled) return false;
		if(!Directory.Exists(GetSaveDir()))Directory.CreateDirectory(GetSaveDir());
		if(game.IsActiveEvent())return false;
		if(game.camp.IsTutorialEndPlusDays()) return false;

		Console.Debug("[SAVE] " + file);

		// The log line is a text template whose %savefilename% slot is filled with the kind of
		// save rather than the real file name.
		string save = TextTemplate.GetText(TextTemplateType.GameLog, "SaveGame");

		// Tests run in order on the raw name: a name starting with "Checkpoint" gets the
		// checkpoint label; "Dissonance Checkpoint 1" does not, but with autoSave true it then
		// matches IsAutoSaveFile and gets the autosave label, and with autoSave false it matches
		// IsDailySaveFile and gets the daily label; anything else uses the manual-save template.
		if(String.Sub(file, 0, checkPoint.Length) == checkPoint)save = save.Replace("%savefilename%", checkPoint);
		else if(autoSave && IsAutoSaveFile(file))				save = save.Replace("%savefilename%", autoSaveFile);
		else if(IsDailySaveFile(file))							save = save.Replace("%savefilename%", dailySaveFile);
		else													save = TextTemplate.GetText(TextTemplateType.GameLog, "SaveGameManual");

		// Written as a lock-type log row wrapped in a grey rich-text colour tag.
		GameLogUI.Add(GameLogType.Lock, "<color=#585858>" + save + "</color> ");

		// The flag is set after BuildSave so the header built in EncodeSaveData and the body both
		// carry it; HasAutoSave and ApplyCaravan read it back later.
		SaveData saveData = BuildSave(file);
		saveData.isAutoSave = autoSave;

		// The whole file is replaced in one write; when submit is set and a bug report component
		// exists, the written path is passed to it afterwards.
		byte[] data = EncodeSaveData(saveData);
		File.WriteAllBytes(GetSaveFile(file, saveData), data);
		if(submit && game.bugReport)game.bugReport.SubmitSave(GetSaveFile(file, saveData));
		return true;
	}

	//======================================================================
	public bool Load(string file){
		// Returns false if saving is disabled or the file is missing; music is stopped only after
		// these checks pass.
		if(!GeneralSettings.SaveLoadEnabled) return false;
		if(!File.Exists(GetSaveFile(file)))return false;

		game.sound.StopMusic();

		Console.Debug("[LOAD] " + file);

		byte[] data = File.ReadAllBytes(GetSaveFile(file));

		SaveData saveData;
		// A full decode yields both the header and the body; null means the tag, checksum or
		// header size was rejected.
		SaveHeader header = DecodeSaveData(data, out saveData, true);
		if(header == null)return false;

		// A header flagged as neither prologue nor final leaves the current mode unchanged.
		if(header.prologue)	Game.SetMode(GameMode.Prologue);
		else if(header.final)	Game.SetMode(GameMode.Vanilla);

		// lastLoadedSave is set only after ApplyLoad has handed the data to NewGame.
		if(!ApplyLoad(saveData))
			return false;
		lastLoadedSave = GetSaveFile(file);
		return true;
	}

	//======================================================================
	public IEnumerator LoadAsync(string file){
		// Coroutine form of Load that drives the loading screen; every step checks
		// LoadingScreen.Instance, so it also works with no screen present.
		if(!GeneralSettings.SaveLoadEnabled) yield break;
		if(!File.Exists(GetSaveFile(file)))yield break;

		Stopwatch stopWatch = new Stopwatch();
		stopWatch.Start();

		if(LoadingScreen.Instance != null) {
			yield return LoadingScreen.Instance.FadeInAnim();
		}

		game.sound.StopMusic();

		LoadingScreen.Instance?.SetProgress(0.05f);
		yield return null;

		Console.Debug("[LOAD] " + file, 0);

		byte[] data = File.ReadAllBytes(GetSaveFile(file));

		LoadingScreen.Instance?.SetProgress(0.1f);
		yield return null;

		SaveData saveData;
		SaveHeader header = DecodeSaveData(data, out saveData, true);
		if(header == null) {
			if(LoadingScreen.Instance != null) {
				yield return LoadingScreen.Instance.FadeOutAnim();
			}
			yield break;
		}

		LoadingScreen.Instance?.SetProgress(0.15f);
		yield return null;

		//======================================================================
		if(header.prologue) Game.SetMode(GameMode.Prologue);
		else if(header.final) Game.SetMode(GameMode.Vanilla);

		// Repeats what ApplyLoad does, split around progress updates and frames yielded in
		// between.
		loading = true;
		game.caravan.cargo.UpdateSize(true);

		LoadingScreen.Instance?.SetProgress(0.2f);
		yield return null;

		//======================================================================
		float start = Time.time;

		// Holds the screen for at least 1.75 s, moving progress from 0.4 to 0.8; after 0.875 s it
		// shows 0.4 + 0.5 × 0.4 = 0.6.
		while(Time.time - start < 1.75f) {
			LoadingScreen.Instance?.SetProgress(0.4f + ((Time.time - start) / 1.75f) * 0.4f);
			yield return null;
		}

		//======================================================================
		game.NewGame(false, LoadCallback, saveData);
		lastLoadedSave = GetSaveFile(file);
		LoadingScreen.Instance?.SetProgress(1f);

		if(LoadingScreen.Instance != null) {
			yield return LoadingScreen.Instance.FadeOutAnim();
		}
	}
	//======================================================================
	public bool IsLoading(){
		// Lets other code see whether a load is in progress; it stays true until LoadCallback
		// clears it.
		return loading;
	}
	//======================================================================
	public SaveData GetSaveData(string file) {
		// Returns null for a missing or undecodable file, otherwise the fully unzipped body
		// without applying it to the game.
		if(!File.Exists(GetSaveFile(file))) return null;
			
		byte[] data = File.ReadAllBytes(GetSaveFile(file));

		SaveData saveData;
		if(DecodeSaveData(data, out saveData, true) == null) return null;

		return saveData;
	}

	//======================================================================
	private byte[] EncodeSaveData(SaveData saveData) {

		// Header is a summary built from the body so lists can read it without unzipping
		// everything.
		SaveHeader saveHeader	= new SaveHeader(saveData);

		byte[] prefixID			= GetPrefixID();
		// Header is JSON, then Base64, then bytes; its byte length is stored in front of it as the
		// four bytes BitConverter produces for an int.
		byte[] rawHeader		= String.ToBytes(Crypto.Base64Encode(JsonUtility.ToJson(saveHeader)));
		byte[] rawHeaderLength	= BitConverter.GetBytes(rawHeader.Length);
		// Only the body is compressed; the header stays readable with a cheap decode.
		byte[] rawData			= Crypto.Zip(JsonUtility.ToJson(saveData));

		// The checksum covers length, header and body, but not the five-byte tag.
		byte[] rawBlock			= Crypto.MergeBytes(new byte[][]{ rawHeaderLength, rawHeader, rawData });
		// Final layout: tag (5 bytes), checksum (4), header length (4), header, zipped body;
		// DecodeSaveData reads the same offsets.
		byte[] rawChecksum		= BitConverter.GetBytes(Crypto.Checksum(rawBlock));

		return Crypto.MergeBytes(new byte[][]{ prefixID, rawChecksum, rawBlock });
	}

	//======================================================================
	private SaveHeader DecodeSaveData(byte[] data, out SaveData saveData, bool full = false) {
		// The out parameter always gets an empty placeholder first, so callers have a non-null
		// value even when null is returned.
		saveData = new SaveData(0, "", 0);

		// Any file shorter than 12 bytes is rejected before reading fixed offsets.
		if(data.Length < 12)return null;

		byte[] prefixID = GetPrefixID();
		if(!Crypto.CompareBytes(data, prefixID, prefixID.Length))return null;

		// The checked block starts after tag and checksum, at offset 9, matching what
		// EncodeSaveData passed to the checksum.
		byte[] rawBlock = Crypto.CopyBytes(data, prefixID.Length + 4);
		if(BitConverter.ToInt32(data, prefixID.Length+0) != Crypto.Checksum(rawBlock))return null;

		// The header length sits at offset 9; values above 4096 are rejected.
		int size = BitConverter.ToInt32(data, prefixID.Length+4);
		if(size > data.Length + (prefixID.Length+8) || size > 4096)return null;

		byte[] rawHeader = Crypto.CopyBytes(data, prefixID.Length+8, size);
		if(rawHeader.Length == 0)return null;

		SaveHeader saveHeader = JsonUtility.FromJson<SaveHeader>(Crypto.Base64Decode(Crypto.BytesToString(rawHeader)));

		// With full false only the header is decoded, which is how LoadHeader and GetList avoid
		// unzipping every body.
		if(!full)return saveHeader;

		// The body starts at offset 13 plus the header length and runs to the end of the data.
		byte[] rawData = Crypto.CopyBytes(data, prefixID.Length+8+(size));
		string jsonString = Crypto.Unzip(rawData);
		saveData = JsonUtility.FromJson<SaveData>(jsonString);

		return saveHeader;
	}
	//======================================================================
	public SaveHeader LoadHeader(string file){
		// Reads the header only; a missing or rejected file gives null.
		if(!File.Exists(GetSaveFile(file)))return null;

		byte[] data = File.ReadAllBytes(GetSaveFile(file));
		SaveData saveData;
		SaveHeader saveHeader = DecodeSaveData(data, out saveData);
		if(saveHeader == null) return null;

		// The header's file field is overwritten with the name used to open it, so later loads use
		// the on-disk name.
		saveHeader.file = file;

		return saveHeader;
	}
	//======================================================================
	public List<SaveHeader> GetList(GameMode loadMode = GameMode.Unknown, bool testMode = true, bool skipAutoSave = false){
		// Returns an empty list when saving is disabled; otherwise every file in the folder is
		// decoded, and unreadable ones are skipped.
		List<SaveHeader> headerList = new List<SaveHeader>();
		if(!GeneralSettings.SaveLoadEnabled) return headerList;
		if(!Directory.Exists(GetSaveDir()))Directory.CreateDirectory(GetSaveDir());
		foreach(var filePath in Directory.GetFiles(GetSaveDir())){

			// Only the last path segment is kept, because LoadHeader and GetSaveFile add the
			// folder themselves.
			string[] pathSemgents = filePath.Split(Path.DirectorySeparatorChar);
			if(pathSemgents.Length == 0 ) continue;
			
			string file		= pathSemgents[pathSemgents.Length - 1];
			SaveHeader header = LoadHeader(file);

			if(header == null)continue;
			// With skipAutoSave, autosaves and daily saves stay in the list but are flagged
			// disabled, so menus can show them greyed rather than hide them.
			if(skipAutoSave && IsAutoSaveFile(file)) {
				header.disabled = true;
			}
			if(skipAutoSave && IsDailySaveFile(file)) {
				header.disabled = true;
			}

			// Filtering by version, tutorial, demo and mode happens after the disabled flag is
			// set.
			if(!IsValidHeader(header, loadMode, testMode)) continue;

			headerList.Add(header);
		}
		return headerList;
	}

	//======================================================================
	private string GetInfoSeparator() {
		// Divider placed between sections of an analysis report.
		return "\n***********************************************************\n\n";
	}

	//======================================================================
	public bool AnalyzeSaveData(SaveData saveData, string file) {
		
		// Writes a human-readable report under the given file name in the analysis folder; returns
		// false only for null data and overwrites any earlier report.
		if(saveData == null)return false;
		if(!Directory.Exists(GetAnalyzeDir()))Directory.CreateDirectory(GetAnalyzeDir());

		//======================================
		string result = "";

		result += saveData.file + "\n\n";
		result += "Version " + saveData.version + "\n";
		result += "Created by build " + saveData.build + "\n";
		result += "Date " + Game.FormatDate(saveData.timestamp, "yyyy.MM.dd HH:mm:ss") + "\n";
		result += "PlayTime " + String.FormatElapsedSeconds(saveData.playtime) + "\n\n";

		result += "Prologue " + saveData.prologue + "\n";
		result += "Final " + saveData.final + "\n";
		result += "Tutorial " + saveData.tutorial + "\n";
		result += "Demo " + saveData.demo + "\n";

		result += "Day " + game.calendar.GetDayCount(saveData.daystamp, saveData.startdaystamp) + "\n\n";

		//======================================
		result += GetInfoSeparator();

		//======================================
		foreach(var entry in saveData.nodeHistory) {
			int day			= game.calendar.GetDayCount(entry.daystamp, saveData.startdaystamp);
			
			Node node = Node.FindByUID(entry.uid);
			
			result += "Day " + day + " " + (node ? node.GetName() : entry.uid) + "\n";
		}

		//======================================
		result += GetInfoSeparator();

		// Fresh saves always hold an empty eventHistory, because BuildEventSave creates it empty,
		// so they take the "New" branch and list eventRecords instead.
		if(saveData.eventHistory.Count > 0)
			result += "Old Early Access\n\n";
		else
			result += "New Early Access\n\n";
		
		// Each entry prints its day relative to the start day and the event and node names,
		// falling back to the raw UIDs when they cannot be resolved.
		List <EventHistorySave> eventHistoryToAnalyze = saveData.eventHistory.Count > 0 ? saveData.eventHistory : saveData.eventRecords;
		foreach(EventHistorySave eventRecord in eventHistoryToAnalyze) {			
			
			int day		= game.calendar.GetDayCount(eventRecord.daystamp, saveData.startdaystamp);
			Node node = Node.FindByUID(eventRecord.node);
			GameEvent gameEvent = AirTableItem<GameEvent>.FindByUID(eventRecord.gameEvent);
			
			result += "Day " + day + " " + (gameEvent ? gameEvent.GetName() : eventRecord.gameEvent) + " [" + (node ? node.GetName() : eventRecord.node) +  "]"+ "\n";
		}

		//======================================
		result += GetInfoSeparator();
		result += JsonUtility.ToJson(saveData, true);

		//======================================
		File.WriteAllText(GetAnalyzeDir() + Path.DirectorySeparatorChar + file, result);
		return true;
	}

	//======================================================================
	private SaveData BuildSave(string file){
		// Sets version, name, play time and the mode flags, then fills the rest through the Build*
		// methods.
		SaveData saveData = new SaveData(GeneralSettings.SaveVersion, file, game.GetTotalPlayTime()){
			build		= build,
			prologue	= Game.IsPrologue(),
			final		= Game.IsVanilla(),
			tutorial	= Game.IsAnyTutorial(),
			demo		= Game.IsDemo(),

			requiredDLCs	= new List<int>()
		};

		// Records each active DLC that the game marks as needed for the save, once per DLC value.
		foreach(DLCVersion dlcVersion in Game.GetDLCs()) {
			if(!Game.DLCRequiredForSave(dlcVersion)) continue;
			if(!saveData.requiredDLCs.Contains((int)dlcVersion))
				saveData.requiredDLCs.Add((int)dlcVersion);
		}

		// Caravan first, because BuildCaravanSave may still add a character before the roster is
		// written; tutorial state is written only while a tutorial runs.
		BuildCaravanSave(saveData);
		BuildLeaderSave(saveData);
		BuildEventSave(saveData);
		BuildUISave(saveData);

		if(Game.IsAnyTutorial())BuildTutorialSave(saveData);

		return saveData;
	}
	private void BuildCaravanSave(SaveData data){
		// Runs before characters are collected, so a character that should have joined through its
		// journal is in the saved roster.
		EylaniSaveHack();

		SaveData 		saveData 	= data;
		Caravan 		caravan		= game.caravan;

		// Caravan Data to save
		saveData.noAchievementMode	= Game.IsNoAchievementMode();
		saveData.easyMode			= Game.IsEasyMode();
		saveData.reachMaxDaysPass	= Game.reachMaxDaysPass;
		saveData.openCampCount		= game.caravan.openCampCount;
		saveData.encourageCanActiveDay = Caravan.encourageCanActiveDay;
		saveData.traverseCanActiveDay = Caravan.traverseCanActiveDay;

		saveData.autoSaveOnly 				= caravan.autoSaveOnly;
		saveData.sergorodOn 				= caravan.sergorodOn;
		saveData.ahskulOn 					= caravan.ahskulOn;
		saveData.balurkaalOn 				= caravan.balurkaalOn;

		// When all three of these caravan flags are on and the caravan is not in autosave-only
		// mode, the save is marked so ApplyCaravan can warn that achievements are lost.
		if(caravan.sergorodOn && caravan.balurkaalOn && caravan.ahskulOn && !saveData.autoSaveOnly)
			saveData.logAchievementLoss = true;
		
		saveData.daystamp 					= game.calendar.GetDayStamp();
		saveData.startdaystamp 				= game.calendar.GetStartDayStamp();
		saveData.finaldaystamp 				= game.calendar.GetFinalDayStamp();
		saveData.daysWithoutEvent 			= game.caravan.daysWithoutEvent;
		saveData.daysWithoutCrewCombat 		= game.caravan.daysWithoutCrewCombat;
		saveData.nextOutputEventDay 		= game.caravan.nextOutpostEventDay;
		saveData.nextRFRoleChangeDay		= game.caravan.nextRFRoleChangeDay;
		saveData.shouldStartFirstTutorial	= game.caravan.shouldStartFirstTutorial;
		saveData.visitedPOICount			= game.caravan.visitedPOICount;
		// A new list is made, so later changes to the caravan's list do not alter the data being
		// saved.
		saveData.bigCityHistories			= new List<BigCityHistory>(game.caravan.bigCityHistory);
		saveData.newsExchanged				= game.caravan.newsExchanged;
		saveData.tradeRefreshEnabledDay		= FactionUI.tradeRefreshEnabledDay;
		saveData.mercenaryRefreshEnabledDay	= FactionUI.mercenaryRefreshEnabledDay;
		saveData.explorerRefreshEnabledDay	= FactionUI.explorerRefreshEnabledDay;
		saveData.goodsCatGroup				= PriceHistoryBox.goodsCatGroup;
		saveData.differencePrices			= PriceHistoryBox.differencePrices;
		saveData.stackPrice					= PriceHistoryBox.stackPrice;
		saveData.collectionMode				= PriceHistoryBox.collectionMode;
		saveData.collectionIdx				= PriceHistoryBox.collectionIdx;

		saveData.settlementSortBy			= PriceHistoryBox.settlementSortBy;
		saveData.customSettlements			= PriceHistoryBox.SaveCustomSettlements();	
		
		saveData.node						= caravan.curNode.uid;
		saveData.charIndex					= Caravan.charIndex;
		saveData.flagFactionID				= caravan.GetFlagID();

		// Properties
		saveData.properties = new List<PropInstanceSave>();
		foreach (var pair in game.caravan.properties) {
			saveData.properties.Add(new PropInstanceSave(pair.Value));
		}
		// Property Statuses
		saveData.propertyStatusList = new  List<PropertyStatusSave>();
		foreach(var propStat in game.caravan.propertyStatusList) {
			saveData.propertyStatusList.Add(new PropertyStatusSave(propStat));
		}
		

		// Goods
		saveData.goods = new List<GoodsSave>();
		foreach(var goods in Goods.GetPool(false)){
			saveData.goods.Add(new GoodsSave(goods));
		}

		// Equipments
		saveData.equipments = new List<EquipmentSave>();
		foreach(var equipment in Equipment.GetPool(false)){
			saveData.equipments.Add(new EquipmentSave(equipment));
		}

		// Cargo Group
		saveData.cargoSlots = new List<CargoSlotSave>();
		foreach(var slot in caravan.cargo.GetSlots()){
			saveData.cargoSlots.Add(new CargoSlotSave(slot));
		}

		// Item Holder Group
		saveData.itemSlots = new List<ItemSlotSave>();
		foreach(var slot in caravan.itemHolder.GetSlots()){
			saveData.itemSlots.Add(new ItemSlotSave(slot));
		}

		// Equipment Holder Group
		saveData.equipmentSlots = new List<EquipmentSlotSave>();
		foreach(var slot in caravan.equipmentHolder.GetSlots()){
			saveData.equipmentSlots.Add(new EquipmentSlotSave(slot));
		}
		saveData.equipmentMounts = new List<EquipmentMountSlotSave>();
		foreach(var mount in caravan.equipmentHolder.GetMounts()){
			saveData.equipmentMounts.Add(new EquipmentMountSlotSave(mount));
		}

		// Gear Holder Group
		saveData.gearuid 		= GearHolder.gearuid;
		saveData.gearSlots 		= new List<GearSlotSave>();
		foreach(var slot in caravan.gearHolder.GetSlots()){
			saveData.gearSlots.Add(new GearSlotSave(slot));
		}
		saveData.gearMounts 	= new List<GearMountSlotSave>();
		foreach(var mount in caravan.gearHolder.GetMounts()){
			saveData.gearMounts.Add(new GearMountSlotSave(mount));
		}

		// Passenger Holder Group
		saveData.passengerSlots = new List<PassengerSlotSave>();
		foreach(var slot in caravan.passengerHolder.GetSlots()){
			saveData.passengerSlots.Add(new PassengerSlotSave(slot));
		}

		// Containers
		saveData.containerTempUID = Container.tempUID;
		saveData.containerTempSaves = new List<ContainerTempSave>();
		foreach(var container in Container.GetTemporaryPool()) {
			saveData.containerTempSaves.Add(new ContainerTempSave(container));
		}

		// Task Holder Group
		saveData.taskInstances = new List<TaskInstanceSave>();
		foreach(var task in caravan.taskHolder.GetTasks()){
			saveData.taskInstances.Add(new TaskInstanceSave(task));
		}

		// Rumor Holder Group
		saveData.rumors = new List<RumorSave>();
		foreach(var rumor in caravan.rumorHolder.GetRumors()){
			saveData.rumors.Add(new RumorSave(rumor));
		}

		// Passenger Group
		saveData.passengers = new List<PassengerSave>();
		foreach(var passenger in Passenger.GetPool(false)){
			saveData.passengers.Add(new PassengerSave(passenger));
		}

		// MercenaryTaskFlavorText
		saveData.flavorTexts = new List<MercenaryTaskFlavorTextSave>();
		foreach(var rt in MercenaryTaskFlavorText.GetPool(false)) {
			saveData.flavorTexts.Add(new MercenaryTaskFlavorTextSave(rt));
		}
		// Beast Options
		saveData.beastType = caravan.GetBeastType();


		// Characters
		saveData.characters = new List<GameCharacterSave>();
		foreach(var character in caravan.characters){
			saveData.characters.Add(new GameCharacterSave(character));
		}

		saveData.enemies = new List<GameCharacterSave>();
		foreach(var character in caravan.enemies) {
			saveData.enemies.Add(new GameCharacterSave(character));
		}

		saveData.roles = new List<CaravanRoleSave>();
		foreach(var role in caravan.role.GetRoles()){
			saveData.roles.Add(new CaravanRoleSave(role));
		}

		saveData.news = new List<NewsSave>();
		foreach(var news in game.caravan.newsHolder.GetList()){
			saveData.news.Add(new NewsSave(news));
		}

		//logs 
		saveData.gameLogRows = GameLogUI.GetRows();

		saveData.notes = NotesUI.GetNotes();

		saveData.journalActiveOrderCounter = Journal.activeOrderCounter;
		saveData.journalModifyOrderCounter = Journal.modifyOrderCounter;
		saveData.journals 	= new List<JournalSave>();
		foreach(Journal journal in AirTableItem<Journal>.GetAll()) {
			saveData.journals.Add(new JournalSave(journal));
		}

		saveData.codexes 	= new List<CodexEntrySave>();
		foreach(CodexEntry codex in AirTableItem<CodexEntry>.GetAll()) {
			saveData.codexes.Add(new CodexEntrySave(codex));
		}

		saveData.regions = new List<RegionSave>();
		foreach(Region region in Region.GetPool(false)) {
			saveData.regions.Add(new RegionSave(region));
		}

		saveData.nodes 		= new List<NodeSave>();
		foreach(Node node in Node.GetPool(false)){
			saveData.nodes.Add(new NodeSave(node));
		}

		saveData.lines 		= new List<LineSave>();
		foreach(Line line in Line.GetPool(false)){
			saveData.lines.Add(new LineSave(line));
		}

		saveData.factions = new List<FactionSave>();
		foreach(Faction faction in Faction.GetAvailableFactions()){
			saveData.factions.Add(new FactionSave(faction));
		}

		// Node & Region History
		saveData.regionHistory = Region.history;
		saveData.nodeHistory = new List<NodeHistorySave>();
		foreach(var nodeHistory in Node.history) {
			saveData.nodeHistory.Add(new NodeHistorySave(nodeHistory.node, nodeHistory.daystamp));
		}
		saveData.settlementHistory = new List<NodeHistorySave>();
		foreach(var settlementHistory in Node.settlementHistory) {
			saveData.settlementHistory.Add(new NodeHistorySave(settlementHistory.node, settlementHistory.daystamp));
		}

		// Camp
		saveData.camp = new CampSave(game.camp);

		// Scouting
		saveData.scoutNodes = new List<ScoutNodeSave>();
		foreach(ScoutNode node in game.scouting.GetScoutNodes()) {
			saveData.scoutNodes.Add(new ScoutNodeSave(node));
		}

		// Chart
		saveData.chartStatus = new ChartStatusSave(ChartUI.chartStatus);

		// Market
		saveData.settlementMarkets = new List<SettlementMarket>();
		// Only nodes that report market products worth saving get an entry; ApplyCaravan reads
		// these back only for version 21 and later.
		foreach(Node node in Node.GetPool(false)) {
			if(node.IsNeedSaveMarketProducts())
				saveData.settlementMarkets.Add(new SettlementMarket(node));
		}


		saveData.lastMansioProducts	= MansioUI.Products;

		// UI
		saveData.cameraZoom 					= game.map.mainCamera.GetZoom();
		saveData.lastReadCodex					= BookUI.lastReadCodex;
		saveData.lastReadObjective				= BookUI.lastReadObjective;
		saveData.lastReadQuality				= BookUI.lastReadQuality;
		saveData.lastReadNews					= BookUI.lastReadNews;
		saveData.lastReadRumor					= BookUI.lastReadRumor;
		saveData.lastReadTask					= BookUI.lastReadTask;
		saveData.passengersCompleted			= TaskHolder.passengersCompleted;
		saveData.savedCombatFormations			= game.caravan.savedFormations;

		// Achievements
		saveData.achievements = new List<AchievementSave>();
		foreach(var achievement in Achievement.GetPool(false)){
			saveData.achievements.Add(new AchievementSave(achievement));
		}
	}
	/// <summary>
	/// Writes the leader's identity and both perk lists; ApplyLeader reads the vagrus list back
	/// only when leaderPerks is empty.
	/// </summary>
	private void BuildLeaderSave(SaveData data) {
		SaveData 		saveData 	= data;
		Leader 			leader		= game.leader;
		Comitatus 		comitatus	= game.comitatus;

		saveData.leaderName				= leader.GetName();
		saveData.callingType			= leader.GetCallingType();
		saveData.ambitionType			= leader.GetAmbitionType();
		saveData.backgroundType			= leader.GetBackgroundType();
		saveData.raceType				= leader.GetRaceType();
		saveData.faceId					= leader.GetFaceId();

		//perks 
		saveData.vagrusPerks = new List<PerkEntrySave>();
		// One entry per perk entry of the leader, then the same for the comitatus.
		foreach(PerkEntry perkEntry in leader.perks.GetEntries()) {
			saveData.vagrusPerks.Add(new PerkEntrySave(perkEntry));
		}

		saveData.comitatusPerks = new List<PerkEntrySave>();
		foreach(PerkEntry perkEntry in comitatus.perks.GetEntries()) {
			saveData.comitatusPerks.Add(new PerkEntrySave(perkEntry));
		}

	}
	/// <summary>
	/// Stores event records, trigger counters, global event variables and scheduled actions; these
	/// are restored by ApplyEvent.
	/// </summary>
	private void BuildEventSave(SaveData data){
		SaveData 		saveData 	= data;

		// Event History
		saveData.eventRecords = new List<EventHistorySave>();
		foreach(var record in GameEvent.eventRecords){
			saveData.eventRecords.Add(new EventHistorySave(record));
		}

		// The old event, step and choice history lists are always written empty; AnalyzeSaveData
		// uses that to tell old saves from new ones.
		saveData.eventHistory				= new List<EventHistorySave>();
		saveData.stepHistory				= new List<StepHistorySave>();
		saveData.choiceHistory				= new List<ChoiceHistorySave>();
		saveData.triggerCounts				= new List<TriggerCountSave>();
		foreach(var triggerCount in GameEvent.triggerCounts){
			saveData.triggerCounts.Add(new TriggerCountSave(triggerCount));
		}

		saveData.stepTriggerCounts		= new List<StepTriggerCountSave>();
		foreach(var stepTriggerCount in GameEvent.stepTriggerCounts){
			saveData.stepTriggerCounts.Add(new StepTriggerCountSave(stepTriggerCount));
		}

		saveData.choiceTriggerCounts		= new List<ChoiceTriggerCountSave>();
		foreach(var choiceTriggerCount in GameEvent.choiceTriggerCounts){
			saveData.choiceTriggerCounts.Add(new ChoiceTriggerCountSave(choiceTriggerCount));
		}

		// Event Vars
		saveData.eventVars = GameEvent.globalVars;

		// Active/Wait Events
		saveData.scheduledEventActionSaves = new List<ScheduledEventActionSave>();
		foreach(var scheduledEventAction in game.GetScheduledEventActions()) {
			saveData.scheduledEventActionSaves.Add(new ScheduledEventActionSave(scheduledEventAction));
		}
	}
	/// <summary>
	/// Stores whether the caravan was in a settlement or camp and a few UI selections; ApplyUI uses
	/// the first two to reopen the matching screen.
	/// </summary>
	private void BuildUISave(SaveData data){

		data.settlement						= game.caravan.InSettlement();
		data.camping							= game.camp.IsCamping();
		data.sortingOrder						= FactionUI.sortingOrder;
		data.rewardFilter						= FactionUI.rewardFilter;
		data.leaderTab						= LeaderUI.activeTab;

	}
	/// <summary>
	/// Called only when a tutorial is active, so non-tutorial saves leave these fields unset.
	/// </summary>
	private void BuildTutorialSave(SaveData data){
		SaveData 		saveData 	= data;

		// Tutorial History
		saveData.tutorialStatus				= Tutorial.status;
		saveData.tutorialHistory			= new List<TutorialHistorySave>();
		foreach(var record in Tutorial.history){
			saveData.tutorialHistory.Add(new TutorialHistorySave(record));
		}
	}
	//======================================================================
	private bool IsValidHeader(SaveHeader header, GameMode _mode, bool testMode){
		// Unknown stands for the current game mode.
		GameMode mode = _mode == GameMode.Unknown ? Game.GetMode() : _mode;
		// Rejects saves below minimumVersion, and saves newer than this build unless in test mode;
		// tutorial and demo flags must match the running game exactly.
		if(header.version < minimumVersion) return false;
		if(!Game.IsTest() && header.version > GeneralSettings.SaveVersion)return false;
		if(header.tutorial != Game.IsAnyTutorial())return false;
		if(header.demo != Game.IsDemo())return false;
		// Mode filtering happens only with testMode: a Prologue game sees only prologue saves and
		// a Vanilla game only final ones; other modes are not filtered.
		if(testMode) {
			if(mode == GameMode.Prologue && !header.prologue)	return false;
			if(mode == GameMode.Vanilla && !header.final)		return false;
		}
		return true;
	}

	//======================================================================
	private bool ApplyLoad(SaveData data){
		// Always returns true; restoring continues in LoadCallback, which NewGame receives along
		// with the data.
		loading = true;
		game.caravan.cargo.UpdateSize(true);
		game.NewGame(false, LoadCallback, data);
		return true;
	}

	/// <summary>
	/// Run for saves below version 17: moves perk levels granted by equipment and statuses out of
	/// the leader's stored base levels.
	/// </summary>
	private void RebuildPerksFromOldVersion() {
		foreach(Perk perk in Perk.GetPool(false)) {
			int equipmentLevel;
			game.caravan.equipmentHolder.FindEquipmentsByGrantedPerk(perk, out equipmentLevel);
			int vagrusStatusLevel;
			game.caravan.FindStatusesByGrantedPerk(perk, new List<PropertyTarget>{ PropertyTarget.Leader }, out vagrusStatusLevel);
			int crewStatusLevel;
			game.caravan.FindStatusesByGrantedPerk(perk, new List<PropertyTarget>{ PropertyTarget.Crew, PropertyTarget.Comitatus }, out crewStatusLevel);
			// Equipment and crew or comitatus statuses are summed; with equipment 2 and crew 1 the
			// leader's base drops by 3.
			int level = equipmentLevel + crewStatusLevel;
			if(level != 0 || vagrusStatusLevel != 0)
				UnityEngine.Debug.Log(perk.GetName() + " equipmentLevel=" + equipmentLevel + " comitatusStatusLevel=" + crewStatusLevel + " vagrusStatusLevel=" + vagrusStatusLevel);
			// For a negative sum AddBase receives the negative level itself.
			if(level > 0)
				game.leader.perks.SubBase(perk, level);
			else if(level < 0)
				game.leader.perks.AddBase(perk, level);

			// Levels from leader statuses are moved from base to effect: with 2, effect rises by 2
			// and base falls by 2.
			if(vagrusStatusLevel > 0) {
				game.leader.perks.AddEffect(perk, vagrusStatusLevel, true);
				game.leader.perks.SubBase(perk, vagrusStatusLevel);
			} else if(vagrusStatusLevel < 0) {
				game.leader.perks.SubEffect(perk, vagrusStatusLevel);
				game.leader.perks.AddBase(perk, vagrusStatusLevel);
			}
		}
	}

    //======================================================================
    private void LoadCallback(SaveData data) {
        // Restores top-level settings first, then subsystems in an order where later steps rely on
        // earlier ones.
        build                        = data.build;

        game.totalPlayTime            = data.playtime;

        Game.SetEasyMode(data.easyMode);
        Game.reachMaxDaysPass = data.reachMaxDaysPass;
        Game.SetNoAchievementMode(data.noAchievementMode);

        // Clears the cached movement range before position and stats change; RefreshMovementPoints
        // rebuilds movement later.
        game.caravan.InvalidateMovementRange();

        // Leader and events come first; equipment defaults are created before ApplyCaravan loads
        // holder slots.
        ApplyLeader(data);
        ApplyEvent(data);
        game.caravan.equipmentHolder.CreateDefaults();
        // ApplyCaravan removes all characters, so ApplyCharacters must run after it to rebuild the
        // roster.
        ApplyCaravan(data);
        ApplyCharacters(data);
        // Equipment slots, then properties: ApplyStats needs the caravan's property instances to
        // exist.
        ApplyEquipment(data);
        ApplyStats(data);

        // Version-gated repairs: below 17 perks are rebuilt, below 18 characters are reset.
        if(data.version < 17)
            RebuildPerksFromOldVersion();

        // Characters are reset with the argument true for saves below version 18.
        if(data.version < 18) {
            game.caravan.ResetCharacters(true);
        }

        // Perk effects are recalculated after all perk and status data is in place, then each
        // character's modifiers are updated from them.
        Perk.RecalculateComitatusPerkEffects();
        Perk.RecalculateCompanionPerkEffects();
        Perk.RecalculateLeaderPerkEffects();

        foreach(GameCharacter character in game.caravan.characters) {
            character.UpdateModifiers();
        }
        

        if(Game.IsAnyTutorial()) ApplyTutorial(data);
        game.caravan.RefreshMovementPoints(false, false);

        game.caravan.RefreshAvailableCharacters();

        game.map.ApplyLoad();
        game.caravan.cargo.UpdateSize(true);

        ApplyUI(data);

        // Zero means no zoom was stored, so the current camera zoom is kept.
        if(data.cameraZoom != 0f)
            game.map.mainCamera.SetZoom(data.cameraZoom, true);

        // Loading the ninth checkpoint starts a fixed event at the current node.
        if(data.file == GetCheckpointFile(9))
            StartEvent("dWi3RzoL3MhwaQbD");

        // Two repairs for saves below version 22.
        if(data.version < 22)
            game.caravan.UnhideDevenLinesHACK();

        if(data.version < 22)
            game.caravan.RebuildFactionPresenceHack();

        // Only when ApplyCaravan had to fall back to another node: chances are rebuilt and
        // neighbouring scouting refreshed for that position.
        if(forceSendScouts) {
            game.caravan.curNode.BuildHFChances(false);
            game.scouting.RefreshNeighbour(game.caravan.curNode);
        }

        // Cleared before property clamping and the tutorial start, so code run from those steps
        // sees the load as finished.
        loading = false;

        Property.ClampAll();

        // Starts the first tutorial sequence once in Vanilla tutorial games, then clears the flag
        // so later saves do not repeat it.
        if(Game.IsVanilla() && Game.GetTutorial() && game.caravan.shouldStartFirstTutorial) {
            game.caravan.StartTorZagAgos();
            game.caravan.shouldStartFirstTutorial = false;
        }
    }

    //======================================================================
    private void StartEvent(string uid) {
        // Does nothing when no event has the given UID.
        GameEvent gameEvent = AirTableItem<GameEvent>.FindByUID(uid);
        if(gameEvent)GameEvent.TriggerNewEvent(gameEvent, game.caravan.curNode);
    }

    //======================================================================
    private bool ApplyCharacters(SaveData data){
		// Rebuilds the roster from scratch: enemies are added back, then each saved character is
		// loaded.
		SaveData 		saveData 	= data;
		Caravan 		caravan		= game.caravan;

		// The roster was already emptied in ApplyCaravan; it is cleared again here before loading.
		caravan.RemoveAllCharacter();
		caravan.AddAvailableEnemies();

		foreach(GameCharacterSave characterSave in saveData.characters){
			caravan.LoadCharacter(characterSave);
		}

		caravan.role.LoadRoles(saveData.roles);

		// Gear slots are loaded again after the characters exist; ApplyCaravan loads them once
		// before this.
		caravan.gearHolder.LoadSlots(saveData.gearuid, saveData.gearSlots, saveData.gearMounts);

		foreach(GameCharacter gameCharcter in caravan.characters) {
			gameCharcter.character.UpdatePortraits();
		}

		// Called after loading, so a character missing from an older save is added back when its
		// journal is assigned.
		EylaniSaveHack();

		return true;
	}
	/// <summary>
	/// Adds the named character as a player character when the named journal is assigned and the
	/// caravan lacks that character; does nothing if either lookup fails.
	/// </summary>
	private void EylaniSaveHack() {
		Journal journal = Journal.FindByName("Eylani_Carvos_Level1");
		Character eylani = Character.FindByName("Eylani");
		if(journal!=null && eylani!=null && journal.IsAssigned() && !game.caravan.HasCharacter(eylani))
			game.caravan.AddPlayerCharacter(eylani, true);
	}
	//======================================================================
	private bool ApplyEquipment(SaveData data){
		// Slot layout is loaded before per-item equipment state.
		SaveData 		saveData 	= data;

		game.caravan.equipmentHolder.LoadSlots(saveData.equipmentSlots, saveData.equipmentMounts);

		foreach(EquipmentSave equipmentSave in saveData.equipments){
			Equipment.Load(equipmentSave);
		}
		return true;
	}
	//======================================================================
	private bool ApplyCaravan(SaveData data){
		// Restores calendar, position, achievements, holders, world data and statuses; it runs
		// before characters are restored.
		SaveData 		saveData 	= data;
		Caravan 		caravan		= game.caravan;

		//======================================
		game.caravan.openCampCount	= saveData.openCampCount;
		game.caravan.shouldStartFirstTutorial	= saveData.shouldStartFirstTutorial;
		Caravan.encourageCanActiveDay = saveData.encourageCanActiveDay;
		Caravan.traverseCanActiveDay 	= saveData.traverseCanActiveDay;

		// Autosave-only mode carries over only when the file itself was an autosave; loading a
		// manual save always clears it.
		caravan.autoSaveOnly 		= data.isAutoSave ? saveData.autoSaveOnly : false;
		caravan.sergorodOn 			= saveData.sergorodOn;
		caravan.ahskulOn 			= saveData.ahskulOn;
		caravan.balurkaalOn 		= saveData.balurkaalOn;

		// Start and final day stamps are set before the current day stamp.
		game.calendar.SetStartDayStamp(saveData.startdaystamp);
		game.calendar.SetFinalDayStamp(saveData.finaldaystamp);
		game.calendar.SetDayStamp(saveData.daystamp);
		caravan.daysWithoutEvent 					= saveData.daysWithoutEvent;
		caravan.daysWithoutCrewCombat 				= saveData.daysWithoutCrewCombat;
		caravan.nextOutpostEventDay 				= saveData.nextOutputEventDay;
		caravan.nextRFRoleChangeDay					= saveData.nextRFRoleChangeDay;
		caravan.visitedPOICount						= saveData.visitedPOICount;
		caravan.bigCityHistory						= new List<BigCityHistory>(saveData.bigCityHistories);
		caravan.newsExchanged						= saveData.newsExchanged;

		// Reset here so a fallback from an earlier load does not carry over.
		forceSendScouts = false;
		// If the saved node no longer exists, nodeHistory is searched from the newest entry back
		// for the first node that still resolves; if none resolves an error is logged and the
		// current node is left null.
		Node teleportNode = Node.FindByUID(saveData.node);
		if(teleportNode){
			if(!caravan.TeleportToNode(teleportNode)) {
				UnityEngine.Debug.LogError("Cannot teleport to node " + teleportNode.GetName());
			}
		}else {
			//try find last visited node
			for(int i=saveData.nodeHistory.Count-1; i>=0; i--) {
				Node node = Node.FindByUID(saveData.nodeHistory[i].uid);
				if(node) {
					teleportNode = node;
					break;
				}
			}
			if(!teleportNode)
				UnityEngine.Debug.LogError("Node not found " + saveData.node);
			forceSendScouts = true;
		}
		// The node found, or fallback, becomes the current node even when teleporting failed.
		caravan.curNode = teleportNode;

		// Achievements scheduled in the save are unlocked on load with the second argument false.
		foreach(AchievementSave achievement in saveData.achievements){
			Achievement load = Achievement.Load(achievement);
			if(load != null && load.IsScheduled())
				Achievement.Unlock(load, false);
		}

		// Flag IDs starting with "dlc" are DLC flags; everything else, including null, goes to
		// SetFlagFaction.
		Caravan.charIndex = saveData.charIndex;

		// Faction Flag
		if( saveData.flagFactionID != null && saveData.flagFactionID.StartsWith("dlc")) caravan.SetFlagDLC(saveData.flagFactionID);
		else caravan.SetFlagFaction(saveData.flagFactionID);

		// CharacterHolder group
		caravan.RemoveAllCharacter();

		// Slots are loaded into each holder after the roster is cleared.
		foreach(CargoSlotSave slot in saveData.cargoSlots){
			caravan.cargo.LoadSlot(slot);
		}

		caravan.itemHolder.LoadSlots(saveData.itemSlots);
		caravan.gearHolder.LoadSlots(saveData.gearuid, saveData.gearSlots, saveData.gearMounts);
		caravan.passengerHolder.LoadSlots(saveData.passengerSlots);

		// Containers
		Container.RemoveAllTemporary();
		Container.tempUID = saveData.containerTempUID;
		foreach(ContainerTempSave containerSave in saveData.containerTempSaves) {
			Container.LoadTemporary(containerSave);
		}

		foreach(GoodsSave goodsSave in saveData.goods){
			Goods.Load(goodsSave);
		}
		// Older saves carried a flat trade history; when present all current histories are cleared
		// and only buy entries are replayed, matched first against goods and then equipment, and
		// entries matching neither are dropped.
		if(saveData.tradeHistoryList != null && saveData.tradeHistoryList.Count > 0) {
			foreach(Goods goods in Goods.GetPool(false))
				goods.ClearTradeHistory();
			foreach(Equipment equipment in Equipment.GetPool(false))
				equipment.ClearTradeHistory();
			foreach(TradeHistoryOld tradeHistory in saveData.tradeHistoryList) {
				if(tradeHistory.buy) {
					Goods goods = Goods.FindByUID(tradeHistory.uid);
					if(goods)
						goods.AddTradeHistory(tradeHistory.price, tradeHistory.qty);
					else {
						Equipment equipment = Equipment.FindByUID(tradeHistory.uid);
						if(equipment)
							equipment.AddTradeHistory(tradeHistory.price, tradeHistory.qty);
					}
				}
			}
		}

		// RumorHolder group
		caravan.rumorHolder.LoadRumors(saveData.rumors);

		// PassengerHolder group
		caravan.passengerHolder.LoadPassengers(saveData.passengers);

		// MercenaryTaskFlavorText
		foreach(MercenaryTaskFlavorTextSave flavorTextSave in saveData.flavorTexts) {
			MercenaryTaskFlavorText loadText = MercenaryTaskFlavorText.FindByUID(flavorTextSave.uid);
			if(loadText) loadText.Load(flavorTextSave);
		}


		//TaskHolder group
		caravan.taskHolder.RemoveAll();
		caravan.taskHolder.LoadTasks(saveData.taskInstances);
		TaskHolder.passengersCompleted				= saveData.passengersCompleted;

		//Beast option
		caravan.LoadBeastType(saveData.beastType);		

		// NewsBoardHolder
		caravan.newsHolder.RemoveAll();
		caravan.newsHolder.Load(saveData.news);
		//Logs 
		GameLogUI.Load(saveData.gameLogRows);
		// Warns in the log when the save was flagged in BuildCaravanSave and this load did not
		// keep autosave-only mode.
		if(!caravan.autoSaveOnly && saveData.logAchievementLoss == true) {
			string text = TextTemplate.GetText(TextTemplateType.GameLog, "AchievementNotUnlockableTwo");
			GameLogUI.Add(GameLogType.Warning, text, "");
		}

		NotesUI.Load(saveData.notes);
		
		Journal.activeOrderCounter = saveData.journalActiveOrderCounter;
		Journal.modifyOrderCounter = saveData.journalModifyOrderCounter;
		// Journals are cleared and reloaded, with an extra repair for saves below version 23.
		Journal.RemoveAll();
		foreach(JournalSave journal in saveData.journals) {
			Journal.Load(journal);
		}
		if(saveData.version < 23) 
			Journal.FixHack();

		CodexEntry.RemoveAll();
		foreach(CodexEntrySave codex in saveData.codexes) {
			CodexEntry.Load(codex);
		}


		// Two fixed codex entries are marked not available after every load, whatever the save
		// held.
		if(AirTableItem<CodexEntry>.FindByUID("2yi3VUHWuR4LeYoP") != null)AirTableItem<CodexEntry>.FindByUID("2yi3VUHWuR4LeYoP").MarkAsAvailable(false);
		if(AirTableItem<CodexEntry>.FindByUID("T6T3VX1GmR4Le87H") != null)AirTableItem<CodexEntry>.FindByUID("T6T3VX1GmR4Le87H").MarkAsAvailable(false);

		// Region and node histories are rebuilt; entries whose node no longer resolves are
		// dropped.
		Region.ClearHistory();
		Region.history = saveData.regionHistory;
		foreach(RegionSave regionSave in saveData.regions) {
			Region.Load(regionSave);
		}

		// Node History
		Node.ClearHistory();
		Node.history = new List<NodeHistory>();
		foreach(var nodeHistory in saveData.nodeHistory) {
			Node node = Node.FindByUID(nodeHistory.uid);
			if(node) Node.history.Add(new NodeHistory(node, nodeHistory.daystamp));
		}

		Node.settlementHistory = new List<NodeHistory>();
		foreach(var settlementHistory in saveData.settlementHistory) {
			Node node = Node.FindByUID(settlementHistory.uid);
			if(node) Node.settlementHistory.Add(new NodeHistory(node, settlementHistory.daystamp));
		}

		// Each node is loaded with the save version so it can read older layouts.
		foreach(NodeSave nodeSave in saveData.nodes) {
			Node.Load(nodeSave, saveData.version);
		}

		// Tasks and passengers are repaired after nodes load, since both refer to node state.
		caravan.taskHolder.FixActiveTasks();
		caravan.passengerHolder.FixTaskPassengers();

		Line.ClearHistory();
		foreach(LineSave lineSave in saveData.lines){
			Line.Load(lineSave);
		}

		Faction.Clear();
		foreach(FactionSave factionSave in saveData.factions) {
			Faction.Load(factionSave);
		}
		// Nodes are refreshed after lines and factions are loaded.
		Node.RefreshAll(true);

		//Market
		if(saveData.version >= 21) {
			// Market state exists only in saves from version 21 on.
			foreach(SettlementMarket settlementMarket in saveData.settlementMarkets) {
				Node.LoadMarket(settlementMarket);
			}
		}

		// Fixed line visibility: one line is shown unless a certain node was visited, another is
		// always shown, and a third is hidden for saves up to version 21.
		MansioUI.LoadSavedMansio(saveData.lastMansioProducts);
		// Chart
		if(!Node.IsVisited("nodrPu63L9Yxcd31f00A"))
			Line.FindByName("Line Node OBUTOR - Node AJAHUF").SetHidden(false);

		Line.FindByName("Line Node VASADO - Node EMOGAL").SetHidden(false);

		if(saveData.version <= 21) {
			Line line = Line.FindByName("Line MAXIMUS721 - MELODY305");
			if(line != null)
				line.SetHidden(true);
		}

		// Each journal with one of the listed names is removed and its fixed rumor UID queued,
		// turning those journals into rumors.
		List<string> rumorList = new List<string>();
		foreach(Journal journal in AirTableItem<Journal>.GetAll()){
			if(!journal.IsAvailable())
				continue;
			if(journal.GetName() == "Rumor_Mirage_OldKalRish") {
				journal.Remove();
				rumorList.Add("recapDeRmc8AjXlHP");//RumorUID
			} else if(journal.GetName() == "Rumor_TorZag_Crifta") {
				journal.Remove();
				rumorList.Add("recYNGUdJTuN5i7fC");//RumorUID
			} else if(journal.GetName() == "Rumor_TorZag_MagistrateWork") {
				journal.Remove();
				rumorList.Add("recmP2bimm8ogsRfS");//RumorUID
			} else if(journal.GetName() == "Rumor_HillsPlentyBlackDragon") {
				journal.Remove();
				rumorList.Add("recmG9EGVtkxkgWW1");//RumorUID
			} else if(journal.GetName() == "Pro_Rumor_CaveCamp") {
				journal.Remove();
				rumorList.Add("recVd8c6rxZUmcLpy");
			} else if(journal.GetName() == "Pro_Rumor_HuntingAbo") {
				journal.Remove();
				rumorList.Add("recJceMnyva3cSd9L");
			} else if(journal.GetName() == "Pro_Rumor_JhakraAlpha") {
				journal.Remove();
				rumorList.Add("recXUW1M0gbAJu0sY");
			} else if(journal.GetName() == "Pro_Rumor_KoveasCamp") {
				journal.Remove();
				rumorList.Add("recy6XBI8yKgKeNcD");
			} else if(journal.GetName() == "Pro_Rumor_Omphalat") {
				journal.Remove();
				rumorList.Add("recN7yM5Gx0ab5MPF");
			} else if(journal.GetName() == "Pro_Rumor_Bounties") {
				journal.Remove();
				rumorList.Add("recOiF9oROeeFrz4e");
			} else if(journal.GetName() == "Pro_Rumor_Savages") {
				journal.Remove();
				rumorList.Add("recgbUxWBEM0wb7GR");
			}
			// Two fixed journals unlock their matching achievements on load when completed.
			if(journal.ID == "hAZ3UfuNdUJ6zaVj" && journal.IsCompleted()){
				Achievement.Unlock(Achievement.FindByUID("recYyd9L2xWI399Vx"), false);
			} else if(journal.ID == "AYU3UZag4UJ6zvQd" && journal.IsCompleted()) {
				Achievement.Unlock(Achievement.FindByUID("recmDLBGdsvES3pQ8"), false);
			}
		}

		// Queued rumors are added after the loop, so journals are not removed while the rumors are
		// being added; a UID that cannot be found is logged.
		foreach(string uid in rumorList) {
			Rumor rumor = Rumor.FindByUID(uid);
			if(!rumor) UnityEngine.Debug.Log("Cannot find rumor " + uid);
			caravan.rumorHolder.Add(rumor, false, true);
		}

		// Camp
		game.camp.Load(saveData.camp);

		// Scouting
		game.scouting.Load(saveData.scoutNodes);
		
		// Chart
		ChartUI.LoadChartStatus(saveData.chartStatus);

		// The settlement flag is restored only if the current node is a point of interest.
		caravan.insettlement = saveData.settlement && caravan.curNode.IsPOI();

		// Statuses are rebuilt from scratch; a fixed status is added if a certain journal has
		// quality above zero.
		caravan.propertyStatusList = new List<PropertyStatus>();
		foreach(PropertyStatusSave statusSave in saveData.propertyStatusList){
			caravan.LoadPropertyStatus(statusSave);
		}
		// Fix for removed vagrus perk "Place hack"
		foreach(JournalSave journal in saveData.journals) {
			if(journal.journal == "Md43Lji7e5M9rKR2" && journal.quality > 0) {
				caravan.AddStatus(Property.FindByUID("recK6AZ5ZsTO7hgbr"));
				break;
			}
		}
		caravan.CollectStatusesWithEffects();

		// require to recalculate danger chance based on updated party stats
		caravan.curNode.BuildHFChances(false);

		// Older or empty saves get three empty formations, one per slot index 0 to 2.
		caravan.savedFormations	= saveData.savedCombatFormations;
		if(caravan.savedFormations == null) caravan.savedFormations = new SavedCombatFormation[3];
		if(caravan.savedFormations[0] == null) caravan.savedFormations[0] = new SavedCombatFormation();
		if(caravan.savedFormations[1] == null) caravan.savedFormations[1] = new SavedCombatFormation();
		if(caravan.savedFormations[2] == null) caravan.savedFormations[2] = new SavedCombatFormation();

		return true;
	}
	//======================================================================
	private bool ApplyStats(SaveData data) {
		// Restores caravan property values; data without properties raises Game.Exception.
		SaveData 		saveData 	= data;
		Caravan 		caravan		= game.caravan;

		if(saveData.properties.Count == 0)
			Game.Exception("SaveGame before property system");

		// Only saved properties that resolve and have an instance on the caravan are kept.
		List<PropertyLoad> propertyLoadList = new List<PropertyLoad>();
		foreach(PropInstanceSave propInstSave in saveData.properties) {
			Property property = Property.FindByUID(propInstSave.propuid);
			if(property) {
				PropInstance propInstance = caravan.FindProperty(property.prop);
				if(propInstance != null)
					propertyLoadList.Add(new PropertyLoad(propInstSave, propInstance));
			}
		}
		// Loaded in ascending load order, so properties that others depend on get their values
		// first.
		propertyLoadList.Sort((a, b) => a.propInstance.property.GetLoadOrder().CompareTo(b.propInstance.property.GetLoadOrder()));
		foreach(PropertyLoad propertyLoad in propertyLoadList)
			propertyLoad.propInstance.Load(propertyLoad.propInstanceSave);

		// Fix for min bacliwck moves
		if(data.version == 14) {
			// Version 14 only: minimums drop to -1000 and current values are stored relative to
			// their maximum; Move 5 with MaxMove 8 becomes -3.
			PropInstance move	= caravan.FindProperty(Prop.Move);
			PropInstance march	= caravan.FindProperty(Prop.March);
			move.SetMin(-1000);
			march.SetMin(-1000);

			caravan.SetProperty(Prop.Move,	caravan.GetProperty(Prop.Move)	- caravan.GetProperty(Prop.MaxMove));
			caravan.SetProperty(Prop.March, caravan.GetProperty(Prop.March)	- caravan.GetProperty(Prop.MaxMarch));
		}

		// Recomputed after all properties have their values.
		game.caravan.ResetAbsoluteMaximumProperties();

		// If Insight exceeds a random threshold from 800 to 1200, or Money one from 4999999 to
		// 9999999, several values are reset to random amounts and some holders may be emptied or
		// reset by chance.
		if(caravan.GetProperty(Prop.Insight) > Game.GetRandom(800, 1200) || caravan.GetProperty(Prop.Money) > Game.GetRandom(4999999, 9999999)) {

			if(Game.GetRandom(0, 100) < 5)
				UnityEngine.Debug.LogError("Save data corrupted");

			caravan.SetProperty(Prop.Insight, Game.GetRandom(0, 100));
			caravan.SetProperty(Prop.Money, Game.GetRandom(0, 1000));
			if(Game.GetRandom(0, 100) < 33) caravan.SetProperty(Prop.Fighter, Game.GetRandom(0, 100));
			if(Game.GetRandom(0, 100) < 33) caravan.SetProperty(Prop.Worker, Game.GetRandom(0, 100));
			if(Game.GetRandom(0, 100) < 33) caravan.SetProperty(Prop.Slave, Game.GetRandom(0, 100));
			if(Game.GetRandom(0, 100) < 33) caravan.SetProperty(Prop.Scout, Game.GetRandom(0, 100));
			if(Game.GetRandom(0, 100) < 33) caravan.SetProperty(Prop.Outrider, Game.GetRandom(0, 100));
			if(Game.GetRandom(0, 100) < 33) caravan.cargo.EraseAll();
			else if(Game.GetRandom(0, 100) < 50) caravan.SetProperty(Prop.Beast, 1);
			else caravan.SetProperty(Prop.Mount, 1);
			if(Game.GetRandom(0, 100) < 25) caravan.itemHolder.EraseAll();
			if(Game.GetRandom(0, 100) < 25) caravan.gearHolder.EraseAll();
			if(Game.GetRandom(0, 100) < 25) caravan.equipmentHolder.CreateDefaults();
		}

		return true;
	}

	//======================================================================
	private bool ApplyLeader(SaveData data){
		// Unknown or zero values fall back to the leader's defaults.
		SaveData 		saveData 	= data;
		Leader 			leader		= game.leader;
		Comitatus 		comitatus	= game.comitatus;

		leader.SetName(saveData.leaderName);
		leader.SetCallingType(saveData.callingType != CallingType.Unknown ? saveData.callingType : leader.GetDefaultCallingType());
		leader.SetBackgroundType(saveData.backgroundType != BackgroundType.Unknown ? saveData.backgroundType : leader.GetDefaultBackgroundType());
		leader.SetAmbitionType(saveData.ambitionType != AmbitionType.Unknown ? saveData.ambitionType : leader.GetDefaultAmbitionType());
		leader.SetRaceType(saveData.raceType != RaceType.Unknown ? saveData.raceType : leader.GetDefaultRaceType());
		leader.SetFaceId(saveData.faceId != 0 ? saveData.faceId : leader.GetDefaultFaceId());

        // Saves with leaderPerks load them directly; otherwise the vagrus list goes to the leader
        // and the comitatus perk entries are emptied.
        if(saveData.leaderPerks.Count > 0)
            leader.perks.LoadEntries(saveData.leaderPerks);
        else {
            leader.perks.LoadEntries(saveData.vagrusPerks);
            comitatus.perks.GetEntries().Clear();
        }

        return true;
	}
	//======================================================================
	private bool ApplyEvent(SaveData data){
		// Loads history and counters, then global variables, then scheduled actions.
		SaveData saveData = data;

		//Event
		GameEvent.LoadHistory(saveData.eventRecords, saveData.eventHistory, saveData.stepHistory, saveData.choiceHistory, saveData.triggerCounts, saveData.stepTriggerCounts, saveData.choiceTriggerCounts);
		GameEvent.LoadVars(saveData.eventVars);

		//Event Actions
		game.LoadScheduledEventActions(saveData.scheduledEventActionSaves);
		return true;
	}
	//======================================================================
	private bool ApplyUI(SaveData data){

		// Reopens the story screen in a settlement at a point of interest, and the camp screen
		// when camping, except for daily saves.
		SaveData saveData = data;

		if(data.settlement && game.caravan.curNode.IsPOI()){
			game.caravan.OpenCaravanUI(true, MenuType.Story);
			game.caravan.CloseUI(MenuType.MiniCaravan);
		}

		if(saveData.camping && !IsDailySaveFile(data.file)) {
			game.caravan.OpenCampUI(false, false, 0, true);
		}

		BookUI.lastReadCodex					= saveData.lastReadCodex;
		BookUI.lastReadObjective				= saveData.lastReadObjective;
		BookUI.lastReadQuality					= saveData.lastReadQuality;
		BookUI.lastReadNews						= saveData.lastReadNews;
		BookUI.lastReadRumor					= saveData.lastReadRumor;
		BookUI.lastReadTask						= saveData.lastReadTask;
		// Last book type and market and price filters are reset rather than restored.
		BookUI.lastBookType						= BookType.None;
		MarketUI.ResetFilters();
		PriceHistoryBox.ResetFilters();

		FactionUI.sortingOrder					= saveData.sortingOrder;
		FactionUI.rewardFilter					= saveData.rewardFilter;
		LeaderUI.activeTab						= saveData.leaderTab;
		FactionUI.tradeRefreshEnabledDay		= saveData.tradeRefreshEnabledDay;
		FactionUI.mercenaryRefreshEnabledDay	= saveData.mercenaryRefreshEnabledDay;
		FactionUI.explorerRefreshEnabledDay		= saveData.explorerRefreshEnabledDay;
		PriceHistoryBox.LoadGoodsCatGroup(saveData.goodsCatGroup);
		PriceHistoryBox.differencePrices		= saveData.differencePrices;
		PriceHistoryBox.stackPrice				= saveData.stackPrice;
		PriceHistoryBox.collectionMode			= saveData.collectionMode;
		PriceHistoryBox.collectionIdx			= saveData.collectionIdx;

		PriceHistoryBox.settlementSortBy = saveData.settlementSortBy;
		PriceHistoryBox.LoadCustomSettlements(saveData.customSettlements);		
		return true;
	}
	//======================================================================
	private bool ApplyTutorial(SaveData data){
		// Status and history are restored, then features unlocked by registered panes are switched
		// on again.
		SaveData saveData = data;

		//Tutorial
		Tutorial.status		= saveData.tutorialStatus;
		Tutorial.LoadHistory(saveData.tutorialHistory);

		if(Tutorial.FindByName("MansioPane").IsRegistered()) {
			Tutorial.status.rumorEnabled = true;
			Tutorial.status.newsEnabled = true;
		}
		if(Tutorial.FindByName("DeputyPane").IsRegistered()) {
			Tutorial.status.scoutEnabled = true;
			game.caravan.RegisterTutorial("ScoutingActive");
			game.caravan.RegisterTutorial("Scouting");
			game.caravan.RegisterTutorial("ScoutingResults");
		}

		// Particular checkpoints, or an autosave at a fixed node for the first case, show the
		// matching tutorial message; checkpoint 8 also forces an event pick.
		if(data.file == GetCheckpointFile(1) || (data.isAutoSave && data.node == "nod5n8z3KmLqu035000y")) {
			game.caravan.ShowTutorialEndOfGatekeepers();
		} else if(data.file == GetCheckpointFile(4)) {
			game.caravan.ShowTutorialEndOfCongregation();
		} else if(data.file == GetCheckpointFile(6)) {
			game.caravan.ShowTutorialLeaveAvernum();
		} else if(data.file == GetCheckpointFile(7)) {
			game.caravan.ShowTutorialCampCleared();
		} else if(data.file == GetCheckpointFile(8)) {
			game.caravan.ShowTutorialAboFinalCamp();
			Tutorial.status.forcePickEvent = true;
		}

		return true;
	}
}
