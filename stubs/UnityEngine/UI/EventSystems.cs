// Stand-in for the engine's UnityEngine.EventSystems: UIBehaviour, EventSystem, pointer event data and the handler interfaces.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();

        public static EventSystem current => systems.Count > 0 ? systems[0] : null;

        protected void OnEnable() { systems.Add(this); }
        protected void OnDisable() { systems.Remove(this); }

        // True when the mouse is over an active graphic that takes raycasts (screen-space overlay: world units are pixels).
        public bool IsPointerOverGameObject()
        {
            Vector2 mouse = Input.mousePosition;
            // Unity asks the current input module about the pointer's last raycast; this stub
            // instead tests every Graphic's rect itself.
            foreach (Graphic g in FindObjectsOfType<Graphic>())
            {
                if (!g.raycastTarget || !g.IsActive() || g.rectTransform == null) continue;
                if (g.rectTransform.rect.Contains((Vector2)g.rectTransform.InverseTransformPoint(mouse))) return true;
            }
            return false;
        }
    }

    public class BaseEventData
    {
        /// <summary>
        /// The argument is dropped here; Unity's BaseEventData keeps the event system it was made
        /// for.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public InputButton button;

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
}
