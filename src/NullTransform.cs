/*
 * In the editor only, keeps the object at world origin with identity rotation and unit local scale
 * every frame, and hides its Transform in the inspector until the component is disabled.
 */
using UnityEngine;

[ExecuteInEditMode]
public class NullTransform : MonoBehaviour
{
	void OnEnable()
	{
		if(Application.isPlaying) return;
		transform.hideFlags = HideFlags.HideInInspector;
		ResetTransform();
	}

	void OnDisable()
	{
		if(Application.isPlaying) return;
		transform.hideFlags = HideFlags.None;
	}

	void ResetTransform()
	{
		if(Application.isPlaying) return;
		transform.position = Vector3.zero;
		transform.rotation = Quaternion.identity;
		transform.localScale = Vector3.one;
	}

	void Update()
	{
		if(Application.isPlaying) return;
		ResetTransform();
	}
}
