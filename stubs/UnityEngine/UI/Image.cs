// Stand-in for UnityEngine.UI.Image and RawImage: UI graphics showing a sprite (with fill amount) or a texture.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        [SerializeField]
        private Sprite m_Sprite;
        private Sprite m_OverrideSprite;
        [SerializeField]
        private float m_FillAmount = 1f;
        [SerializeField]
        private bool m_PreserveAspect;

        /// <summary>
        /// These setters only store values; Unity's Image also marks itself dirty to redraw the new
        /// sprite, fill or aspect.
        /// </summary>
        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public Sprite overrideSprite
        {
            get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; }
            set { m_OverrideSprite = value; }
        }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }

        public bool preserveAspect
        {
            get { return m_PreserveAspect; }
            set { m_PreserveAspect = value; }
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField]
        private Texture m_Texture;

        public Texture texture
        {
            get { return m_Texture; }
            set { m_Texture = value; }
        }
    }
}
