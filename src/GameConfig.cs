using UnityEngine;

/// <summary>
/// Percent chances of tests by difficulty, and the modifiers added by a test's modifier grade.
/// </summary>
public class GameConfig : MonoBehaviour
{
	public int testChanceVeryLow = 10;
	public int testChanceLow = 30;
	public int testChanceMid = 50;
	public int testChanceHigh = 70;
	public int testChanceVeryHigh = 90;

	public int testModChanceVVL = 2;
	public int testModChanceVL = 5;
	public int testModChanceL = 10;
	public int testModChanceM = 15;
	public int testModChanceH = 20;
	public int testModChanceVH = 30;
}
