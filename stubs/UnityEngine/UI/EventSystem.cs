// Stand-in for Unity UI (uGUI): the event system, event data and the handler interfaces.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
	public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
	public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
	public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
	public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
	public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }

	public enum MoveDirection { Left, Up, Right, Down, None }

	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void Start() { }
		protected virtual void OnDisable() { }
		protected virtual void OnRectTransformDimensionsChange() { }
		public virtual bool IsActive() => enabled && gameObject.activeInHierarchy;
	}

	public class BaseEventData
	{
		/// <summary>
		/// The event system is dropped here, while Unity's BaseEventData keeps it for
		/// selectedObject and currentInputModule.
		/// </summary>
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public Vector2 scrollDelta { get; set; }
	}

	public class AxisEventData : BaseEventData
	{
		public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
		public MoveDirection moveDir { get; set; } = MoveDirection.None;
	}

	public struct RaycastResult
	{
		public GameObject gameObject { get; set; }
	}

	public abstract class BaseRaycaster : UIBehaviour
	{
		public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
	}

	public class EventSystem : UIBehaviour
	{
		public static EventSystem current { get; set; }
		[System.NonSerialized] GameObject selected;
		public GameObject currentSelectedGameObject => selected;

		/// <summary>
		/// Here the latest enabled system becomes current, and disabling it leaves null. Unity
		/// keeps a list of systems and falls back to another enabled one.
		/// </summary>
		protected override void OnEnable() => current = this;
		protected override void OnDisable() { if (current == this) current = null; }

		public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			if (selected == this.selected) return;
			GameObject old = this.selected;
			// The field is set before OnDeselect runs, so deselect handlers already read the new
			// object. Unity updates it after deselecting.
			this.selected = selected;
			UIHost.Execute<IDeselectHandler>(old, h => h.OnDeselect(pointer));
			UIHost.Execute<ISelectHandler>(selected, h => h.OnSelect(pointer));
		}
	}

	// Only named by a `using static`; no triggers are set on it.
	public class EventTrigger : MonoBehaviour { }
}
