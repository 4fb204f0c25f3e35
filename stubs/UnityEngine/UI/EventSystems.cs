// Stand-in for UnityEngine.EventSystems (Unity's UI package): UIBehaviour, the EventSystem with its raycasts over the
// UI graphics, event data, the handler interfaces and the input modules. Headless there is no pointer: modules send nothing.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IInitializePotentialDragHandler : IEventSystemHandler
    {
        void OnInitializePotentialDrag(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public interface IScrollHandler : IEventSystemHandler
    {
        void OnScroll(PointerEventData eventData);
    }

    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler : IEventSystemHandler
    {
        void OnDeselect(BaseEventData eventData);
    }

    public interface ISubmitHandler : IEventSystemHandler
    {
        void OnSubmit(BaseEventData eventData);
    }

    public class BaseEventData
    {
        readonly EventSystem eventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            this.eventSystem = eventSystem;
        }

        public bool used { get; private set; }

        public void Use()
        {
            used = true;
        }

        public BaseInputModule currentInputModule
        {
            get { return eventSystem == null ? null : eventSystem.currentInputModule; }
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left,
            Right,
            Middle
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 scrollDelta { get; set; }
        public InputButton button { get; set; }
        public bool dragging { get; set; }
        public GameObject pointerEnter { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }

        public Camera enterEventCamera
        {
            get { return pointerCurrentRaycast.module == null ? null : pointerCurrentRaycast.module.eventCamera; }
        }

        public Camera pressEventCamera
        {
            get { return pointerPressRaycast.module == null ? null : pointerPressRaycast.module.eventCamera; }
        }
    }

    public struct RaycastResult
    {
        GameObject m_GameObject;

        public BaseRaycaster module;
        public float index;
        public int depth;
        public int sortingOrder;
        public Vector3 worldPosition;
        public Vector2 screenPosition;

        public GameObject gameObject
        {
            get { return m_GameObject; }
            set { m_GameObject = value; }
        }
    }

    [DisallowMultipleComponent]
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        [NonSerialized] GameObject selected;
        [NonSerialized] BaseInputModule inputModule;
        [NonSerialized] bool selecting;

        public static EventSystem current
        {
            get { return systems.Count > 0 ? systems[0] : null; }
            set
            {
                systems.Remove(value);
                if (value != null) systems.Insert(0, value);
            }
        }

        public GameObject currentSelectedGameObject
        {
            get { return selected; }
        }

        public bool alreadySelecting
        {
            get { return selecting; }
        }

        public BaseInputModule currentInputModule
        {
            get { return inputModule; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            systems.RemoveAll(s => s == null);
            systems.Add(this);
        }

        protected override void OnDisable()
        {
            systems.Remove(this);
            base.OnDisable();
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            // A nested call made while a selection change is running returns silently here. Unity
            // logs an error in that case.
            if (selecting || selected == this.selected) return;
            selecting = true;
            try
            {
                if (this.selected != null)
                {
                    foreach (var h in this.selected.GetComponents<IDeselectHandler>()) h.OnDeselect(pointer);
                }
                this.selected = selected;
                if (selected != null)
                {
                    foreach (var h in selected.GetComponents<ISelectHandler>()) h.OnSelect(pointer);
                }
            }
            finally
            {
                selecting = false;
            }
        }

        // There is no pointer headless, so it is over nothing.
        public bool IsPointerOverGameObject()
        {
            return IsPointerOverGameObject(-1);
        }

        public bool IsPointerOverGameObject(int pointerId)
        {
            return inputModule != null && inputModule.IsPointerOverGameObject(pointerId);
        }

        // Every active raycaster's hits at eventData.position, the front-most first.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (var raycaster in BaseRaycaster.active.ToArray())
            {
                if (raycaster != null && raycaster.IsActive()) raycaster.Raycast(eventData, raycastResults);
            }
            // Hits are ordered only by higher sortingOrder, then higher depth, then lower index.
            // Unity's comparer first weighs the raycasters' camera depth, sort and render order
            // priorities, sorting layer and distance.
            raycastResults.Sort((a, b) =>
            {
                if (a.sortingOrder != b.sortingOrder) return b.sortingOrder.CompareTo(a.sortingOrder);
                if (a.depth != b.depth) return b.depth.CompareTo(a.depth);
                return a.index.CompareTo(b.index);
            });
        }

        protected virtual void Update()
        {
            if (current != this) return;
            // Only the first module found by GetComponent is updated and processed. Unity calls
            // UpdateModule on every input module on the object and switches to the first whose
            // ShouldActivateModule is true.
            if (inputModule == null || !inputModule.IsActive()) inputModule = GetComponent<BaseInputModule>();
            if (inputModule != null && inputModule.IsActive())
            {
                inputModule.UpdateModule();
                inputModule.Process();
            }
        }
    }

    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem
        {
            get { return GetComponent<EventSystem>(); }
        }

        public abstract void Process();

        public virtual void UpdateModule()
        {
        }

        public virtual bool IsPointerOverGameObject(int pointerId)
        {
            return false;
        }
    }

    public abstract class PointerInputModule : BaseInputModule
    {
        public const int kMouseLeftId = -1;
        public const int kMouseRightId = -2;
        public const int kMouseMiddleId = -3;
        public const int kFakeTouchesId = -4;

        [NonSerialized] protected Dictionary<int, PointerEventData> m_PointerData = new Dictionary<int, PointerEventData>();

        protected bool GetPointerData(int id, out PointerEventData data, bool create)
        {
            if (!m_PointerData.TryGetValue(id, out data) && create)
            {
                data = new PointerEventData(eventSystem) { pointerId = id };
                m_PointerData.Add(id, data);
                return true;
            }
            return false;
        }

        protected PointerEventData GetLastPointerEventData(int id)
        {
            GetPointerData(id, out var data, false);
            return data;
        }

        public override bool IsPointerOverGameObject(int pointerId)
        {
            var last = GetLastPointerEventData(pointerId);
            return last != null && last.pointerEnter != null;
        }
    }

    // Reads no device headless: there is no pointer, so it sends no events.
    public class StandaloneInputModule : PointerInputModule
    {
        public override void Process()
        {
        }
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        internal static readonly List<BaseRaycaster> active = new List<BaseRaycaster>();

        public abstract Camera eventCamera { get; }

        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);

        protected override void OnEnable()
        {
            base.OnEnable();
            active.RemoveAll(r => r == null);
            active.Add(this);
        }

        protected override void OnDisable()
        {
            active.Remove(this);
            base.OnDisable();
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    // Hits the graphics of its canvas that are raycast targets and lie under the screen point.
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        Canvas canvas
        {
            get { return GetComponent<Canvas>(); }
        }

        public override Camera eventCamera
        {
            get
            {
                var c = canvas;
                // With no worldCamera this gives null in every render mode except overlay, where
                // it is null anyway. Unity falls back to Camera.main for a world-space canvas.
                if (c == null || c.renderMode == RenderMode.ScreenSpaceOverlay) return null;
                return c.worldCamera;
            }
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var c = canvas;
            if (c == null) return;
            var cam = eventCamera;
            var graphics = GetComponentsInChildren<Graphic>();
            for (var i = graphics.Length - 1; i >= 0; i--)
            {
                var g = graphics[i];
                if (!g.raycastTarget || !g.IsActive() || g.canvas != c) continue;
                if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position, cam)) continue;
                if (!g.Raycast(eventData.position, cam)) continue;
                // depth is the graphic's position in GetComponentsInChildren order, so later
                // children rank in front, and worldPosition is the graphic's transform position.
                // Unity takes depth from the canvas draw order and worldPosition from the ray's
                // hit point.
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = g.gameObject,
                    module = this,
                    index = resultAppendList.Count,
                    depth = i,
                    sortingOrder = c.sortingOrder,
                    screenPosition = eventData.position,
                    worldPosition = g.transform.position
                });
            }
        }
    }
}
