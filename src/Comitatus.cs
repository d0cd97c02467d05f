/*
 * Holds a PerkManager for the Comitatus perk group, created in Awake.
 */
using UnityEngine;

public class Comitatus : MonoBehaviour
{
	private void Awake()
	{
		this.perks = new PerkManager(PerkGroup.Comitatus);
	}

	public static Game game;

	public PerkManager perks;
}
