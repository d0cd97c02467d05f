/*
 * Groups twelve serializable float factors for node distance, three road kinds, four terrains and
 * four weathers, each starting at zero.
 */
using UnityEngine;

[System.Serializable]
public class MovPointFactors
{
	public float nodeDistance = 0;
	public float pavedRoad = 0;
	public float dirtRoad = 0;
	public float noRoad = 0;
	public float terrain1 = 0;
	public float terrain2 = 0;
	public float terrain3 = 0;
	public float terrain4 = 0;
	public float weather1 = 0;
	public float weather2 = 0;
	public float weather3 = 0;
	public float weather4 = 0;
}
