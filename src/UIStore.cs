/// <summary>
/// An open panel and its sorting order, as GetAllUI lists them for reopening in order.
/// </summary>
public class UIStore
{
	public MenuType menuType;
	public int order;

	public UIStore(MenuType menuType, int order)
	{
		this.menuType = menuType;
		this.order = order;
	}
}
