/*
 * Renders one game log entry in the scroller as either a date header or a text row, and makes
 * clickable rows navigate to the matching game screen. SetData receives a GameLogRowSave and
 * passes its type, text and link to Set. Set toggles the holders, chooses an icon or per-type
 * button sprites, and attaches a click handler. A click runs OpenLink, which dispatches on the log
 * type and strips a prefix such as "node_" or "news_" from the link to get the target's UID before
 * opening a caravan screen. When a screen is still null after the open call, an error sound plays
 * instead.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Vagrus;
using Vagrus.Data;
using Vagrus.UI;

public class GameLogRow : ScrollCellView
{
    [Header("Text")]
    public TextMeshProUGUI logText;
    public TextMeshProUGUI dateText;

    [Header("Holders")]
    public GameObject LogTextHolder;
    public GameObject DateHeaderHolder;

    [Header("Button")]
    public ButtonMultiSprite button;
    public Image LinkButtonImage;
    public Image LogImage;

    [Header("Sprites")]
    public Sprite lockSprite;
    public Sprite warningSprite;

    [Header("Different Log Type Sprites")]
    public LogTypeSprites[] buttonTypes;

    [Serializable]
    public struct LogTypeSprites
    {
        public GameLogType type;
        public Sprite defaultState;
        public SpriteState sprites;
    }

    public void Set(GameLogType type, string text, string link = "")
    {
        // Reset to default
        button.onClick.RemoveAllListeners();

        if (type == GameLogType.Date)
        {
            // Every branch sets each holder and image it uses, because the row keeps whatever
            // visibility the previous Set call left.
            button.interactable = false;
            LogTextHolder.SetActive(false);
            DateHeaderHolder.SetActive(true);
            LogImage.gameObject.SetActive(false);
            dateText.text = text;
        }
        else if (type == GameLogType.Lock)
        {
            // Lock and Warning rows show an icon instead of the link button; the button stays
            // interactable but gets no listener.
            button.interactable = true;
            LogTextHolder.SetActive(true);
            DateHeaderHolder.SetActive(false);
            LogImage.sprite = lockSprite;
            // The scale is reset to 1 because a Warning row enlarges the same image to 1.5.
            LogImage.transform.localScale = new Vector3(1f, 1f, 1f);
            LogImage.gameObject.SetActive(true);
            LinkButtonImage.gameObject.SetActive(false);
            logText.text = text;
        }
        else if (type == GameLogType.Warning)
        {
            button.interactable = true;
            LogTextHolder.SetActive(true);
            DateHeaderHolder.SetActive(false);
            LogImage.sprite = warningSprite;
            LogImage.transform.localScale = new Vector3(1.5f, 1.5f, 1f);
            LogImage.gameObject.SetActive(true);
            LinkButtonImage.gameObject.SetActive(false);
            logText.text = text;
        }
        else
        {
            button.interactable = true;
            LogTextHolder.SetActive(true);
            DateHeaderHolder.SetActive(false);
            LogImage.gameObject.SetActive(false);
            LinkButtonImage.gameObject.SetActive(true);

            // A default struct has a null defaultState, which is how the check below detects that
            // no entry matched the type.
            var buttonSprite = new LogTypeSprites();

            foreach (var sprite in buttonTypes)
            {
                if (type == sprite.type)
                {
                    buttonSprite = sprite;

                    break;
                }
            }

            // Returning here also skips the text assignment and the layout rebuild below.
            if (buttonSprite.defaultState == null) return;

            // Only the first AdditionalSprites entry receives the per-type highlighted, pressed,
            // selected and disabled sprites.
            button.AdditionalSprites[0].Sprites.highlightedSprite = buttonSprite.sprites.highlightedSprite;
            button.AdditionalSprites[0].Sprites.pressedSprite = buttonSprite.sprites.pressedSprite;
            button.AdditionalSprites[0].Sprites.selectedSprite = buttonSprite.sprites.selectedSprite;
            button.AdditionalSprites[0].Sprites.disabledSprite = buttonSprite.sprites.disabledSprite;

            LinkButtonImage.sprite = buttonSprite.defaultState;
            // The lambda captures this call's type and link, so the click opens the entry the row
            // showed when Set ran.
            button.onClick.AddListener(() => OpenLink(type, link));
            logText.text = text;
        }

        // Recomputes the layout in this frame so the row's size matches its new text and
        // visibility.
        LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
    }

    /// <summary>
    /// The link holds a kind prefix followed by a UID, e.g. "node_abc" opens chart node "abc";
    /// types without a case do nothing on click.
    /// </summary>
    private void OpenLink(GameLogType type, string link = "")
    {
        Console.ClickLog($"gameLog.ClickRow: (gamelog type: {type.ToString()}), (link: {link})");

        switch (type)
        {
            case GameLogType.Chart:
                if (link.Contains("node_"))
                {
                    // Replace removes every occurrence of the prefix, not only a leading one.
                    var nodeUID = link.Replace("node_", "");
                    Game.game.caravan.OpenChartNode(nodeUID);
                }
                else if (link.Contains("region_"))
                {
                    var uid = link.Replace("region_", "");
                    Game.game.caravan.OpenChartRegion(uid);
                }
                break;
            case GameLogType.Codex:
                var codexEntry = AirTableItem<CodexEntry>.FindByUID(link);
                if (codexEntry != null)
                {
                    Game.game.caravan.OpenCodex(codexEntry);
                }
                break;
            case GameLogType.Journal:
                OpenJournal(link);
                break;
            case GameLogType.Faction:
                if (link.Contains("faction_"))
                {
                    var factionUID  = link.Replace("faction_", "");

                    Game.game.caravan.OpenLeaderUI(false);
                    
                    // leaderUI being null after the open call counts as failure: the error sound
                    // plays and OpenFaction is skipped.
                    if (Game.game.caravan.leaderUI == null)
                    {
                        Game.game.sound.ErrorSfx();

                        break;
                    }

                    Game.game.caravan.leaderUI.OpenFaction(Faction.FindByUID(factionUID));
                }
                else
                {
                    // Without a faction UID, a leader screen that is already open is closed and
                    // opened again rather than left as it is.
                    if (Game.game.caravan.leaderUI != null) Game.game.caravan.CloseUI(MenuType.Leader);
                    Game.game.caravan.OpenLeaderUI(false);

                    if (Game.game.caravan.leaderUI == null)
                    {
                        Game.game.sound.ErrorSfx();

                        break;
                    }
                }
                break;
            case GameLogType.People:
                // "crew" and "roles" must match exactly; otherwise a "companion_" prefix opens
                // that character's screen, and an unknown character is ignored.
                if(link == "crew")
                {
                    Game.game.caravan.OpenCaravanUI(Game.game.caravan.InSettlement(), MenuType.Crew);

                    if (Game.game.caravan.crewUI == null)
                    {
                        Game.game.sound.ErrorSfx();

                        break;
                    }
                }
                else if(link == "roles")
                {
                    Game.game.caravan.OpenCaravanUI(Game.game.caravan.InSettlement(), MenuType.Role);

                    if (Game.game.caravan.roleUI == null)
                    {
                        Game.game.sound.ErrorSfx();

                        break;
                    }
                }
                else if (link.Contains("companion_"))
                {
                    var charUid = link.Replace("companion_", "");

                    var character = Character.FindByUID(charUid);
                    if (character != null)
                    {
                        CharUI2.OpenBaseUI(character);
                    }
                }
                break;
            case GameLogType.Gear:
                // Gear links ignore the link value and open the cargo tab.
                Game.game.caravan.OpenCaravanUI(Game.game.caravan.InSettlement(), MenuType.Cargo);

                if (Game.game.caravan.cargoUI == null)
                {
                    Game.game.sound.ErrorSfx();
                }
                break;
        }
    }
    /// <summary>
    /// Chooses the book or journal view from the link prefix, testing prefixes in the order shown,
    /// so a link containing several prefixes takes the first matching branch. For news, quality,
    /// rumor and task links the found item is first stored in a static BookUI field before the book
    /// of that type opens.
    /// </summary>
    private void OpenJournal(string link)
    {
        if (link.Contains("news_"))
        {
            var newsUid = link.Replace("news_", "");

            foreach (var news in Game.game.caravan.newsHolder.GetList())
            {
                // News is matched by its source's uid; if none matches, lastReadNews keeps its
                // earlier value and the news book still opens.
                if(news.source.uid == newsUid)
                {
                    BookUI.lastReadNews = news;

                    break;
                }
            }

            Game.game.caravan.OpenBookUI(BookType.News);
        }
        else if (link.Contains("objective_"))
        {
            var objectiveUid = link.Replace("objective_", "");

            var journal = AirTableItem<Journal>.FindByUID(objectiveUid);
            if (journal != null)
            {
                Game.game.caravan.OpenObjective(journal);
            }
            else
            {
                // An objective UID that resolves to nothing falls back to opening the journal
                // menu.
                Game.game.caravan.OpenUI(MenuType.Journal);
            }
        }
        else if (link.Contains("quality_"))
        {
            var qualityUID = link.Replace("quality_", "");

            var journal = AirTableItem<Journal>.FindByUID(qualityUID);

            if (journal != null)
            {
                BookUI.lastReadQuality = journal;
                Game.game.caravan.OpenBookUI(BookType.Quality);
            }

            Game.game.caravan.OpenBookUI(BookType.Quality);
        }
        else if (link.Contains("rumor_"))
        {
            var rumorUid = link.Replace("rumor_", "");
            var rumor = Rumor.FindByUID(rumorUid);

            if (rumor == null)
            {
                // An unknown rumor opens nothing, and the same holds for an unknown task below.
                return;
            }

            BookUI.lastReadRumor = rumor;
            Game.game.caravan.OpenBookUI(BookType.Rumor);
        }
        else if (link.Contains("task_"))
        {
            var taskUid = link.Replace("task_", "");

            var task = TaskInstance.FindByUID(taskUid);

            if(task != null)
            {
                BookUI.lastReadTask = task;
                Game.game.caravan.OpenBookUI(BookType.Task);
            }
        }
    }

    public override void SetData(IScrollData data, int dataIndex, int cellIndex, string cellIdentifier)
    {
        // The cast assumes this row's data items are GameLogRowSave; the index and identifier are
        // not used.
        var row = data as GameLogRowSave;

        Set(row.type, row.text, row.linkid);
    }
}
