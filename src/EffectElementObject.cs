/*
 * Stores which side an effect icon sits on and its sort order.
 */
using UnityEngine;

public class EffectElementObject : MonoBehaviour {

	void Start () {
	
	}
	
	void Update () {
	
	}

	public enum EffectIconSide
	{
		Right,
		Left
	}

	public EffectIconSide side = EffectIconSide.Right;
	public int effectIconOrder = 0;
}
