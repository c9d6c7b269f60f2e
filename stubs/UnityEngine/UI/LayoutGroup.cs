// Stand-in for UnityEngine.UI.LayoutGroup, HorizontalOrVerticalLayoutGroup, VerticalLayoutGroup and HorizontalLayoutGroup: their settings only, no layout pass.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField]
        private bool m_ChildControlWidth = true;
        [SerializeField]
        private bool m_ChildControlHeight = true;

        /// <summary>
        /// Changing this marks nothing for rebuild here; Unity's layout group sets its layout
        /// dirty.
        /// </summary>
        public bool childControlWidth
        {
            get { return m_ChildControlWidth; }
            set { m_ChildControlWidth = value; }
        }

        public bool childControlHeight
        {
            get { return m_ChildControlHeight; }
            set { m_ChildControlHeight = value; }
        }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }
}
