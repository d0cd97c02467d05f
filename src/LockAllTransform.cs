using UnityEngine;

/// <summary>
/// An editor-only lock; every method returns early in play mode.
/// </summary>
[ExecuteInEditMode]
public class LockAllTransform : MonoBehaviour
{
	Vector3 position;
	Quaternion rotation;
	Vector3 scale;
	void OnEnable()
	{
		if(Application.isPlaying) return;
		// Because of the bitwise AND, this sets only NotEditable.
		transform.hideFlags = HideFlags.NotEditable & ~HideFlags.HideInHierarchy;
		CopyTransform();
	}

	void OnDisable()
	{
		if(Application.isPlaying) return;
		transform.hideFlags = HideFlags.None;
	}

	void Reset()
	{
		CopyTransform();
	}

	void CopyTransform()
	{
		if(Application.isPlaying) return;
		// The local position is stored, and Update writes it back as localPosition; the two match
		// whatever the parent's transform.
		position = transform.localPosition;
		rotation = transform.localRotation;
		scale = transform.localScale;
	}

	void Update()
	{
		if(Application.isPlaying) return;
		transform.localPosition = position;
		transform.localRotation = rotation;
		transform.localScale = scale;
	}
}
