using System;
using System.Collections.Generic;

/// <summary>
/// The purchase history of an equipment.
/// </summary>
[Serializable]
public class EquipmentSave
{
	public string uid;
	public List<TradeHistory> tradeHistory = new List<TradeHistory>();

	public EquipmentSave(Equipment equipment)
	{
		uid = equipment.GetUID();
		tradeHistory.AddRange(equipment.GetTradeHistory());
	}
}
