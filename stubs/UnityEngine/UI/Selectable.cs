// Stand-in for UnityEngine.UI.Selectable and ColorBlock: the interactable state of a UI control, which parent CanvasGroups can veto.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }

        public static ColorBlock defaultColorBlock
        {
            get
            {
                Color light = new Color(245f / 255f, 245f / 255f, 245f / 255f, 1f);
                Color dark = new Color(200f / 255f, 200f / 255f, 200f / 255f, 1f);
                return new ColorBlock
                {
                    normalColor = Color.white,
                    highlightedColor = light,
                    pressedColor = dark,
                    selectedColor = light,
                    disabledColor = new Color(dark.r, dark.g, dark.b, 128f / 255f),
                    colorMultiplier = 1f,
                    fadeDuration = 0.1f
                };
            }
        }
    }

    public class Selectable : UIBehaviour
    {
        [SerializeField]
        private bool m_Interactable = true;
        /// <summary>
        /// Stored only; Unity's default color-tint transition cross-fades the target graphic to
        /// these colors, which nothing here does.
        /// </summary>
        [SerializeField]
        private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField]
        private Graphic m_TargetGraphic;

        public bool interactable
        {
            get { return m_Interactable; }
            // Only stores the flag; Unity also deselects a selected control it disables and
            // refreshes its visual state.
            set { m_Interactable = value; }
        }

        public ColorBlock colors
        {
            get { return m_Colors; }
            set { m_Colors = value; }
        }

        public Graphic targetGraphic
        {
            get { return m_TargetGraphic; }
            set { m_TargetGraphic = value; }
        }

        protected override void Awake()
        {
            base.Awake();
            if (m_TargetGraphic == null)
            {
                m_TargetGraphic = GetComponent<Graphic>();
            }
        }

        public virtual bool IsInteractable()
        {
            return m_Interactable && CanvasGroup.Allows(transform, false);
        }

        internal bool AcceptsUserInput()
        {
            return IsActive() && IsInteractable();
        }
    }
}
