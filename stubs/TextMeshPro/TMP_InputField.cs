// Stand-in for TMPro.TMP_InputField: text mirrored into its label (masked for passwords), onValueChanged/onEndEdit, and the host entry SetTextFromUser.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : TextEntry
    {
        /// <summary>
        /// Only two of TextMesh Pro's ten content types exist here, with their real numbers; Pin,
        /// EmailAddress and the rest are absent.
        /// </summary>
        public enum ContentType
        {
            Standard = 0,
            Password = 7
        }

        [SerializeField]
        private TMP_Text m_TextComponent;
        [SerializeField]
        private ContentType m_ContentType;
        [SerializeField]
        private char m_AsteriskChar = '*';

        public TMP_Text textComponent
        {
            get { return m_TextComponent; }
            set
            {
                m_TextComponent = value;
                UpdateLabel();
            }
        }

        public ContentType contentType
        {
            get { return m_ContentType; }
            set
            {
                if (m_ContentType != value)
                {
                    m_ContentType = value;
                    UpdateLabel();
                }
            }
        }

        protected override void UpdateLabel()
        {
            if (m_TextComponent != null)
            {
                m_TextComponent.text = m_ContentType == ContentType.Password ? new string(m_AsteriskChar, text.Length) : text;
            }
        }
    }
}
