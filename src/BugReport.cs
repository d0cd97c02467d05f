/*
 * Runs an in-game bug report form drawn with immediate-mode GUI and uploads reports as form posts.
 * Show opens the form behind a full-screen cover and disables game hotkeys. OnGUI redraws three
 * dropdowns, a description and contact fields on each pass, and enables Submit only once the
 * required choices are made. SubmitReport and SubmitSave build a text body plus attachments and
 * hand them to the PostThread coroutine, whose reply sets the flags that OnGUI turns into a status
 * message and a Continue button. Contact fields are kept as small files in the log folder, read in
 * Start and rewritten on each submit.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.IO;
using System.Collections.Generic;

public class BugReport : MonoBehaviour
{
	/// <summary>
	/// Read only in SubmitReport, for saveGame.lastLoadedSave, so it must be assigned before a
	/// report is submitted.
	/// </summary>
	public static Game game;
	/// <summary>
	/// Cap in characters on the joined archive logs: 524288*20 = 10,485,760. SubmitReport stops
	/// appending logs once the text passes it, then cuts the text to it.
	/// </summary>
	const int MAX_ARCHIVE_LOG_SIZE = 524288*20;

	/// <summary>
	/// Static, so every instance shares one open state. Show returns early when the requested state
	/// already holds, which keeps a second cover from being instantiated.
	/// </summary>
	public static bool open = false;

	private GameObject whiteCoverPrefab;
    private GameObject whiteCover;

    /// <summary>
    /// Endpoint for every post from PostThread, which appends its query parameters to it.
    /// </summary>
    private static string ReportPostURL = "https://reports.example/sendbugreport.php";
    private static string typoAirtableURL = "https://airtable.com/invite/l?inviteId=YOUR_INVITE_ID&inviteToken=YOUR_INVITE_TOKEN";

    private string description = "";
    private string email = "";
    private string discord = "";
	private string portaluser = "";

	private BugReportType reportType;
	private BugRelatedType relatedType;
	private BugPartType partType;

	/// <summary>
	/// Name of the control focused on the previous OnGUI pass. Comparing against it lets OnGUI act
	/// once per focus change rather than on every pass.
	/// </summary>
	private string lastFocus;

	private bool reportTypeOpen;
	private bool relatedTypeOpen;
	private bool partTypeOpen;

	/// <summary>
	/// submit stays true from the start of a form post until Continue after success or the next
	/// Show. PostThread sets submitSuccess or submitFail when the reply arrives, and OnGUI needs
	/// submit plus one of them before it shows Continue.
	/// </summary>
	bool submit = false;
	bool submitSuccess = false;
	bool submitFail = false;

	void Awake()
	{
		this.whiteCoverPrefab = Resources.Load("UI/Prefab/WhiteCover") as GameObject;
	}

	// Use this for initialization
	void Start()
	{
		// Each contact field is prefilled from a file that SubmitReport writes into the log
		// folder, so values survive restarts. A missing file gives an empty field.
		this.email = File.Exists(Console.GetLogDir() + "/email") ? File.ReadAllText(Console.GetLogDir() + "/email") : "";
		this.discord = File.Exists(Console.GetLogDir() + "/discord") ? File.ReadAllText(Console.GetLogDir() + "/discord") : "";
		this.portaluser = File.Exists(Console.GetLogDir() + "/portaluser") ? File.ReadAllText(Console.GetLogDir() + "/portaluser") : "";
	}

	/// <summary>
	/// Full reset, used only after a successful submit. The selections go back to their SelectOne
	/// values and the description is cleared, while the contact fields are kept.
	/// </summary>
	void ResetDefaults()
	{
		reportType = BugReportType.SelectOne;
		relatedType = BugRelatedType.SelectOne;
		partType = BugPartType.SelectOne;

		Initialize();

		description = "";
	}

	/// <summary>
	/// Closes the lists and clears submission state without touching entered text. Reopening after
	/// a failed submit therefore keeps the description and makes the form editable again.
	/// </summary>
	void Initialize()
	{
		reportTypeOpen = false;
		relatedTypeOpen = false;
		partTypeOpen = false;

		submit = false;
		submitFail = false;
		submitSuccess = false;
	}

	/// <summary>
	/// Wrapper used by the related-type list buttons; the header button calls String.EnumToReadable
	/// directly.
	/// </summary>
	string FormatRelatedType(BugRelatedType type)
    {
		return String.EnumToReadable<BugRelatedType>(type);
	}

	public void Show(bool show = true)
	{
		if (open == show)
        {
			return;
        }

		open = show;

		if (open)
		{
			// Hotkeys are off while the form is open, so keys typed into the fields don't reach
			// game actions. The else branch turns them back on.
			Game.hotKeysEnabled = false;

            whiteCover = GameObject.Instantiate(whiteCoverPrefab);
			// 32767 is the largest value a Canvas sorting order can hold, so the cover draws above
			// other canvases. It stays until Show(false) destroys it.
			whiteCover.GetComponent<Canvas>().sortingOrder = 32767;
			whiteCover.GetComponent<CanvasGroup>().alpha = 1f;


            Initialize();
            return;
        }
		else
        {
			Game.hotKeysEnabled = true;

			Destroy(whiteCover);
			whiteCover = null;
		}
	}

	// Update is called once per frame
	void Update()
	{
		if (!open)
        {
			return;
        }

        // Either the close input or pressing the bug report key again cancels the form. Entered
        // text is kept for the next Show.
        if (Game.IsCloseSafe(true) || Game.GetKeyDownSafe(KeyType.SendBugReport, true))
        {
            Console.KeyLog("SendBugReport");
            CancelReport();
        }
    }

    void OnGUI()
    {
        if (!open)
        {
            return;
        }

        Event e = Event.current;
        // Escape is handled straight from the GUI event so it also closes the form; the return
        // skips drawing for this pass.
        if (e.type == EventType.KeyDown && e.keyCode == KeyCode.Escape)
        {
            CancelReport();
            return;
        }


        // All sizes scale with screen height against 2160, times 3. At a height of 1080, scale is
        // 1.5, fontSize is (int)19.5 = 19, and a 200-unit button is 300 pixels wide.
        float scale = 3f * (Screen.height / 2160f);
        int fontSize = (int)(13f * scale);
        
        float pad = 20f * scale;
        float y = 20f * scale;
        
        float w = 200f * scale;
        float h = 30f * scale;
		float w600 = 600f * scale;
		float h80 = 80f * scale;
		
		float xm = 1.1f * w; // column spacing
		
		float ym5 = 1.6f * h;
		
		float yb = 1.25f * h;
		float yd = 1.05f * h;
		
		float syp2 = 10f * scale;
		float syp4 = 22f * scale;
		float syp6 = 90f * scale;

		GUIStyle buttonStyle = new GUIStyle(GUI.skin.button);
		buttonStyle.normal.textColor = Color.yellow;
		buttonStyle.alignment = TextAnchor.MiddleLeft;
		buttonStyle.wordWrap = false;
		buttonStyle.fontSize = fontSize;

		GUIStyle boldButtonStyle = new GUIStyle(GUI.skin.button);
		boldButtonStyle.normal.textColor = Color.white;
		boldButtonStyle.alignment = TextAnchor.MiddleLeft;
		boldButtonStyle.wordWrap = false;
		boldButtonStyle.fontSize = fontSize;
		
		GUIStyle textStyle = new GUIStyle(GUI.skin.label);
		textStyle.normal.textColor = Color.black;
		textStyle.fontSize = fontSize;

		GUIStyle redTextStyle = new GUIStyle(GUI.skin.label);
		redTextStyle.normal.textColor = new Color(1f, 0.33f, 0.33f);
		redTextStyle.fontSize = fontSize;

		// Disables every control drawn after this until GUI.enabled changes again, freezing the
		// form while a post is in flight.
		GUI.enabled = !submit;


		// typo
		float x = pad;
		GUI.Label(new Rect(x, y + 6f * scale, 500f * scale, h80), "Please log typos/wording flaws in our online tracker. Register using this button:", textStyle);
		if (GUI.Button(new Rect(x + 440f * scale, y, w, h), "Open tracker in browser", buttonStyle))
		{
			Application.OpenURL(typoAirtableURL);
		}
		

		GUI.Box(new Rect(x, y + 50f * scale, 800f * scale, 0f), "");
		y += syp6;
		x = pad;

		// form Label
		GUI.Label(new Rect(x, y, w, h80), "What are you reporting? *", textStyle);
		y += ym5;

		if (GUI.Button(new Rect(x, y, w, h), String.EnumToReadable<BugReportType>(reportType), buttonStyle))
		{
			// Clicking the header toggles its list, and the list is drawn below it on this same
			// pass.
			reportTypeOpen = !reportTypeOpen;
		}
		y += yb;

		if (reportTypeOpen)
		{
			// Opening one list closes the other two, so at most one list is expanded at a time.
			relatedTypeOpen = false;
			partTypeOpen = false;

			foreach (BugReportType i in System.Enum.GetValues(typeof(BugReportType)))
			{
                // The member with value 0 is the default shown on the header and is never offered
                // as a choice. Once a type is picked, it can return to that default only through
                // ResetDefaults.
                if ((int)i == 0)
                {
					continue; // skip first option
                }

				if (GUI.Button(new Rect(x, y, w, h), String.EnumToReadable<BugReportType>(i), boldButtonStyle))
				{
					reportType = i;
					reportTypeOpen = false;
				}
				y += yd;
			}
		}

            // The second column starts one column spacing right of the first and resets y to the
            // first column's top. At scale 1.5 that is x = 30 + 330 = 360, and the third column is
            // at 690.
            x = pad + xm;
            y = pad + syp6;

		    GUI.Label(new Rect(x, y, w, h80), "What is it related to?", textStyle);
		    y += ym5;

		    if (GUI.Button(new Rect(x, y, w, h), String.EnumToReadable<BugRelatedType>(relatedType), buttonStyle))
		    {
                relatedTypeOpen = !relatedTypeOpen;
		    }
            y += yb;

		    if (relatedTypeOpen)
		    {
                reportTypeOpen = false;
                partTypeOpen = false;

                foreach (BugRelatedType i in System.Enum.GetValues(typeof(BugRelatedType)))
                {
                    if ((int)i == 0)
                    {
                        continue; // skip first option
                    }
						
                    if (GUI.Button(new Rect(x, y, w, h), FormatRelatedType(i), boldButtonStyle))
                    {
                        relatedType = i;
                        relatedTypeOpen = false;
                    }
                    y += yd;
                }
            }

        x = pad + 2 * xm;
        y = pad + syp6;
			GUI.Label(new Rect(x, y, w, h80), "Which part of the game is it connected to? *", textStyle);
			y += ym5;

			if (GUI.Button(new Rect(x, y, w, h), String.EnumToReadable<BugPartType>(partType), buttonStyle))
			{
				partTypeOpen = !partTypeOpen;
			}
			y += yb;

			if (partTypeOpen)
			{
                reportTypeOpen = false;
                relatedTypeOpen = false;

                foreach (BugPartType i in System.Enum.GetValues(typeof(BugPartType)))
                {
                    if ((int)i == 0)
                    {
                        continue; // skip first option
                    }
                    if (GUI.Button(new Rect(x, y, w, h), String.EnumToReadable<BugPartType>(i), boldButtonStyle))
                    {
                        partType = i;
                        partTypeOpen = false;
                    }
                    y += yd;
                }
        }
        

		x = pad;
		// The description starts at a fixed y below the header buttons, whatever the columns grew
		// to, so an expanded list reaches into this area.
		y = pad + syp6 + ym5 + 60 * scale;


		// While any list is open, the description label and text area are not drawn, so the
		// expanded buttons don't share that space with another control.
		bool description_disabled = reportTypeOpen || partTypeOpen || relatedTypeOpen;
		if (!description_disabled)
		{
			GUI.Label(new Rect(x, y, w600, h80), "Description* (What When Where)", textStyle);
		}
		y += syp4;

		float w2 = 800f * scale;
		float h2 = 160f * scale;
		if (!description_disabled)
		{
			GUI.SetNextControlName("description");
			// 10000 is the most characters the text area accepts.
			description = GUI.TextArea(new Rect(x, y, w2, h2), description, 10000); // default Text-Input-Field
		}
		y += h2 + syp2;

		// When focus moves onto any of the four named text fields, every open list collapses. The
		// lastFocus check makes this fire once per change.
		if (GUI.GetNameOfFocusedControl() != lastFocus)
		{
			lastFocus = GUI.GetNameOfFocusedControl();
			string nof = GUI.GetNameOfFocusedControl();

			if (nof == "description" || nof == "email" || nof == "discord" || nof == "portaluser")
			{
				reportTypeOpen = false;
				relatedTypeOpen = false;
				partTypeOpen = false;
			}
		}

		float w3 = 400f * scale;
		float h3 = 33f * scale;

		GUI.Label(new Rect(x, y, w600, h80), "Email", textStyle);
		y += syp4;

		GUI.SetNextControlName("email");
		// Length caps: 64 characters for email and 32 for each of the next two fields.
		email = GUI.TextField(new Rect(x, y, w3, h3), email, 64);
		y += h3 + syp2;

		GUI.Label(new Rect(x, y, w600, h80), "Discord", textStyle);
		y += syp4;

		GUI.SetNextControlName("discord");
		discord = GUI.TextField(new Rect(x, y, w3, h3), discord, 32);
		y += h3 + syp2;

		GUI.Label(new Rect(x, y, w600, h80), "Game portal user name", textStyle);
		y += syp4;

		GUI.SetNextControlName("portaluser");
		portaluser = GUI.TextField(new Rect(x, y, w3, h3), portaluser, 32);
		y += h3 + syp2;


		GUI.Label(new Rect(x, y, w600, h80), "Log, save file and config information are going to get automatically attached.", textStyle);
		y += 25f;

		float w4 = 150f * scale;
		float h4 = 30f * scale;

		// Submit needs a description that isn't only whitespace, a report type and a part type.
		// The related choice is optional, matching the labels that carry an asterisk.
		bool descriptionSet = description.Trim().Length > 0;
		GUI.enabled = !submit
				&& descriptionSet
				&& reportType != BugReportType.SelectOne
				&& partType != BugPartType.SelectOne;
		if (GUI.Button(new Rect(x, y, w4, h4), "Submit Report"))
		{
			SubmitReport();
		}

		GUI.enabled = !submit;
		if (GUI.Button(new Rect(x + w4+20*scale, y, w4, h4), "Cancel"))
        {
			CancelReport();
		}
		y += h4 + 20 * scale;

		// While waiting for a reply, both result flags are false, so neither message nor Continue
		// shows.
		GUI.enabled = submit;
		if (submitSuccess)
		{
			GUI.Label(new Rect(x, y, 1000f * scale, 60f * scale), "Submission successful!\nWe may reach out to you to learn more about the issue you've just pointed out.\nThank you for your feedback!", textStyle);
		} 
		else if (submitFail)
        {
			GUI.Label(new Rect(x, y, 1000f * scale, 60f * scale), "Submission failed! Please try again later.\nIf the issue persists, it may be due to your security setup or internet connection. Please contact us via our Testing channel on our Discord server.\nThank you and sorry for this inconvenience!", redTextStyle);
        }

		y += 60f * scale;
		
		if (submit && (submitSuccess || submitFail) && GUI.Button(new Rect(x, y, w4, h4), "Continue"))
		{
			Continue();
		}
	}

	/// <summary>
	/// Gathers the form values, save file and logs into one text body plus separate attachment
	/// fields, starts the upload and locks the form. The type prefix is joined straight onto the
	/// body for PostThread's data field.
	/// </summary>
	void SubmitReport()
	{
		string type = "rport";

		string postdata = "";
		string savegameid = "";
		string debuglogid = "";
		string archivelogid = "";
		string savegame = "";
		string debuglog = "";
		string archivelog = "";

		string currentSaveFile = game.saveGame.lastLoadedSave;
		string currentLog = File.Exists(Console.GetLogFile()) ? File.ReadAllText(Console.GetLogFile()) : "";
        List<string> crashLogs = Console.GetArchiveLogFiles("crash");
        List<string> archiveLogs = Console.GetArchiveLogFiles("debug");

        // Ids come from a fresh random Guid plus a fixed suffix, so the save, debug log and archive
        // log each get a distinct id, and the same id is used for the link text and the uploaded
        // field.
        savegameid = (currentSaveFile.Length > 0 && File.Exists(currentSaveFile)) ? Crypto.MD5(System.Guid.NewGuid().ToString()+"savegame") : "";
		// An empty id means no attachment of that kind, and the body then reads none for that
		// link.
		debuglogid = (currentLog.Length > 0) ? Crypto.MD5(System.Guid.NewGuid().ToString()+"debuglog") : "";
		archivelogid = (archiveLogs.Count > 0) ? Crypto.MD5(System.Guid.NewGuid().ToString()+"archivelog") : "";
		string postdatalinks = "https://reports.example/editor/unitycrash/";

		postdata =
@"Date: " + Game.FormatDate(0, "yyyy.MM.dd HH:mm:ss") + @"

Report: " + String.EnumToReadable<BugReportType>(reportType) + @"
Related: " + String.EnumToReadable<BugRelatedType>(relatedType) + @"
Part: " + String.EnumToReadable<BugPartType>(partType) + @"

Description: " + description + @"

Email: " + email + @"
Discord: " + discord + @"
GamePortalUser: " + portaluser + @"

SaveGame: " + ((savegameid.Length > 0) ? postdatalinks+"savegame/"+savegameid : "none") + @"
DebugLog: " + ((debuglogid.Length > 0) ? postdatalinks+"debuglog/"+debuglogid : "none") + @"
";

		string archivelogs = "";
        int i = 0;
        // Appends whole logs, each followed by a separator, and breaks right after the first one
        // that takes the total past the cap; i counts the logs appended. Example: three logs of
        // 6,000,000 characters give 6M, then about 12M past the cap, so i = 2 and the header reads
        // (2 of 3).
        foreach (string log in archiveLogs)
        {
            i++;
            archivelogs = archivelogs + log + "\n\nEND #################################################################\n\n\n";
            if (archivelogs.Length > MAX_ARCHIVE_LOG_SIZE)
            {
                break;
            }
        }
        string truncatedArchiveLog = String.Sub(archivelogs, 0, MAX_ARCHIVE_LOG_SIZE);
        // The archive text is marked truncated when it reaches exactly the cap length.
        bool truncatedArchiveLogFlag = (truncatedArchiveLog.Length == MAX_ARCHIVE_LOG_SIZE);
        postdata += "ArchiveLogs: " + ((archivelogid.Length > 0) ? postdatalinks + "debuglog/" + archivelogid : "none") + " (" + i.ToString() + " of " + archiveLogs.Count.ToString() + ") "+(truncatedArchiveLogFlag ? "(truncated)" : "") + "\n";
		// Crash logs go into the body whole, with no size cap, and their count goes in the banner.
		if (crashLogs.Count > 0)
		{
            postdata += "\n\n\n***** " + (crashLogs.Count).ToString() + " CRASH FOUND *****\n\n";
            foreach (string crashLog in crashLogs)
            {
                postdata += "\n\n**CRASH************************\n\n"+crashLog+"\n\n\n\n\n";
            }
            postdata += "\n\n*******************************\n\n\n";
        }
        else
        {
			postdata += "\n\ncrash not found\n\n";
        }
		if (currentLog.Length > 0)
		{
            // The body carries only the first 16384 characters of the current log, labelled
            // truncated or full. The separate debuglog field gets up to 262144.
            int MAX_DEBUG_LOG  = 16384;
            string truncatedDebugLog = String.Sub(currentLog, 0, MAX_DEBUG_LOG);
            string postFlag = (truncatedDebugLog.Length == MAX_DEBUG_LOG) ? "truncated" : "full";
            postdata +=
@"


----- debug.log ("+ postFlag + ") -----\n\n" + truncatedDebugLog;
		}

		savegame = (currentSaveFile.Length > 0 && File.Exists(currentSaveFile)) ? Crypto.Base64Encode(File.ReadAllBytes(currentSaveFile)) : "";
		debuglog = String.Sub(currentLog, 0, 262144);
		archivelog = truncatedArchiveLog;

		// The coroutine runs up to its first yield before submit is set. The result flags change
		// only later, after SendWebRequest completes.
		StartCoroutine(PostThread(type+postdata, savegameid, debuglogid, archivelogid, savegame, debuglog, archivelog));
		submit = true;

		// Contact fields are written back on every submit, whatever the outcome, for Start to
		// prefill next time.
		File.WriteAllText(Console.GetLogDir() + "/email", email);
		File.WriteAllText(Console.GetLogDir() + "/discord", discord);
		File.WriteAllText(Console.GetLogDir() + "/portaluser", portaluser);
	}

	/// <summary>
	/// Sends a given save file and the current log with no form data, and returns at once when
	/// Game.IsMe() is true or stat reports are off. It shares PostThread, so its reply sets the
	/// same result flags the form reads, but it never sets submit.
	/// </summary>
	public void SubmitSave(string saveFile)
	{
		if (Game.IsMe() || Console.sendStatReport == false)
		{
			return;
        }

        string type = "saves";

		string postdata = "";
		string savegameid = "";
		string debuglogid = "";
		string savegame = "";
		string debuglog = "";

		string currentLog = File.Exists(Console.GetLogFile()) ? File.ReadAllText(Console.GetLogFile()) : "";

		savegameid = (saveFile.Length > 0 && File.Exists(saveFile)) ? Crypto.MD5(System.Guid.NewGuid().ToString()+"savegame") : "";
		debuglogid = (currentLog.Length > 0) ? Crypto.MD5(System.Guid.NewGuid().ToString()+"debuglog") : "";
		string postdatalinks = "https://reports.example/editor/unitycrash/";

		postdata =
@"Date: " + Game.FormatDate(0, "yyyy.MM.dd HH:mm:ss") + @"

SaveGame: " + ((savegameid.Length > 0) ? postdatalinks+"savegame/"+savegameid : "none") + @"
DebugLog: " + ((debuglogid.Length > 0) ? postdatalinks+"debuglog/"+debuglogid : "none") + @"
";

		if (currentLog.Length > 0)
		{
            int MAX_DEBUG_LOG = 16384;
            string truncatedDebugLog = String.Sub(currentLog, 0, MAX_DEBUG_LOG);
            string postFlag = (truncatedDebugLog.Length == MAX_DEBUG_LOG) ? "truncated" : "full";

			postdata +=
@"


----- debug.log (" + postFlag + ") -----\n\n" + truncatedDebugLog;
		}

		savegame = (saveFile.Length > 0 && File.Exists(saveFile)) ? Crypto.Base64Encode(File.ReadAllBytes(saveFile)) : "";
		debuglog = String.Sub(currentLog, 0, 262144);

		// The archive id and archive fields are sent empty.
		StartCoroutine(PostThread(type + postdata, savegameid, debuglogid, "", savegame, debuglog, ""));

	}

	void CancelReport()
	{
		Show (false);
	}

	/// <summary>
	/// After success, clears the form for the next report. After failure it only hides it, so the
	/// text stays and Initialize in Show makes the form editable again.
	/// </summary>
	void Continue()
	{
		if (submitSuccess)
		{
			submit = false;
			ResetDefaults();
		}
		Show (false);
	}

	/// <summary>
	/// Posts every value as a form field, with device id, engine version and game version as query
	/// parameters. Only a reply body of exactly success counts; any other reply, or a failed
	/// request, sets submitFail.
	/// </summary>
	IEnumerator PostThread(string postdata, string saveGameID, string debugLogID, string archiveLogID, string savegame, string debuglog, string archivelog)
	{
		WWWForm form = new WWWForm();

		form.AddField("data", postdata);
		form.AddField("savegameid", saveGameID);
		form.AddField("debuglogid", debugLogID);
		form.AddField("archivelogid", archiveLogID);
		form.AddField("savegame", savegame);
		form.AddField("debuglog", debuglog);
		form.AddField("archivelog", archivelog);

		using (UnityWebRequest www = UnityWebRequest.Post(ReportPostURL
        +"?deviceuid="+SystemInfo.deviceUniqueIdentifier
        +"&unity="+Application.unityVersion
        +"&game="+Game.GetVersion()
        , form))
        {
			yield return www.SendWebRequest();

			if (www.isDone && www.downloadHandler.text == "success")
			{
				submitSuccess = true;
			}
			else
			{
				submitFail = true;
			}
		}
		yield return 0;
	}
}
