/*
 * A MonoBehaviour whose one member is a static Game field shared class-wide.
 */
using UnityEngine;

public class UserInterfaceButton : MonoBehaviour
{
	public static Game game;
}
