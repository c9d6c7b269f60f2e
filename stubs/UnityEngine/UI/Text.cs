// Stand-in for UnityEngine.UI.Text: the legacy UI label.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField]
        private string m_Text = "";

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }
    }
}
