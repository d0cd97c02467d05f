/*
 * In the editor only, pins the local position, rotation and scale captured on enable or reset,
 * each according to its lock flag. Unlocked parts are tracked every frame, so locking one later
 * freezes its current value.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LockTransform : MonoBehaviour
{
	public bool positionLock = true;
	Vector3 position;
	public bool rotationLock = true;
	Quaternion rotation;
	public bool scaleLock = true;
	Vector3 scale;

	void OnEnable()
	{
		if(Application.isPlaying) return;
		// The transform becomes read-only in the inspector only when all three parts are locked.
		if(positionLock && rotationLock && scaleLock) transform.hideFlags = HideFlags.NotEditable & ~HideFlags.HideInHierarchy;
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
		position = transform.localPosition;
		rotation = transform.localRotation;
		scale = transform.localScale;
	}

	void Update()
	{
		if(Application.isPlaying) return;		
		if(positionLock) transform.localPosition = position;
		else			 position = transform.localPosition;
		if(rotationLock) transform.localRotation = rotation;
		else 		     rotation = transform.localRotation;
		if(scaleLock)    transform.localScale = scale;
		else			 scale = transform.localScale;

	}
}
