// Stand-in for UnityEngine.EventSystems: UIBehaviour, the pointer handler interfaces, event data and an EventSystem that raycasts the UI's graphics.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
        public InputButton button { get; set; }
        public Camera pressEventCamera { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public float distance;
        public int depth;
        public Vector2 screenPosition;
    }

    /// <summary>Holds the selected object and finds the UI graphics under a screen point (screen-space canvases: world corners are pixels).</summary>
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> systems = new List<EventSystem>();
        private GameObject selected;

        public static EventSystem current
        {
            get { systems.RemoveAll(s => s == null); return systems.Count > 0 ? systems[systems.Count - 1] : null; }
            set { if (value == null) return; systems.Remove(value); systems.Add(value); }
        }

        /// <summary>Where the mouse pointer is, in screen pixels (an input stand-in sets it).</summary>
        internal static Vector2 pointerPosition;

        public GameObject currentSelectedGameObject => selected;

        /// <summary>True when a UI graphic that takes raycasts lies under the mouse pointer.</summary>
        public bool IsPointerOverGameObject()
        {
            var hits = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = pointerPosition }, hits);
            return hits.Count > 0;
        }

        protected virtual void OnEnable()
        {
            systems.Remove(this);
            systems.Add(this);
        }

        protected virtual void OnDisable() => systems.Remove(this);

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        /// <summary>Deselects the old object and selects the new one, calling their select handlers.</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (this.selected == selected) return;
            var old = this.selected;
            this.selected = selected;
            if (old != null) foreach (var h in old.GetComponents<IDeselectHandler>()) h.OnDeselect(pointer);
            if (selected != null) foreach (var h in selected.GetComponents<ISelectHandler>()) h.OnSelect(pointer);
        }

        /// <summary>Every active raycast-target graphic under an enabled GraphicRaycaster whose rectangle holds the point, topmost (last drawn) first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var corners = new Vector3[4];
            foreach (var raycaster in FindObjectsOfType<GraphicRaycaster>())
            {
                if (!raycaster.isActiveAndEnabled) continue;
                var hits = new List<RaycastResult>();
                int depth = 0;
                foreach (var g in raycaster.GetComponentsInChildren<Graphic>())
                {
                    depth++;
                    if (!g.isActiveAndEnabled || !g.raycastTarget || !g.IsRaycastBlocking()) continue;
                    g.rectTransform.GetWorldCorners(corners);
                    var p = eventData.position;
                    if (p.x < corners[0].x || p.x > corners[2].x || p.y < corners[0].y || p.y > corners[2].y) continue;
                    hits.Add(new RaycastResult { gameObject = g.gameObject, depth = depth, screenPosition = p });
                }
                raycastResults.AddRange(hits.OrderByDescending(h => h.depth));
            }
        }
    }
}
