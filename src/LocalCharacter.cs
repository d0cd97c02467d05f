using UnityEngine;
using Vagrus.Data;

/// <summary>
/// Placement of a character's art in combat; shares its id with the character.
/// </summary>
public class LocalCharacter : AirTableItem<LocalCharacter>
{
	public float animScale = 1f;
	public Vector3 idleAnimOffset;
	public Vector2 headPosition;
	public Vector2 bloodPosition;
	public Vector2 projectilePosition;
	public Vector3 clashOffset;

	public float GetAnimScale() => animScale;
}
