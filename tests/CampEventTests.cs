using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CampEventTests
{
	[Fact]
	public void Debug1()
	{
		GameRun.NewGame();
		var camp = Resources.Load("Camp/Prefab/CampUI") as GameObject;
		var go = (GameObject)Object.Instantiate(camp);
		var back = go.transform.Find("Holder/Back");
		System.Console.Error.WriteLine("DBG back=" + (back != null));
		var t = back.transform.Find("Status/Rations/Btn50");
		System.Console.Error.WriteLine("DBG t=" + (t != null) + " comp=" + (t.GetComponent<ButtonUI>() != null));
	}
}
