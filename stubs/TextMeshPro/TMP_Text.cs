// Stand-in for TMPro.TMP_Text, TextMeshProUGUI and TextMeshPro: TextMesh Pro's text components (UI and 3D).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField]
        private string m_text = "";
        [SerializeField]
        private float m_fontSize = 36f;

        /// <summary>
        /// Setting text only stores it here, while TextMesh Pro also marks the mesh for rebuilding.
        /// </summary>
        public virtual string text
        {
            get { return m_text; }
            set { m_text = value; }
        }

        public float fontSize
        {
            get { return m_fontSize; }
            set { m_fontSize = value; }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }
}
