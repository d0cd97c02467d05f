/*
 * Adds the Game and GalaxyManager components on Awake, in that order.
 */
using UnityEngine;

public class GameManager : MonoBehaviour
{
	private void Awake()
    {
        gameObject.AddComponent(typeof(Game));
        gameObject.AddComponent(typeof(GalaxyManager));
    }
}
