/*
 * A MonoBehaviour with a single static Game field, shared by the class.
 */
using UnityEngine;

public class UserInterfaceScroll : MonoBehaviour
{
	public static Game game;
}
