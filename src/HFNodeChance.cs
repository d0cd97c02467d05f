using UnityEngine;

// Low fantasy chance to success (or fail the check)
[System.Serializable]
public class HFNodeChance
{
	/// <summary>
	/// Set only by the building constructor. The empty constructor leaves it false.
	/// </summary>
	public bool valid; // Valid = he chance was updated in the last marching iteration and can be used for opportunity chance during marching
	public float min; // Chance minimum
	public float max; // Chance maximum
	public float rnd; // Chance rnd 0..1 - roll vs success threshold
	public float rndSuccess; // Chance rnd adjusted to success
	public float rndFail; // Chance rnd adjusted to fail

	// --- Build -------------------------------------------------------------------------------

	// Empty constructor for save/load
	public HFNodeChance()
	{
	}

	// Build
	public HFNodeChance(float min, float max, float rnd)
	{
		this.valid = true;

		this.min = min;
		this.max = max;
		this.rnd = rnd;

		// Both jittered rolls are computed once when the object is built.
		CalculateSuccessRnd();
		CalculateFailRnd();
	}


	// --- Roll --------------------------------------------------------------------------------

	// Calculate random value for success opportunity
	private void CalculateSuccessRnd()
	{		
		// Adds a spread of up to ±HFChanceSuccessRange percent to rnd, e.g. a range of 10 turns
		// rnd 0.5 into a value within 0.4 to 0.6.
		rndSuccess = rnd + Game.GetFloatRandom(-GeneralSettings.HFChanceSuccessRange / 100f, GeneralSettings.HFChanceSuccessRange / 100f);
		if (rndSuccess < 0) rndSuccess = 0;
		if (rndSuccess > 100) rndSuccess = 100;
	}
	
	// Calculate random value for failure opportunity
	private void CalculateFailRnd()
	{
		// Same spread as for success, using HFChanceFailRange.
		rndFail = rnd + Game.GetFloatRandom(-GeneralSettings.HFChanceFailRange / 100f, GeneralSettings.HFChanceFailRange / 100f);
		if (rndFail < 0) rndFail = 0;
		if (rndFail > 100) rndFail = 100;
	}

	// Get rnd crit success value (0-100)
	public int GetRndCritSuccess()
	{
		// Converts the 0..1 roll to 0..100 by truncation, e.g. 0.567 gives 56.
		return (int)(rnd * 100);
	}

	// Get rnd success vlaue (0-100)
	public int GetRndSuccess()
	{
		// A zero value is taken as not computed yet, which covers objects built by the empty
		// constructor.
		if (rndSuccess == 0) CalculateSuccessRnd();
		return (int)(rndSuccess * 100);
	}

	// Get rnd fail value (0-100)
	public int GetRndFail()
	{
		// A zero value is taken as not computed yet, so the roll is recomputed before use.
		if (rndFail == 0) CalculateFailRnd();
		return (int)(rndFail * 100);
	}
}
