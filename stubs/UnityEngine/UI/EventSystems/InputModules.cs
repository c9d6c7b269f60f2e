// Stand-in for UnityEngine.EventSystems.BaseInputModule, PointerInputModule and StandaloneInputModule: pointer enter/exit from the host's mouse position.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem
        {
            get { return GetComponent<EventSystem>(); }
        }

        public abstract void Process();
    }

    public abstract class PointerInputModule : BaseInputModule
    {
        private readonly List<RaycastResult> m_Results = new List<RaycastResult>();
        private GameObject m_Hovered;

        protected void ProcessHover(Vector2 position)
        {
            PointerEventData data = new PointerEventData(eventSystem) { position = position };
            eventSystem.RaycastAll(data, m_Results);
            GameObject target = m_Results.Count > 0 ? m_Results[0].gameObject : null;
            if ((object)target == m_Hovered)
            {
                return;
            }
            GameObject previous = m_Hovered;
            m_Hovered = target;
            Transform common = null;
            for (Transform t = target != null ? target.transform : null; t != null && common == null; t = t.parent)
            {
                if (previous && previous.transform.IsChildOf(t))
                {
                    common = t;
                }
            }
            if (previous)
            {
                for (Transform t = previous.transform; t != null && t != common; t = t.parent)
                {
                    Send<IPointerExitHandler>(t.gameObject, h => h.OnPointerExit(data));
                }
            }
            for (Transform t = target != null ? target.transform : null; t != null && t != common; t = t.parent)
            {
                Send<IPointerEnterHandler>(t.gameObject, h => h.OnPointerEnter(data));
            }
        }

        protected override void OnDisable()
        {
            m_Hovered = null;
            base.OnDisable();
        }

        private static void Send<T>(GameObject go, Action<T> call) where T : IEventSystemHandler
        {
            foreach (T handler in go.GetComponents<T>())
            {
                if (handler is Behaviour b && !b.isActiveAndEnabled)
                {
                    continue;
                }
                try
                {
                    call(handler);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    public class StandaloneInputModule : PointerInputModule
    {
        public override void Process()
        {
            // Only hover enter and exit are processed here. Unity's StandaloneInputModule also
            // sends press, click, drag, scroll, submit and cancel events.
            ProcessHover(Input.mousePosition);
        }
    }
}
