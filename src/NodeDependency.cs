/*
 * Serializable record of a node condition: a block index, logic flags, visit, news, leave, enter
 * and camp flags, a NodeCondition, unrest and a value.
 */
using System;

[Serializable]
public class NodeDependency
{
	public int blockidx;

	public bool logic_not;

	public bool logic_or;

	public bool visit;

	public bool news;

	public bool leave;

	public bool enter;

	public bool startcamp;

	public bool endcamp;

	public NodeCondition condition;

  public int unrest;

  /// <summary>
  /// Holds the node's UID rather than a reference to the node itself.
  /// </summary>
  public string uid;

	public int value;

	/// <summary>
	/// node must not be null, since GetUID is called on it; every other argument is copied
	/// unchanged.
	/// </summary>
	public NodeDependency(int blockidx, Node node, bool logic_not, bool logic_or, bool visit, bool news, bool leave, bool enter, bool startcamp, bool endcamp, NodeCondition condition, int unrest, int value)
	{
		this.blockidx = blockidx;
		this.uid = node.GetUID();
		this.logic_not = logic_not;
		this.logic_or = logic_or;
		this.visit = visit;
		this.news = news;
		this.leave = leave;
		this.enter = enter;
		this.startcamp = startcamp;
		this.endcamp = endcamp;
		this.condition = condition;
		this.unrest = unrest;
		this.value = value;
	}
}
