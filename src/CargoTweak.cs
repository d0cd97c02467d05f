/// <summary>
/// Cargo screen tuning.
/// </summary>
public class CargoTweak
{
    /// <summary>
    /// Where the stash slots sit in the cargo grid.
    /// </summary>
    public static CargoStashPosition stashPosition = CargoStashPosition.EndOfLine;

    // Equipment list: only the owned pieces, filtered by the selected categories, and a drag
    // selects the category of the dragged piece
    public static bool ShowOnlyOwnedEquipments = true;
    public static bool FilterEquipmentsByCategory = true;
    public static bool DragFromEquipmentsUpdateCategory = false;
}
