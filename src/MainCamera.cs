using UnityEngine;

/// <summary>
/// The map camera on "Main Camera". The zoom is the orthographic size: the larger, the farther
/// out. The mouse wheel steps between minZoom and maxZoom; SetZoom may go beyond them (the intro
/// flyover starts farther out).
/// </summary>
public class MainCamera : MonoBehaviour
{
	[HideInInspector] public Map map;
	[HideInInspector] public Game game;
	public float minZoom = 80f;
	public float maxZoom = 240f;
	public float zoomStep = 20f;
	/// <summary>
	/// Share of the way to the target zoom that one second covers.
	/// </summary>
	public float zoomSpeed = 8f;

	private Camera cam;
	private float targetZoom;
	// Only an eased zoom in progress drives the size: hero combat sets it itself.
	private bool zooming;

	private void Awake()
	{
		cam = GetComponent<Camera>();
		targetZoom = Mathf.Clamp(cam.orthographicSize, minZoom, maxZoom);
		cam.orthographicSize = targetZoom;
	}

	private void LateUpdate()
	{
		if (!zooming) return;
		float zoom = Mathf.Lerp(cam.orthographicSize, targetZoom, Mathf.Clamp01(zoomSpeed * Time.deltaTime));
		if (Mathf.Abs(zoom - targetZoom) < 0.01f)
		{
			zoom = targetZoom;
			zooming = false;
		}
		cam.orthographicSize = zoom;
	}

	/// <summary>
	/// Moves the camera over the point, keeping its distance (z). The map smooths the path itself,
	/// so a step and a jump are both taken at once.
	/// </summary>
	public void SetPosition(Vector3 pos, bool instant)
	{
		transform.position = new Vector3(pos.x, pos.y, transform.position.z);
	}

	/// <summary>
	/// Sets the zoom to reach; instant sets it this frame, otherwise it is eased in.
	/// </summary>
	public void SetZoom(float zoom, bool instant)
	{
		targetZoom = zoom;
		zooming = !instant;
		if (instant) cam.orthographicSize = zoom;
	}

	public float GetZoom() => zooming ? targetZoom : cam.orthographicSize;

	/// <summary>
	/// One wheel step closer, not past minZoom (from beyond maxZoom it still steps closer).
	/// </summary>
	public void ZoomIn() => SetZoom(Mathf.Min(GetZoom(), Mathf.Max(minZoom, GetZoom() - zoomStep)), false);

	public void ZoomOut() => SetZoom(Mathf.Max(GetZoom(), Mathf.Min(maxZoom, GetZoom() + zoomStep)), false);

	/// <summary>
	/// The map point under the mouse, on the map's plane (z = 0).
	/// </summary>
	public Vector3 GetMouseWorldPosition()
	{
		Vector3 pos = cam.ScreenToWorldPoint(Input.mousePosition);
		return new Vector3(pos.x, pos.y, 0f);
	}
}
