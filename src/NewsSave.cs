using System;
using System.Collections.Generic;

/// <summary>
/// A piece of news: its source settlement, day and read flag, and where it was sold, by node UIDs.
/// </summary>
[Serializable]
public class NewsSave
{
	public string source;
	public int daystamp;
	public bool read;
	public List<string> soldNodes = new List<string>();

	public NewsSave(News news)
	{
		source = news.source ? news.source.GetUID() : "";
		daystamp = news.daystamp;
		read = news.read;
		foreach (Node node in news.soldNodes) if (node) soldNodes.Add(node.GetUID());
	}
}
