/// <summary>
/// Pairs a row index with that row's height.
/// </summary>
public class ChoiceScrollInfo
{
	public ChoiceScrollInfo(int rowindex, float height)
	{
		this.rowindex = rowindex;
		this.height = height;
	}

	public int rowindex;
	public float height;
}
