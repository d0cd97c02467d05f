/*
 * Keeps the caravan's list of acquired rumors, filled from save data or by Add, and answers
 * membership and title-search queries. Add and Remove check membership, return true without
 * changes when simulate is set, and otherwise notify the caravan UI through the static game field,
 * which must be assigned first.
 */
using System.Collections.Generic;

public class RumorHolder
{
    private List<Rumor> rumors = new List<Rumor>();
    public static Game game;

    public RumorHolder()
    {
        rumors.Clear();
    }

    public List<Rumor> GetRumors()
    {
        return rumors;
    }

    // is used during game start, to load data from the save file.
    //===============================================
    public void LoadRumors(List<RumorSave> rumorSaves)
	{
        rumors.Clear();

        // Every pooled rumor is reset before saved states are applied, so rumors missing from the
        // save stay in their initial state.
        foreach (Rumor rumor in Rumor.GetPool(false)) { rumor.Initialize(); }
        
        foreach (RumorSave ss in rumorSaves)
        {
            Rumor r = Rumor.FindByUID(ss.rumor);

            // Save entries whose UID matches no rumor are skipped.
            if (r)
            {
                r.Load(ss);
				rumors.Add(r);
			}
		}
    }
    //===============================================
    public bool HasRumor(Rumor findRumor)
    {
        if (!findRumor) { return false; }

        foreach (Rumor rumor in rumors)
        {
            if (rumor == findRumor) { return true; }
        }

        return false;
    }
    public bool Search(string search)
    {
        // Matching is a case-insensitive substring test; a blank search matches any title, so it
        // returns true whenever the list is non-empty.
        string s = search.ToLower().Trim();

        foreach (Rumor rumor in rumors)
        {
            if (rumor.GetTitle().ToLower().Contains(s))
            {
                return true;
            }
        }
        
        return false;
    }
    public bool Add(string name)
    {
        return Add(Rumor.FindByName(name));
    }
    public bool Add(Rumor rumor, bool simulate = false, bool fromEvent=false)
    {
        // Rejecting known rumors keeps each rumor at most once when added through this method.
        if (!rumor || HasRumor(rumor)) { return false; }

        if (simulate) { return true; }
        
        // may affect available gear effects
        game.caravan.InvalidateUI();

        rumor.Buy(fromEvent);
        rumors.Add(rumor);

        return true;
    }
    public bool Remove(string name)
    {
        return Remove(Rumor.FindByName(name));
    }
    public bool Remove(Rumor rumor, bool simulate = false)
    {
        if (!rumor || !HasRumor(rumor)) { return false; }
        if (simulate) { return true; }
        
        // may affect available gear effects
        game.caravan.InvalidateUI();

        rumors.Remove(rumor);

        return true;
    }
    public bool RemoveAll()
    {
        // may affect available gear effects
        game.caravan.InvalidateUI();

        rumors.Clear();

        return true;
    }
}
