/*
 * On pointer enter, eases the object toward an offset position and lerps its rotation and scale
 * toward targets; on exit, disable or timeout it snaps back to the values captured at the start. A
 * 0.2 second threshold debounces hovering: entering within it after an exit is ignored, and an
 * exit within it after the start is deferred through stopTime, which Update checks every frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class HoverAnim : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	public Vector2 offset;

	public float angle;

	public float scale;

	public float speed;

	public float smoothTime;

	private Vector3 startPosition;
	private Vector3 endPosition;

	private Quaternion startRotation;
	private Quaternion endRotation;

	private Vector3 startScale;
	private Vector3 endScale;

	private float interpolation;

	private bool animating;

	private float enterTime;
	private float exitTime;

	private static float thresholdDuration = 0.2f;

	float startTime;
	float stopTime;

	private void Awake()
	{
	}

	void Reset()
	{
		offset = new Vector2(30, 30);
		angle = 0;
		speed = 15;
		smoothTime = 0.1f;
		scale = 1;
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		if (animating)
			return;

		if (Time.time < exitTime + thresholdDuration)
			return;

		StartAnim();
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		exitTime = Time.time;
		// Example: entering at 5.0 and leaving at 5.1 sets stopTime to 5.2, and Update stops the
		// animation on the first frame after that.
		if (Time.time > enterTime + thresholdDuration)
		{
			StopAnim();
		}
		else
		{
			// We need to schedule an exit

			stopTime = enterTime + thresholdDuration;
		}
	}

	private void OnDisable()
	{
		StopAnim();
	}

	void Update()
	{
		if (!animating)
			return;

		if (!gameObject.activeInHierarchy)
			StopAnim();

		if (Time.time > stopTime)
		{
			StopAnim();
			return;
		}

		gameObject.transform.localPosition = Game.SmoothVector(gameObject.transform.localPosition, endPosition, smoothTime);
		gameObject.transform.localRotation = Quaternion.Lerp(startRotation, endRotation, interpolation);
		gameObject.transform.localScale = Vector3.Lerp(startScale, endScale, interpolation);
		// Rotation and scale follow interpolation, which with speed 15 reaches its clamp of 1
		// after about 0.067 seconds; position eases separately by smoothTime.
		interpolation += speed * Time.deltaTime;
		interpolation = Mathf.Clamp(interpolation, 0.0f, 1.0f);
	}

	private void StartAnim()
	{
		if (animating)
			return;

		animating = true;
		enterTime = Time.time;
		exitTime = 0f;
		stopTime = enterTime + 86400f;			// Set to a large amount and once Update() passes that point, disable the animation.		
		interpolation = 0.0f;
		startPosition = gameObject.transform.localPosition;
		endPosition = startPosition + new Vector3(offset.x, offset.y, 0);
		startRotation = gameObject.transform.localRotation;
		// Only the z rotation is offset by angle, and the target scale is absolute, not relative
		// to the captured start scale.
		endRotation = Quaternion.Euler(0, 0, startRotation.eulerAngles.z + angle);
		startScale = gameObject.transform.localScale;
		endScale = scale * Vector3.one;
	}

	public void StopAnim()
	{
		if (!animating)
			return;

		animating = false;
		gameObject.transform.localPosition = startPosition;
		gameObject.transform.localRotation = startRotation;
		gameObject.transform.localScale = startScale;

	}
}
