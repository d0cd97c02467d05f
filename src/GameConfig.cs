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

	public int testModChanceVVL = -30;
	public int testModChanceVL = -20;
	public int testModChanceL = -10;
	public int testModChanceM = 0;
	public int testModChanceH = 10;
	public int testModChanceVH = 20;
}
