/*
 * Shows, creates, edits and deletes text notes attached to the selected map node. All notes live
 * in a static dictionary keyed by node key ("self" when the caravan stands on a non-POI selected
 * node, otherwise the node uid), so they outlive the panel and are shared with Load, GetNotes and
 * ClearNotes. Each note uid is "<key>_<number>", and GetUIDSeparate splits it back to find the
 * owning list. Opening the editor hides the list; accepting writes or adds a note, then
 * UpdateNoteEntries rebuilds the on-screen entries and RefreshButtons re-applies the per-node
 * entry cap.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class NotesUI : MonoBehaviour
{
    /// <summary>
    /// Shared by every NotesUI instance; a key gets its list on its first AddEntry and keeps it,
    /// even empty, after deletes.
    /// </summary>
    private static Dictionary<string, List<Note>> noteData = new Dictionary<string, List<Note>>();

    //POI
    public Node SelectedPOI;

    [Header("Text")]
    [SerializeField] private TextMeshProUGUI poiName;
    [SerializeField] private Scrollbar scrollbar;
    [SerializeField] private ScrollRect scrollRect;

    [Header("Buttons")]
    [SerializeField] private Button btnNewEntry;
    [SerializeField] private Button btnClose;

    [Header("Buttons - Entry Editor")]
    [SerializeField] private Button btnAccept;
    [SerializeField] private Button btnCancel;

    [Header("Holders")]
    [SerializeField] private Transform entriesHolder;
    [SerializeField] private Transform entryEditorHolder;
    [SerializeField] private Transform entriesContentHolder;

    [Header("Other")]
    [SerializeField] private Canvas canvas;
    [SerializeField] private Tooltip tooltip;

    [Header("Prefabs")]
    [SerializeField] private GameObject noteEntryPrefab;

    private TMP_InputField textInputField;
    private TMP_InputField titleInputField;

    private List<NoteEntry> noteEntries = new List<NoteEntry>();
    private string currentNoteUid;

    private void Awake()
    {
        btnNewEntry.onClick.AddListener(delegate { OpenEntryEditor(""); });
        btnClose.onClick.AddListener(CloseUI);
        btnCancel.onClick.AddListener(delegate { CancelEntryEdit(null); });
        btnAccept.onClick.AddListener(AcceptEntryEdit);
        scrollbar.onValueChanged.AddListener(OnScrollChanged);
        // The scrollbar and scroll rect are wired to each other so dragging either keeps the other
        // at the same vertical position.
        scrollRect.onValueChanged.AddListener(OnScrollValueChanged);

        // Both fields are found by child path "Content/EntryText" and "Content/EntryTitle" under
        // the editor holder, so renaming those objects breaks Awake.
        textInputField = entryEditorHolder.Find("Content").Find("EntryText").GetComponent<TMP_InputField>();
        titleInputField = entryEditorHolder.Find("Content").Find("EntryTitle").GetComponent<TMP_InputField>();
        // Each field's listener also passes the other field's text, so Accept is enabled while
        // either one has content.
        titleInputField.onValueChanged.AddListener(delegate (string text) { OnNoteTextChanged(btnAccept, text, textInputField.text); });
        textInputField.onValueChanged.AddListener(delegate (string text) { OnNoteTextChanged(btnAccept, text, titleInputField.text); });
    }

    private void Start()
    {
        // Registers the new-entry button tooltip on the "notes" page; a tooltip passed to
        // SetTooltip after Start misses this link.
        tooltip.AddLink("notes", "btnEntry", "", canvas.gameObject, btnNewEntry.gameObject, true);
        Tooltip.ActivatePage("notes", true);
    }

    public void SetTooltip(Tooltip tooltip) => this.tooltip = tooltip;

    /// <summary>
    /// "self" is chosen when the caravan's current node is the selected node and that node is not a
    /// POI; OpenEntryEditor repeats the same test, so both must change together.
    /// </summary>
    private string GetSelectedNoteKey() => Game.game.caravan.curNode.uid == SelectedPOI.uid && !SelectedPOI.IsPOI() ? "self" : SelectedPOI.uid;

    private void OnNoteTextChanged( Button btn, params string[] text)
    {
        bool allBlank = true;
        foreach (var item in text)
        {
            // Only spaces are stripped, so a tab or newline counts as content; title "  " with
            // empty text leaves the button disabled.
            if (item != string.Empty && item.Replace(" ", "") != string.Empty)
            {
                allBlank = false;
                break;
            }
        }

        if (allBlank)
        {
            btn.interactable = false;
        }
        else
        {
            btn.interactable = true;
        }
    }

    private void OnScrollValueChanged(Vector2 value) => scrollbar.value = value.y;

    private void OnScrollChanged(float value) => scrollRect.normalizedPosition = Vector2.up * value;

    private void OpenEntryEditor(string uid = "")
    {
        btnNewEntry.gameObject.SetActive(false);
        entriesHolder.gameObject.SetActive(false);
        entryEditorHolder.gameObject.SetActive(true);
        Keybinding.EnableKeys(false);

        // A new note gets the placeholder uid "<key>_?", which matches no stored note, so
        // AcceptEntryEdit falls through to AddEntry using the key part.
        if (uid == "")
        {
            if (Game.game.caravan.curNode.uid == SelectedPOI.uid && !SelectedPOI.IsPOI())
            {
                currentNoteUid = "self_?";
            }
            else
                currentNoteUid = SelectedPOI.uid + "_?";

            SetEntryEditorText("", "");
        }
        else
        {
            Note entry = FindNoteEntryByUID(uid);

            // An unknown uid leaves the fields and currentNoteUid as they were.
            if (entry != null)
            {
                SetEntryEditorText(entry.title, entry.contentText);
                currentNoteUid = entry.uid;
            }
        }

        // Recomputes the Accept state from the freshly set fields, e.g. a blank new note opens
        // with Accept disabled.
        OnNoteTextChanged(btnAccept, titleInputField.text, textInputField.text);
        RefreshButtons();
    }

    private void SetEntryEditorText(string title, string text)
    {
        textInputField.text = text;
        titleInputField.text = title;
    }

    private void CloseEntryEditor()
    {
        btnNewEntry.gameObject.SetActive(true);
        entryEditorHolder.gameObject.SetActive(false);
        entriesHolder.gameObject.SetActive(true);
        Keybinding.EnableKeys(true);
        RefreshButtons();
    }

    private void CancelEntryEdit(Action action = null)
    {
        // Runs only if the message box invokes it; CloseUI passes a follow-up that hides the panel
        // after this reset.
        Action OnCancel = delegate
        {
            SetEntryEditorText("", "");
            CloseEntryEditor();
            currentNoteUid = "";
            action?.Invoke();
        };

        Game.game.caravan.OpenMessageBoxUI("Any changes you have done will get lost.\n Are you sure?", OnCancel, null, "");
    }

    private void AcceptEntryEdit()
    {
        // An existing note is edited in place, keeping its uid and day stamp; otherwise a new note
        // is added under the key parsed from currentNoteUid.
        Note note = FindNoteEntryByUID(currentNoteUid);

        if (note != null)
        {
            note.title = titleInputField.text;
            note.contentText = textInputField.text;
        }
        else
            AddEntry(GetUIDSeparate(currentNoteUid).name, titleInputField.text, textInputField.text);

        CloseEntryEditor();
        UpdateNoteEntries();
        currentNoteUid = "";
    }

    private static int FindGreatestID(string nodeuid)
    {
        // -1 means the key has no notes or none with a numeric suffix.
        int highest = -1;
        if (noteData.ContainsKey(nodeuid))
        {
            foreach (Note note in noteData[nodeuid])
            {
                int id = GetUIDSeparate(note.uid).id;

                if (highest < id)
                    highest = id;
            }
        }

        return highest;
    }

    public static Note AddEntry(string nodeuid, string title, string text)
    {
        if (!noteData.ContainsKey(nodeuid))
            noteData.Add(nodeuid, new List<Note>());

        int id = FindGreatestID(nodeuid);
        // Ids continue from the highest, so with "n5_0" and "n5_3" stored the next is "n5_4"; gaps
        // are not reused. The note is stamped with the current day.
        Note note = new Note(nodeuid + "_" + (id == -1 ? "0" : (id + 1).ToString()),title, text, Game.game.calendar.GetDayStamp());
        noteData[nodeuid].Add(note);
        return note;
    }

    public static bool DeleteEntry(string uid)
    {
        Note note = FindNoteEntryByUID(uid);

        if (note != null)
        {
            // The owning list is found through the uid's key part, the same way FindNoteEntryByUID
            // found the note.
            noteData[GetUIDSeparate(uid).name].Remove(note);
            return true;
        }
        return false;
    }

    private void OpenDeleteConfirmationDialog(string uid)
    {
        void OnConfirm() 
        {
            DeleteEntry(uid);
            RefreshButtons();
            UpdateNoteEntries();
        }

        Game.game.caravan.OpenMessageBoxUI("Are you sure you would like to delete this note?", OnConfirm, null, "");
    }

    private void RefreshButtons()
    {
        //max entries button
        List<Note> notes = GetNotesByNodeUID(GetSelectedNoteKey());
        // At GeneralSettings.MaxNoteEntriesPerPOI notes the new-entry button is disabled, its
        // label dimmed, and its tooltip shows the limit in place of %entries%.
        if (notes != null && notes.Count >= GeneralSettings.MaxNoteEntriesPerPOI)
        {
            btnNewEntry.interactable = false;
            btnNewEntry.GetComponentInChildren<TextMeshProUGUI>().color = new Color(0.4980392f, 0.2941177f, 0.01176471f, 0.5f);

            string desc = Tooltip.GetDescription("MaxNoteEntries").Replace("%entries%", GeneralSettings.MaxNoteEntriesPerPOI.ToString());
            tooltip.UpdateLink("btnEntry", desc);
        }
        else
        {
            btnNewEntry.interactable = true;
            btnNewEntry.GetComponentInChildren<TextMeshProUGUI>().color = new Color(0.8509804f, 0.80784315f, 0.7372549f, 1f);
            tooltip.UpdateLink("btnEntry", "");
        }

        // The scrollbar is hidden while the editor is open.
        scrollbar.gameObject.SetActive(!entryEditorHolder.gameObject.activeSelf);
    }

    private void UpdateNoteEntries()
    {
        //cleanup
        for (int i = 0; i < noteEntries.Count; i++)
        {
            Destroy(noteEntries[i].gameObject);
            // RemoveAt(i--) holds i at 0, so every old entry is destroyed before rebuilding.
            noteEntries.RemoveAt(i--);
        }

        //refresh entries
        List<Note> notes = GetNotesByNodeUID(GetSelectedNoteKey());
        if (notes != null)
        {
            for (int i = 0; i < notes.Count; i++)
            {
                // entrySave is a per-iteration local, so each entry's edit and delete callbacks
                // target their own note uid.
                Note entrySave = notes[i];
                NoteEntry entry = Instantiate(noteEntryPrefab, entriesContentHolder).GetComponent<NoteEntry>();
                entry.SetTitle(entrySave.title, Game.game.GetFontSize());
                entry.SetContentText(entrySave.contentText, Game.game.GetFontSize());
                entry.SetEditButtonCallback(delegate { OpenEntryEditor(entrySave.uid); });
                entry.SetDeleteButtonCallback(delegate { OpenDeleteConfirmationDialog(entrySave.uid); });
                noteEntries.Add(entry);
            }
        }
    }

    private static (string name, int id) GetUIDSeparate(string uid)
    {
        if (uid == null)
            return ("", -1);

        string[] vs = uid.Split('_');

        // Uids need exactly one underscore: "n5_4" gives ("n5", 4), "n5_?" gives ("n5", -1), and a
        // key containing '_' gives ("", -1).
        if (vs.Length == 2)
        {
            if (int.TryParse(vs[1], out int nr))
                return (vs[0], nr);
            else
                return (vs[0], -1);
        }
        else
            return ("", -1);
    }

    public void CloseUI()
    {
        // With the editor open, closing first asks for confirmation and deactivates only through
        // the cancel callback.
        if (entryEditorHolder.gameObject.activeSelf)
        {
            CancelEntryEdit(delegate { gameObject.SetActive(false); });
            return;
        }

        gameObject.SetActive(false);
    }

    public static Note FindNoteEntryByUID(string uid)
    {
        List<Note> list = GetNotesByNodeUID(GetUIDSeparate(uid).name);

        if (list != null)
        {
            foreach (Note note in list)
            {
                if (note.uid == uid)
                    return note;
            }
        }

        return null;
    }

    public static List<Note> GetNotesByNodeUID(string nodeuid)
    {
        if (noteData.ContainsKey(nodeuid))
            return noteData[nodeuid];

        return null;
    }

    public static List<Note> GetNotes()
    {
        List<Note> list = new List<Note>();
        // Flattens every key's list into a new list; the Note objects themselves are shared with
        // the dictionary.
        foreach (KeyValuePair<string, List<Note>> item in noteData)
        {
            list.AddRange(item.Value);
        }

        return list;
    }

    public static void Load(List<Note> noteSaves)
    {
        noteData.Clear();
        foreach (Note note in noteSaves)
        {
            // AddEntry renumbers uids per key in load order (0, 1, 2...), so saved ids are not
            // kept; the saved day stamp then overwrites the current one.
            AddEntry(GetUIDSeparate(note.uid).name, note.title, note.contentText).daystamp = note.daystamp;
        }
    }

    public static void ClearNotes() => noteData.Clear();

    private void OnEnable()
    {
        // SelectedPOI must be assigned before the panel is enabled, since its name and note key
        // are read here.
        currentNoteUid = "";
        poiName.text = SelectedPOI.GetName();
        UpdateNoteEntries();
        RefreshButtons();
        titleInputField.textComponent.fontSize = Game.game.GetFontSize();
        textInputField.textComponent.fontSize = Game.game.GetFontSize();
        poiName.fontSize = Game.game.GetFontSize();
    }
}
