/*
 * Shows a leader portrait inside a prefab with Holder, Border, Icon and Button children, and maps
 * a race and a 1-based face id to a sprite. The static LoadIcons fills a shared per-race cache
 * that every instance reads through GetRaceFace, so it must run before faces are selected or
 * counted; until then, lookups return null and counts return 0. In the prologue, every lookup
 * returns the single prologue face instead. Clicks are forwarded to the optional callback, with
 * the LeaderFace itself as the argument.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class LeaderFace 
{
    GameObject root;
    GameObject holder;
    GameObject border;
    Image icon;
    Button button;

    RaceType race;
    int faceid;
    Sprite iconimg;
    System.Action<LeaderFace> clickMethod;
    
    static Sprite prologueLeaderFace;

    Tooltip tooltip;
    string uiName;

    /// <summary>
    /// SelectFace runs during construction. Outside the prologue, the default id of 0 resolves to a
    /// null sprite.
    /// </summary>
    public LeaderFace(GameObject root, RaceType race = RaceType.Unknown, int id = 0, System.Action<LeaderFace> clickMethod = null)
    {
        this.root = root;
        this.clickMethod = clickMethod;
        holder = root.transform.Find("Holder").gameObject;
        border = holder.transform.Find("Border").gameObject;
        icon = holder.transform.Find("Icon").GetComponent<Image>();
        button = holder.transform.Find("Button").GetComponent<Button>();

        button.onClick.AddListener(() => CircleClick());

        SelectFace(race, id);
    }

    static List<RaceFace> faces = new List<RaceFace>();

    /// <summary>
    /// Clears and rebuilds the cache. For each race it tries numbers 1 to 15, adding the base face
    /// and, if the EmperorsPass DLC is owned, its DLC variant. The scan stops at the first number
    /// with neither sprite, so a gap in the numbering ends it; races with no sprites get no entry.
    /// </summary>
    public static void LoadIcons()
    {
        faces.Clear();

        foreach(RaceType race in Enum.GetValues(typeof(RaceType)))
        {
            List<Sprite> openfaces = new List<Sprite>();
            List<Sprite> dlcfaces = new List<Sprite>();

            for (int i = 1; i < 16; i++)
            {
                Sprite opensprt = Game.LoadSprite("VagrusCreation/Faces/", race.ToString() + i.ToString());
                Sprite dlcsprt = null;

                if (Game.HasDLC(DLCVersion.EmperorsPass))
                    dlcsprt = Game.LoadSprite("VagrusCreation/Faces/", race.ToString() + "-DLC"+((int)DLCVersion.EmperorsPass).ToString()+"-" + i.ToString());

                if (opensprt)
                    openfaces.Add(opensprt);
                if (dlcsprt)
                    dlcfaces.Add(dlcsprt);

                if(!opensprt && !dlcsprt)
                {
                    break;
                }
            }

            if(openfaces.Count > 0 || dlcfaces.Count > 0)
                faces.Add(new RaceFace(race, openfaces, dlcfaces));
        }

        prologueLeaderFace = Game.LoadSprite("Leader/Images/", "prologue-face");
    }

    /// <summary>
    /// Stores the tooltip and name, and registers the portrait's button as the hover target for the
    /// tooltip link.
    /// </summary>
    public void TooltipInitialize(Tooltip tooltip, string uiName)
    {
        this.tooltip = tooltip;
        this.uiName = uiName;

        tooltip.AddLink(uiName, "LeaderFace", Tooltip.GetDescription("VagrusCreateNamePortrait"), root, button.gameObject, false);
    }

    public GameObject GetRoot()
    {
        return root;
    }

    public GameObject GetHolder()
    {
        return holder;
    }

    public Button GetButton()
    {
        return button;
    }

    void CircleClick()
    {
        if (clickMethod != null)
            clickMethod(this);
    }
    
    /// <summary>
    /// Stores the race and id even when no sprite matches, so GetFaceId still reports the requested
    /// id.
    /// </summary>
    public void SelectFace(RaceType race, int id)
    {
        this.race = race;
        faceid = id;

        Sprite icon = GetRaceFace(race, id);
        UpdateIcon(icon);
    }

    /// <summary>
    /// Reloads the race and face id from the current game leader.
    /// </summary>
    public void UpdateFace(bool showborder = false)
    {
        SelectFace(Game.game.leader.GetRaceType(), Game.game.leader.GetFaceId());
        ShowBorder(showborder);
    }

    static Sprite GetRaceFace(RaceType race, int id)
    {
        if (Game.IsPrologue())
            return prologueLeaderFace;
        
        // Ids are 1-based: id 1 maps to the first sprite, while 0, negative ids and ids past the
        // end of the list give null.
        int idd = id - 1;
        foreach (RaceFace face in faces)
            if (face.race == race && idd >= 0 && idd < face.faces.Count)
        {
            return face.faces[idd];
        }
        
        return null;
    }

    static RaceFace GetRaceFace(RaceType race)
    {
        foreach (RaceFace face in faces)
            if (face.race == race)
                return face;

        return null;
    }

    public void ShowBorder(bool show)
    {
        border.SetActive(show);
    }

    private void UpdateIcon(Sprite iconimg)
    {
        this.iconimg = iconimg;
        Game.UpdateSprite(icon, iconimg);
    }

    public Sprite GetIcon()
    {
        return iconimg;
    }

    public int GetFaceId()
    {
        return faceid;
    }

    /// <summary>
    /// Returns 0 when the race has no cache entry, including before LoadIcons has run.
    /// </summary>
    public static int GetFacesCount(RaceType race)
    {
        RaceFace face = GetRaceFace(race);

        if (face != null)
            return face.faces.Count;

        return 0;
    }
}
