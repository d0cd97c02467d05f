/*
 * Keeps at most one news entry per settlement node, each dated by a daystamp. Add creates an entry
 * or refreshes an older one, HasNews asks whether an entry is fresh enough, and Update drops
 * entries past the oldest freshness category. Freshness categories become ages in days through
 * News.FreshCategoryToDays.
 */
using System.Collections.Generic;
using UnityEngine;

public class NewsHolder
{
	private List<News> list = new List<News>();

	public static Game game;

	public NewsHolder()
	{
		list.Clear();
	}

	public List<News> GetList()
	{
		return list;
	}

	public void Load(List<NewsSave> newsSaves)
	{
		list.Clear();
		foreach (NewsSave newsSafe in newsSaves)
		{
			News news = new News(newsSafe);
			// Entries whose source node no longer resolves are dropped.
			if ((bool)news.source)
			{
				list.Add(news);
			}
		}
	}

	public int Sell(bool simulate = false)
	{
		int totalPrice = 0;
		foreach (News item in list)
		{
			if (item.IsEnabledToSell())
			{
				// Only the simulated pass adds up prices; a real sale returns 0.
				if (simulate)
				{
					totalPrice += item.GetPrice(false);
				}
				else
				{
					item.Sell();
				}
			}
		}
		return totalPrice;
	}

	public int GetTotalPrice()
	{
		int totalPrice = 0;
		foreach (News item in list)
		{
			if (item.IsEnabledToSell())
			{
				totalPrice += item.GetPrice(false);
			}
		}
		return totalPrice;
	}

	public bool AddRandom(int freshcategory = 1, bool simulate = false)
	{
		Node randomSettlement = Node.GetRandomSettlement(game.caravan.curNode);
		if (!randomSettlement)
		{
			return false;
		}
		return Add(randomSettlement, freshcategory, forceupdate: false, simulate);
	}

	public bool Add(Node _source = null, int freshcategory = 0, bool forceupdate = false, bool simulate = false)
	{
		Node node = (_source ? _source : game.caravan.curNode);
		bool result = false;
		if (!node)
		{
			return false;
		}
		if (node.IsDesertedCove())
		{
			return false;
		}
		if (!simulate)
		{
			game.caravan.InvalidateUI();
		}
		// The entry is dated back by the category's age: today's stamp minus that many days.
		int ageDays = News.FreshCategoryToDays(freshcategory);
		int daystamp = game.calendar.GetDayStamp() - ageDays;
		if (Find(node) == null)
		{
			result = true;
			if (!simulate)
			{
				list.Add(new News(node, daystamp));
				node.BuyNews(game.calendar.GetDayCount(daystamp));
			}
		}
		else
		{
			// An existing entry is refreshed only when its stamp is older than the new one, or
			// always when forceupdate passes 0.
			News news = Find(node, forceupdate ? 0 : daystamp);
			if (news != null)
			{
				result = true;
				if (!simulate)
				{
					news.daystamp = daystamp;
					node.BuyNews(game.calendar.GetDayCount(daystamp));
				}
			}
		}
		// The journal entry is written on every non-simulated call, even when nothing was added or
		// refreshed.
		if (!simulate)
		{
			string text = TextTemplate.GetText(TextTemplateType.GameLog, "JournalUpdateNews");
			text = text.Replace("%sourcelocation%", node.GetName());
			GameLogUI.Add(GameLogType.Journal, text, "news_" + node.uid);
		}
		return result;
	}

	public bool HasNews(Node _source = null, int freshcategory = 1)
	{
		Node node = (_source ? _source : game.caravan.curNode);
		if (!node)
		{
			return false;
		}
		int ageDays = News.FreshCategoryToDays(freshcategory);
		int daystamp = game.calendar.GetDayStamp() - ageDays;
		// True only when the stored entry is newer than today minus the category's age.
		if (Find(node, daystamp, older: true) == null)
		{
			return false;
		}
		return true;
	}

	private News Find(Node source, int daystamp = 0, bool older = false)
	{
		foreach (News item in list)
		{
			if (item.source != source)
			{
				continue;
			}
			// 0 matches any entry from the node; otherwise older selects entries newer than
			// daystamp, and the default selects entries older than it.
			if (daystamp == 0)
			{
				return item;
			}
			if (!older && daystamp > item.daystamp)
			{
				return item;
			}
			if (older && daystamp < item.daystamp)
			{
				return item;
			}
		}
		return null;
	}

	public bool Search(string search)
	{
		// Case-insensitive substring match on source names; search must not be null.
		string text = search.ToLower().Trim();
		foreach (News item in list)
		{
			if ((bool)item.source && item.source.GetName().ToLower().Contains(text))
			{
				return true;
			}
		}
		return false;
	}

	public void Remove(Node source)
	{
		for (int i = list.Count - 1; i >= 0; i--)
		{
			News news = list[i];
			if (news.source == source)
			{
				list.Remove(news);
			}
		}
	}

	public void RemoveAll()
	{
		game.caravan.InvalidateUI();
		list.Clear();
	}

	public bool Update(bool simulate = false)
	{
		bool result = false;
		// Entries older than category 6's age are expired; the loop runs backwards so removals
		// keep indices valid, and simulate only reports whether any would go.
		int maxAgeDays = News.FreshCategoryToDays(6);
		for (int i = list.Count - 1; i >= 0; i--)
		{
			News news = list[i];
			if (news.GetDaysOld() > maxAgeDays)
			{
				result = true;
				if (!simulate)
				{
					list.Remove(news);
				}
			}
		}
		return result;
	}
}
