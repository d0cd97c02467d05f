/*
 * A component holding one static game reference, shared by every instance.
 */
using UnityEngine;

public class BaseUIExTab : MonoBehaviour
{
	public static Game game;
}
