// Stand-in for UnityEngine.UI.Graphic and MaskableGraphic: a UI element's colour, RectTransform and raycast target.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField]
        private Color m_Color = Color.white;
        [SerializeField]
        private bool m_RaycastTarget = true;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        /// <summary>
        /// This does nothing here, while in Unity it marks the graphic's layout, vertices and
        /// material for rebuild.
        /// </summary>
        public virtual void SetAllDirty()
        {
        }

        internal bool IsHitBy(Vector2 screenPoint)
        {
            RectTransform rt = rectTransform;
            if (!isActiveAndEnabled || !m_RaycastTarget || rt == null)
            {
                return false;
            }
            Vector3 local = rt.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rt.position.z));
            return rt.rect.Contains(new Vector2(local.x, local.y)) && CanvasGroup.Allows(transform, true);
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
