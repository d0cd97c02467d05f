using UnityEngine;

/// <summary>
/// The screen recorder of test builds, added to the game object beside the console. Nothing in
/// the game calls it.
/// </summary>
public class ScreenRecorder : MonoBehaviour
{
}
