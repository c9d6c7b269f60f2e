// Stand-in for UnityEngine.EventSystems.EventSystem and its event data: the current event system, the host-set pointer state and the UI raycast.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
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

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public int depth;
        public Vector2 screenPosition;
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_Systems = new List<EventSystem>();

        public static bool pointerOverUI { get; set; }

        public static EventSystem current
        {
            get { return s_Systems.Count > 0 ? s_Systems[0] : null; }
            set
            {
                if (value != null && s_Systems.Remove(value))
                {
                    s_Systems.Insert(0, value);
                }
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_Systems.Add(this);
        }

        protected override void OnDisable()
        {
            s_Systems.Remove(this);
            base.OnDisable();
        }

        protected virtual void Update()
        {
            if (current != this)
            {
                return;
            }
            foreach (BaseInputModule module in GetComponents<BaseInputModule>())
            {
                if (module.isActiveAndEnabled)
                {
                    module.Process();
                    return;
                }
            }
        }

        /// <summary>
        /// Both overloads return the host-set flag and ignore the pointer, whereas Unity asks the
        /// current input module.
        /// </summary>
        public bool IsPointerOverGameObject()
        {
            return pointerOverUI;
        }

        public bool IsPointerOverGameObject(int pointerId)
        {
            return pointerOverUI;
        }

        /// <summary>
        /// This hits raycast-target Graphics on screen-space roots without any GraphicRaycaster,
        /// frontmost first, with depth set to the draw index. Unity collects hits from raycaster
        /// components and sorts them.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            List<Graphic> drawn = Canvas.GraphicsInDrawOrder();
            for (int i = drawn.Count - 1; i >= 0; i--)
            {
                if (drawn[i].IsHitBy(eventData.position))
                {
                    raycastResults.Add(new RaycastResult { gameObject = drawn[i].gameObject, depth = i, screenPosition = eventData.position });
                }
            }
        }
    }
}
