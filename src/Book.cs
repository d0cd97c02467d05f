/*
 * Data holders for entries in the book UI. A BookEntry wraps one content object, set by its
 * constructor and tagged by bookType, and switches its own normal, selected and hover visuals.
 * When ext is true it uses a second set of those visuals instead. EntryDivider heads a category
 * with plus and minus buttons, and EntryIcon loads an entry sprite.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

/// <summary>
/// Each constructor fills one content field and sets bookType to match. The GameObject and UI
/// fields stay null until they are assigned, and Select, Hover and Update all need them.
/// </summary>
public class BookEntry
{
    public Journal journal;
    public CodexEntry codex;
    public News news;
    public Note note;
    public TaskInstance taskInstance;
    public Rumor rumor;

    public GameObject instance;
    public GameObject normal;
    public GameObject selected;
    public GameObject hover;

    public GameObject extnormal;
    public GameObject extselected;
    public GameObject exthover;

    public TextMeshProUGUI titleLeft;
    public TextMeshProUGUI titleRight;
    public Image icon;
    public Button button;
	public BookType bookType;
	public BookCategory category;
	public bool ext = false;

	/// <summary>
	/// This is shared by all entries for the hit test in Update, so it must be set before any entry
	/// updates.
	/// </summary>
	public static Canvas canvas;

    public BookEntry(CodexEntry codex) { bookType = BookType.Codex; this.codex = codex; ext = true; }

    public BookEntry(News news) { bookType = BookType.News; this.news = news; }

    public BookEntry(Rumor rumor) { bookType = BookType.Rumor; this.rumor = rumor; }

    public BookEntry(TaskInstance taskInstance) { bookType = BookType.Task; this.taskInstance = taskInstance; }

    /// <summary>
    /// Objective also sets ext. A JournalType other than Objective or Quality leaves bookType at
    /// its default value.
    /// </summary>
    public BookEntry(Journal journal, JournalType type)
    {
        if (type == JournalType.Objective)
        {
            bookType = BookType.Objective;
            ext = true;
        }
        else if (type == JournalType.Quality)
            bookType = BookType.Quality;
        this.journal = journal;
    }

    public BookEntry(Note note) { bookType = BookType.Notes; this.note = note; }

    /// <summary>
    /// Exactly one visual of the pair is shown. With ext false, Select(true) turns selected on and
    /// normal off, and Select(false) does the reverse.
    /// </summary>
    public void Select(bool select = true)
    {
        if (ext)
        {
            extnormal.SetActive(!select);
            extselected.SetActive(select);
        }
        else
        {
            normal.SetActive(!select);
            selected.SetActive(select);
        }
    }

    public void Hover(bool h = true)
    {
        if (ext)
            exthover.SetActive(h);
        else
            hover.SetActive(h);
    }

	/// <summary>
	/// Hover is shown only while the pointer is over the button's rect and the left mouse button is
	/// not held, so it clears while the button is pressed.
	/// </summary>
	public void Update()
	{
		Hover(Game.IsMouseOverObjectRect(canvas, button.gameObject) && !Input.GetMouseButton(0));
	}
}

public class EntryIcon
{
    public Sprite sprite;
    public string asset;

    public EntryIcon(string asset) { this.asset = asset; sprite = Game.LoadSprite("UI/Book/EntryIcons/", asset); }
}

public class EntryDivider
{
	public GameObject instance;
	public TextMeshProUGUI title;
	public ButtonUI buttonPlus;
	public ButtonUI buttonMinus;
	public BookCategory category;
	public bool expanded;
	public bool enabled;

	public EntryDivider(BookCategory category, bool expanded) { this.category = category; this.expanded = expanded; }

	/// <summary>
	/// Plus is visible while the divider is collapsed and minus while it is expanded.
	/// </summary>
	public void Expand(bool expand)
	{
		expanded = expand;
		buttonPlus.gameObject.SetActive(!expanded);
		buttonMinus.gameObject.SetActive(expanded);
	}

    public void Enable(bool enable)
    {
        enabled = enable;
        buttonPlus.Enable(enabled);
        buttonMinus.Enable(enabled);
    }
}

public class BookTextBlock
{
	public GameObject instance;
	public TextMeshProUGUI tm;
}
