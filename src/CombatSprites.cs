/*
 * Groups related Sprite references into four internal structs, each a fixed set of named slots. As
 * structs they are copied on assignment, and any slot never assigned is null. ResistIcons lists
 * its sprites in a different order from the RES members of the enums, so matching goes by name.
 */
#nullable disable
using UnityEngine;

internal struct Icons
{
	public Sprite closeButton;

	public Sprite openButton;
}

internal struct IniImages
{
	public Sprite playerBack;

	public Sprite enemyBack;

	public Sprite normalBorder;

	public Sprite firstBorder;

	public Sprite selectBorder;

	public Sprite grayBack;
}

internal struct LeaderButtons
{
	public Sprite menu;

	public Sprite menuActive;

	public Sprite objective;

	public Sprite objectiveActive;

	public Sprite retreat;

	public Sprite retreatActive;
}

internal struct ResistIcons
{
	public Sprite bleed;

	public Sprite cold;

	public Sprite electric;

	public Sprite mind;

	public Sprite fire;

	public Sprite poison;

	public Sprite magic;

	public Sprite imped;
}
