using UnityEngine;

namespace Vagrus
{
	/// <summary>
	/// Drives a GameEvent from the Unity frame loop.
	/// </summary>
	public class GameEventHolder : MonoBehaviour
	{
        public GameEvent Event;
		// Update is called once per frame
		void Update ()
        {
            // Null-conditional, so a holder with no event assigned does nothing each frame.
            Event?.Update();
        }
    }
}
