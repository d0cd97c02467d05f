using UnityEngine;

[System.Serializable]
public class PerkAction
{
    public Perk perk;
    public int  afterdays;  //0, must be added to journal automatically or later. Negative - remove Perk. Positive - delayed removal
    public bool remove;     //event removes this perk from passport
    public bool hide;       //event removes from unread action if player already manually read text
    public bool random;     //action occurs by random chance

    public PerkAction(Perk perk, int afterdays, bool remove, bool hide, bool random)
    {
        this.perk       = perk;
        this.afterdays  = afterdays;
        this.remove     = remove;
        this.hide       = hide;
        this.random     = random;
    }

    /// <summary>
    /// A perk UID that no longer resolves leaves perk null; Format reports that case instead of
    /// throwing.
    /// </summary>
    public PerkAction(PerkActionSave save)
    {
        perk       = Perk.FindByUID(save.perk);
        afterdays  = save.afterdays;
        remove     = save.remove;
        hide       = save.hide;
        random     = save.random;
    }

    public string Format()
    {
        if (!perk) return "null perk";
        return "perk=" + perk.GetName();
    }
}
