/*
 * Serializable record of a region condition with a block index, logic flags, visit and news flags,
 * unrest and a value.
 */
using System;

[Serializable]
public class RegionDependency
{
	public int blockidx;

	public bool logic_not;

	public bool logic_or;

	public bool visit;

	public bool news;
  
  public int unrest;

  public string uid;

	public int value;

	/// <summary>
	/// region must not be null, since only its GetUID result is kept; the other arguments are
	/// copied unchanged.
	/// </summary>
	public RegionDependency(int blockidx, Region region, bool logic_not, bool logic_or, bool visit, bool news, int unrest, int value)
	{
		this.blockidx = blockidx;
		this.uid = region.GetUID();
		this.logic_not = logic_not;
		this.logic_or = logic_or;
		this.visit = visit;
		this.news = news;
		this.unrest = unrest;
		this.value = value;
	}
}
