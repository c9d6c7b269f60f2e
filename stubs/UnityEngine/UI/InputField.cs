// Stand-in for UnityEngine.UI.InputField: text mirrored into its Text label, onValueChanged/onEndEdit, and the host entry SetTextFromUser.
namespace UnityEngine.UI
{
    public class InputField : TextEntry
    {
        [SerializeField]
        private Text m_TextComponent;

        public Text textComponent
        {
            get { return m_TextComponent; }
            set
            {
                m_TextComponent = value;
                UpdateLabel();
            }
        }

        /// <summary>
        /// The label gets the raw text, whereas Unity masks it when the content type is password.
        /// </summary>
        protected override void UpdateLabel()
        {
            if (m_TextComponent != null)
            {
                m_TextComponent.text = text;
            }
        }
    }
}
