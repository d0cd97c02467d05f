/*
 * A MonoBehaviour holding only a class-wide static Game field.
 */
using UnityEngine;

public class UserInterfaceOption : MonoBehaviour
{
	public static Game game;
}
