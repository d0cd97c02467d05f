/*
 * Keeps news learned at settlements. Each News links a source node to the day it was recorded. It
 * works out its age, freshness band, distance label and sale price from today's calendar day and
 * the caravan's current node. Selling adds the current node to soldNodes, so the news cannot be
 * sold twice at the same node. The save-based constructor rebuilds that list from UIDs.
 * NodeHistory and RegionHistory each pair a node or region UID with a day stamp.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NodeHistory
{
	public Node node;

	public int daystamp;

	public NodeHistory(Node node, int daystamp)
	{
		this.node = node;
		this.daystamp = daystamp;
	}
}
[Serializable]
public class RegionHistory
{
	public int daystamp;
	public string uid;

	public RegionHistory(Region region, int daystamp)
	{
		uid = region.GetUID();
		this.daystamp = daystamp;
	}
}
public class News
{
	public Node source;

	public int daystamp;

	public bool read;

	public List<Node> soldNodes;

	public News(Node source, int daystamp)
	{
		this.source = source;
		this.daystamp = daystamp;
		soldNodes = new List<Node>();
		// A source that is not a POI only logs an error, and the news is still built.
		if (!source.IsPOI())
		{
			Debug.LogError("news source not a settlement " + source.GetName());
		}
		MarkAsRead();
	}

	public News(NewsSave newsSave)
	{
		// The result of the UID lookup is stored as it is; GetTitle shows "?" when it is null.
		source = Node.FindByUID(newsSave.source);
		daystamp = newsSave.daystamp;
		read = newsSave.read;
		soldNodes = new List<Node>();
		// Saved UIDs that no longer resolve to a node are skipped, so the restored list can be
		// shorter than the saved one.
		foreach (string uid in newsSave.soldNodes)
		{
			Node node = Node.FindByUID(uid);
			if (node)
			{
				soldNodes.Add(node);
			}
		}
		MarkAsRead();
	}

	public bool IsRead()
	{
		return read;
	}

	public void MarkAsRead()
	{
		read = true;
	}

	public string GetTitle()
	{
		if (source == null)
		{
			return "?";
		}
		return source.GetName();
	}

	public bool Search(string search)
	{
		// Only the query is trimmed, and the match is a lowercase substring test, so a blank query
		// matches every title.
		string text = search.ToLower().Trim();
		return GetTitle().ToLower().Contains(text);
	}

	public int GetDaysOld()
	{
		return Game.game.calendar.GetDayStamp() - daystamp;
	}

	/// <summary>
	/// Age bands are 0–5 days, 6–12, 13–22, 23–35 and older; for example, 14 days old gives 2. A
	/// negative age falls into band 0.
	/// </summary>
	public int GetCategory()
	{
		int daysOld = GetDaysOld();
		if (daysOld <= 5)
		{
			return 0;
		}
		if (daysOld <= 12)
		{
			return 1;
		}
		if (daysOld <= 22)
		{
			return 2;
		}
		if (daysOld <= 35)
		{
			return 3;
		}
		return 4;
	}

	public string FormatDaysOld()
	{
		switch (GetCategory())
		{
		case 0:
			return NewsTweak.Fresh0Title;
		case 1:
			return NewsTweak.Fresh1Title;
		case 2:
			return NewsTweak.Fresh2Title;
		case 3:
			return NewsTweak.Fresh3Title;
		default:
			return NewsTweak.Fresh4Title;
		}
	}

	/// <summary>
	/// Gives the first day of each band from GetCategory, so 2 gives 13, which maps back to band 2;
	/// any category outside 0–4 gives 55.
	/// </summary>
	public static int FreshCategoryToDays(int category)
	{
		switch (category)
		{
		case 0:
			return 0;
		case 1:
			return 6;
		case 2:
			return 13;
		case 3:
			return 23;
		case 4:
			return 36;
		default:
			return 55;
		}
	}

	public string FormatDistance()
	{
		int movementDistanceFrom = source.GetMovementDistanceFrom(Game.game.caravan.curNode, false);
		// Zero distance means the news comes from the settlement the caravan is in; each later
		// band is an inclusive upper bound.
		if (movementDistanceFrom == 0)
		{
			return NewsTweak.Distance0Title;
		}
		if (movementDistanceFrom <= NewsTweak.Distance1MP)
		{
			return NewsTweak.Distance1Title;
		}
		if (movementDistanceFrom <= NewsTweak.Distance2MP)
		{
			return NewsTweak.Distance2Title;
		}
		if (movementDistanceFrom <= NewsTweak.Distance3MP)
		{
			return NewsTweak.Distance3Title;
		}
		if (movementDistanceFrom <= NewsTweak.Distance4MP)
		{
			return NewsTweak.Distance4Title;
		}
		return NewsTweak.Distance5Title;
	}

	public int GetPrice(bool actualSell = false)
	{
		POILevel pOILevel = source.GetPOILevel(false);
		int curPOILevel = (int)Game.game.caravan.curNode.GetPOILevel(false);
		int movementDistanceFrom = source.GetMovementDistanceFrom(Game.game.caravan.curNode, false);
		int daysOld = GetDaysOld();
		// Only a real sale (actualSell) can unlock the achievement, so price previews never do;
		// the news must be beyond the distance threshold and no more than 12 days old.
		if (actualSell && movementDistanceFrom > Achievement.FARAWAY_NEWS_DISTANCE && GetCategory() <= 1)
		{
			Achievement.Unlock("Vanilla_DistantFreshNews");
		}
		return NewsTweak.GetPrice((int)pOILevel, curPOILevel, movementDistanceFrom, daysOld);
	}

	public bool IsEnabledToSell()
	{
		foreach (Node item in soldNodes)
		{
			if (item == Game.game.caravan.curNode)
			{
				return false;
			}
		}
		return true;
	}

	public void Sell()
	{
		// The node is recorded first, then the price is paid with actualSell set.
		soldNodes.Add(Game.game.caravan.curNode);
		Game.game.caravan.AddMoney(GetPrice(true), true);
	}
}
