/*
 * Animates one visual effect object, moving, scaling, rotating and fading it, then destroying it
 * and optionally spawning a follow-up decale. Awake randomises start values and sets start and
 * destroy times scaled by HeroCombat.CombatSpeed. After the start time, each Update runs
 * UpdateProperties, which advances the values and checks every destroy condition, then
 * UpdateTransform, which writes them to the transform and renderer colour. FixedUpdate adds
 * acceleration once the first update has run. SetParent must be called before the start time,
 * since a decale without a parent kills itself in UpdateTransform.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Decale : MonoBehaviour
{
	/// <summary>
	/// Depth limit for the chain of children spawned by Kill; a deeper spawn is refused with an
	/// error.
	/// </summary>
	private const int					DECALE_MAX_CHILDS = 5;

	public bool							bloodDecale;

	[Header("Color")]
	public Color						color;

	[Header("Positioning")]
	public DecaleOrder					order;
	[Tooltip("Init position")]
	public Vector2						position;
	[Tooltip("Add random to init pos +-")]
	public float						positionrand;
	[Tooltip("Change position (1/s)")]
	public Vector2						velocity;
	[Tooltip("Acceleration (1/s2)")]
	public Vector2						acceleration;
	[Tooltip("Minimum Velocity (1/s)")]
	public Vector2						minvelocity;
	[Tooltip("Minimum Velocity (1/s)")]
	public Vector2						maxvelocity;

	[Header("Rotating")]
	[Tooltip("Initial rotation (degrees)")]
	[Range(0, 360)]
	public float						rotation;
	[Tooltip("Add random to init rotation")]
	public float						rotationrand;
	[Tooltip("Rotate speed (1/s)")]
	public float						rotatespd;
	[Tooltip("Rotate speed random (1/s)")]
	public float						rotatespdrand;

	[Header("Transparency")]
	[Tooltip("Initial opacity")]
	[Range(0, 1)]
	public float						opacity;
	[Tooltip("Opacity speed (1/s)")]
	public float						opacityspd;
	[Tooltip("Opacity speed random (1/s)")]
	public float						opacityspdrand;
	[Tooltip("Opacity vibrate speed (1/s)")]
	public float						vibratespd;
	[Tooltip("Opacity vibrate amplitude")]
	public float						vibrateamp;

	[Header("Scaling")]
	[Tooltip("Initial scale")]
	public float						scale;
	[Tooltip("Change scaling (1/s)")]
	public float						scalespd;

	[Header("Timing")]
	[Tooltip("Show delay (s)")]
	public float						delay;
	[Tooltip("Hold initial status (s)")]
	public float						hold;
	[Tooltip("Kill after (s)")]
	public float						duration;
	[Tooltip("Fade out if killed")]
	public bool							destroyFadeout;
	[Tooltip("Create child decale if killed")]
	public GameObject					child;

	[Tooltip("Destroy if event occured")]
	public DecaleDestroyEvent			destroyEvent;
	[Tooltip("Value for destroy event")]
	public float						eventValue;

	private GameObject					parentGO;
	private bool						texttype;
	private bool						started;
	private bool						flip;
	private bool						skilldecale;
	private bool						transformParent;
	private Vector2						origScale;
	/// <summary>
	/// Outside multiplier applied on top of the decale's own opacity; Awake sets it to 1.
	/// </summary>
	private float						externalopacity;
	/// <summary>
	/// Bounds that UpdateProperties holds the animated scale to.
	/// </summary>
	private float						minscale;
	private float						maxscale;

	private float						startTime;
	private float						startMoveTime;
	private float						startScaleTime;
	private float						startOpacityTime;
	private float						startRotatingTime;
	private float						destroyTime;

	private List<GameObject>			pool;

	/// <summary>
	/// How many Kill spawns led to this decale; copied to each child before the depth check.
	/// </summary>
	private int							childLevel;

	/// <summary>
	/// Unity calls Reset in the editor to fill in defaults; velocity limits of ±100 per axis leave
	/// clamping inactive unless changed.
	/// </summary>
	void Reset()
	{
		order = DecaleOrder.FrontOfCharacter;
		color = Color.white;

		position = Vector2.zero;
		positionrand = 0;
		velocity = Vector2.zero;
		acceleration = Vector2.zero;
		minvelocity = new Vector2(-100, -100);
		maxvelocity = new Vector2( 100,  100);

		rotation = 0;
		rotationrand = 0;
		rotatespd = 0;
		rotatespdrand = 0;

		opacity = 1;
		opacityspd = 0;
		opacityspdrand = 0;
		
		scale = 1;
		scalespd = 0;

		vibratespd = 0;
		vibrateamp = 0;

		delay = 0;
		hold = 0;
		duration = 0;
		destroyFadeout = false;
		child = null;
		pool = null;

		destroyEvent = DecaleDestroyEvent.None;
		eventValue = 0;
	}

	void Awake()
	{
		this.childLevel = 0;
		started = false;
		flip = false;
		skilldecale = false;
		texttype = false;
		transformParent = false;
		parentGO = null;
		minscale = 0.01f;
		maxscale = 5;
		destroyTime = 0;
		
		startTime = Time.time;
		startMoveTime = 0;
		startScaleTime = 0;
		startOpacityTime = 0;
		startRotatingTime = 0;
		
		// Non-negative ranges keep each Random.Range call below from getting reversed bounds.
		positionrand = Mathf.Abs(positionrand);
		opacityspdrand = Mathf.Abs(opacityspdrand);
		rotationrand = Mathf.Abs(rotationrand);
		rotatespdrand = Mathf.Abs(rotatespdrand);

		var animator = GetComponent<Animator>();
		if (animator)
		{
			animator.speed = HeroCombat.CombatSpeed;

			// For this event the lifetime becomes the length of the first clip playing on layer 0,
			// before the speed scaling below.
			if (destroyEvent == DecaleDestroyEvent.AfterFirstAnimationInController && animator)
			{
				var clipinfos = animator.GetCurrentAnimatorClipInfo(0);
				if (clipinfos != null && clipinfos.Length > 0)
					duration = clipinfos[0].clip.length;
			}
		}

		position += new Vector2(Random.Range(-positionrand, positionrand), Random.Range(-positionrand, positionrand));
		rotation += Random.Range(-rotationrand, rotationrand);
		rotatespd += Random.Range(-rotatespdrand, rotatespdrand);
		opacityspd += Random.Range(-opacityspdrand, opacityspdrand);

		// Delay and lifetime are divided by combat speed: with delay 1, duration 2 and speed 2,
		// startTime is half a second away and destroyTime one second after it. A zero duration
		// leaves destroyTime at 0, which turns timed destruction off.
		SetDuration(delay / HeroCombat.CombatSpeed, duration / HeroCombat.CombatSpeed);
		// Hold times are measured from this startTime and are not speed-scaled; if SetDuration
		// later moves startTime, they stay put until set again.
		SetAllHoldTime(hold);
		externalopacity = 1f;

		Game.SetOpacity(this.gameObject, 0);
	}

	public void SetParent(GameObject parent, bool transformParent = true)
	{
		parentGO = parent;
		this.transformParent = transformParent;
		if (transformParent)
		{
			// origScale is read after reparenting, so it is the local scale under the new parent;
			// UpdateTransform multiplies it by scale each frame.
			transform.SetParent(parent.transform);
			origScale = transform.localScale;
		}

		// Each child sprite gets its own fade to full alpha over 0.2 seconds.
		var SpriteRenderers = GetComponentsInChildren<SpriteRenderer>();
		for (int i = 0; i < SpriteRenderers.Length; i++)
			StartCoroutine(FadeInAllVisualsOverTime(SpriteRenderers[i].gameObject, 1f, 0.2f));
	}

	IEnumerator FadeInAllVisualsOverTime(GameObject go, float aimValue, float time)
	{
		if (go != null)
		{
			Color colortime = go.GetComponent<SpriteRenderer>().color;
			// t grows by the share of the fade time each frame took, so 0.2 seconds at 60 frames
			// per second takes about 12 steps; go is rechecked because it may be destroyed
			// mid-fade.
			for (float t = 0f; t < 1; t += Time.deltaTime / time)
			{
				float opavalue = Mathf.Lerp(colortime.a, aimValue, t);
				if (go != null)
					go.GetComponent<SpriteRenderer>().color = new Color(go.GetComponent<SpriteRenderer>().color.r, go.GetComponent<SpriteRenderer>().color.g, go.GetComponent<SpriteRenderer>().color.b, opavalue);
				yield return null;
			}
			// Sets the exact target alpha, since the loop stops before t reaches 1.
			if (go != null)
				go.GetComponent<SpriteRenderer>().color = new Color(go.GetComponent<SpriteRenderer>().color.r, go.GetComponent<SpriteRenderer>().color.g, go.GetComponent<SpriteRenderer>().color.b, aimValue);
		}
	}

	public void SetOrigScale(float _scale)
	{
		// The Vector3 is narrowed to the Vector2 field, keeping x and y.
		origScale = _scale * Vector3.one;
	}

	public void SetExternalOpacity(float _opacity)
	{
		externalopacity = _opacity;
	}

	public void SetDestroyEvent(DecaleDestroyEvent ev, float val)
	{
		destroyEvent = ev;
		eventValue = val;
	}

	public void AddToPool(List<GameObject> pool)
	{
		this.pool = pool;
		pool.Add(gameObject);
	}

	public void SetFlip(bool flip)
	{
		this.flip = flip;
	}

	public void SetSkillDecale(bool skilldecale = true)
	{
		this.skilldecale = skilldecale;
	}

	public bool IsText()
	{
		return texttype;
	}

	/// <summary>
	/// duration is multiplied by combat speed and divided again, so text decales last their plain
	/// duration while delay stays scaled: with duration 3 and speed 2 a text decale lives 3
	/// seconds, others 1.5.
	/// </summary>
	public void SetTextType()
	{
		texttype = true;
		duration *= HeroCombat.CombatSpeed;
		SetDuration(delay / HeroCombat.CombatSpeed, duration / HeroCombat.CombatSpeed);
	}

	public void SetColor(Color color)
	{
		this.color = color;
	}

	/// <summary>
	/// Non-positive values leave the current start or destroy time as it was.
	/// </summary>
	public void SetDuration(float delay, float duration)
	{
		if (delay > 0f)
			startTime = Time.time + delay;

		if (duration > 0f)
			destroyTime = startTime + duration;
	}

	public void SetMoveHoldTime(float holdtime = 0f)
	{
		startMoveTime = startTime + holdtime;
	}

	public void SetScaleHoldTime(float holdtime = 0f)
	{
		startScaleTime = startTime + holdtime;
	}

	public void SetOpacityHoldTime(float holdtime = 0f)
	{
		startOpacityTime = startTime + holdtime;
	}

	public void SetRotatingHoldTime(float holdtime = 0f)
	{
		startRotatingTime = startTime + holdtime;
	}

	public void SetAllHoldTime(float holdtime = 0f)
	{
		SetMoveHoldTime(holdtime);
		SetScaleHoldTime(holdtime);
		SetOpacityHoldTime(holdtime);
		SetRotatingHoldTime(holdtime);
	}

	public void Kill()
	{
		if (child != null && child.name != gameObject.name)  // same names mean circular
		{
			// Incrementing before the check allows five generations of children; the decale whose
			// level would become 6 logs an error instead.
			this.childLevel += 1;

			if (this.childLevel <= DECALE_MAX_CHILDS)
			{
				// Instantiate runs the child's Awake at once, so the values copied below overwrite
				// its own randomised position, rotation and scale.
				Decale decale = (Instantiate(child)).GetComponent<Decale>();
				decale.childLevel = this.childLevel;
				if (parentGO)
					decale.SetParent(parentGO, transformParent);
				if (pool != null)
					decale.AddToPool(pool);

				decale.position = position;
				decale.rotation = rotation;
				decale.scale = scale;
				decale.SetFlip(flip);
				decale.SetSkillDecale(skilldecale);
				// The child lives for what is left of the clash after this decale's unscaled
				// duration and delay; if that is zero or less, the destroy time from the child's
				// Awake stays.
				decale.SetDuration(0f, HeroCombat.clashDuration / HeroCombat.CombatSpeed - duration - delay);
			}
			else
				Debug.LogError("Decale child overflow");

		}
		// Destroy takes effect at the end of the frame, so code after a Kill call still runs on
		// this object in the same frame.
		Destroy(gameObject);
	}

	void FixedUpdate()
	{
		if (!started)
			return;

		// handle acceleration
		if (acceleration != Vector2.zero)
		{
			// Acceleration is added per fixed step scaled by combat speed, not by the step's
			// length, and each velocity axis is then held to its min and max.
			velocity += acceleration * HeroCombat.CombatSpeed;

			if (velocity.x < minvelocity.x)
				velocity.x = minvelocity.x;

			if (velocity.x > maxvelocity.x)
				velocity.x = maxvelocity.x;

			if (velocity.y < minvelocity.y)
				velocity.y = minvelocity.y;

			if (velocity.y > maxvelocity.y)
				velocity.y = maxvelocity.y;
		}
	}

	void UpdateProperties(ref float addopacity)
	{
		started = true;
		// Every rate below is per second of combat time; each channel waits for its own hold time
		// before changing.
		var delta = Time.deltaTime * HeroCombat.CombatSpeed;

		if (Time.time > startMoveTime)
			position += velocity * delta;

		if (Time.time > startScaleTime)
		{
			scale += scalespd * delta;
			if (scale > maxscale) scale = maxscale;
			if (scale < minscale) scale = minscale;
		}

		if (Time.time > startOpacityTime)
			opacity += opacityspd * delta;

		if (Time.time > startRotatingTime)
			rotation += rotatespd * delta;

        if (opacity > 1)
			opacity = 1;

		// Opacity falling below zero ends the decale at once; the fade-out below clamps to zero
		// first, so that path ends through the destroy time instead.
		if (opacity < 0)
		{
			opacity = 0;
			Kill();
			return;
		}

		// handle vibrate
		if (vibratespd > 0)
			addopacity = vibrateamp * Mathf.Sin(vibratespd * (Time.time * HeroCombat.CombatSpeed));

		// handle destroy time
		if (destroyTime > 0)
		{
			var timeleft = destroyTime - Time.time;
			// With fade-out on, opacity drops 1 per combat second while less than 2 seconds
			// remain: destroyTime 10 at time 8.5 leaves 1.5, so it is fading.
			var beforedestroy = timeleft - 1;

			if (destroyFadeout && timeleft > 0 && beforedestroy < 1)
			{
				opacity -= delta;
				if (opacity < 0) opacity = 0;
			}

			if (timeleft < 0)
			{
				Kill();
				return;
			}

		}

		// normalize rotation
		if (rotation > 360)
			rotation -= 360;
		else if (rotation < 0)
			rotation += 360;

		// handle event destroy
		switch (destroyEvent)
		{
		// Each case pins the value to eventValue before killing; with no return, UpdateTransform
		// still draws this frame with the pinned value.
		case DecaleDestroyEvent.GreaterThanX:
			if (position.x > eventValue)
			{
				position.x = eventValue;
				Kill();
			}
			break;

		case DecaleDestroyEvent.LessThanX:
			if (position.x < eventValue)
			{
				position.x = eventValue;
				Kill();
			}
			break;

		case DecaleDestroyEvent.GreaterThanY:
			if (position.y > eventValue)
			{
				position.y = eventValue;
				Kill();
			}
			break;

		case DecaleDestroyEvent.LessThanY:
			if (position.y < eventValue)
			{
				position.y = eventValue;
				Kill();
			}
			break;

		case DecaleDestroyEvent.GreaterThanRot:
			if (rotation > eventValue)
			{
				rotation = eventValue;
				Kill();
			}
			break;

		case DecaleDestroyEvent.LessThanRot:
			if (rotation < eventValue)
			{
				rotation = eventValue;
				Kill();
			}
			break;

		case DecaleDestroyEvent.GreaterThanScale:
			if (scale > eventValue)
			{
				scale = eventValue;	
				Kill();
			}
			break;

		case DecaleDestroyEvent.LessThanScale:
			if (scale < eventValue)
			{
				scale = eventValue;
				Kill();
			}
			break;
		}
	}

	void UpdateTransform(float addopacity)
	{
		// flip mirrors the decale by negating the x scale.
		float orientation = flip ? -1 : 1;

		if (transformParent)
		{
			transform.localPosition = new Vector3(position.x, position.y, 0);
			if (skilldecale)
			{
				transform.localScale = new Vector3(orientation * origScale.x, origScale.y, 1) * this.scale;
				transform.rotation = Quaternion.Euler (0f, 0f, rotation);
			}
			else
			{
				transform.localScale = new Vector3(orientation * origScale.x, origScale.y, 1) * this.scale;
				transform.rotation = Quaternion.Euler(0f, 0f, rotation);
			}
			
		}
		else if (parentGO)
		{
			// Without reparenting, the decale follows the parent's world position plus its offset
			// each frame, and its scale ignores origScale.
			transform.localPosition = parentGO.transform.position + new Vector3(position.x, position.y, 0);
			transform.localScale = new Vector3(orientation, 1, 1) * this.scale;
			transform.rotation = Quaternion.Euler(0f, 0f, rotation);
		}
		else
		{
			// With neither a transform parent nor a parent object there is nowhere to place the
			// decale, so it is destroyed.
			Kill();
			return;
		}

		// change opacity
		var realopacity = externalopacity * (opacity + addopacity);
		// Vibration is added before the outside multiplier and the result is clamped: external
		// 0.5, opacity 0.8 and vibration 0.3 give 0.55.
		if (realopacity < 0) realopacity = 0;
		if (realopacity > 1) realopacity = 1;

		// Child renderers are coloured only when the root has none; reading material gives each
		// renderer its own copy, so objects sharing the material are untouched.
		var renderer = GetComponent<Renderer>();
		if (renderer != null)
			renderer.material.color = new Color(color.r, color.g, color.b, color.a * realopacity);
		else
		{
			var renderers = GetComponentsInChildren<Renderer>();
			foreach (var r in renderers)
				r.material.color = new Color(color.r, color.g, color.b, color.a * realopacity);
		}
	}

	void Update()
	{
		// startTime and destroyTime are absolute Time.time values, so skipping frames here does
		// not push them back.
		if (Game.IsPaused())
			return;

		float addopacity = 0;

		// Before startTime nothing changes, and started stays false, so FixedUpdate adds no
		// acceleration either.
		if (Time.time > startTime)
		{
			UpdateProperties(ref addopacity);
			UpdateTransform(addopacity);
		}
	}
}
