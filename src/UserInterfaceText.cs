/*
 * A MonoBehaviour that carries nothing but a static Game field.
 */
using UnityEngine;

public class UserInterfaceText : MonoBehaviour
{
	public static Game game;
}
