// Stand-in for TMPro.TMP_InputField: text mirrored into its label (masked for passwords), onValueChanged/onEndEdit, and the host entry SetTextFromUser.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public enum ContentType
        {
            Standard = 0,
            Password = 7
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [SerializeField]
        private TMP_Text m_TextComponent;
        [SerializeField]
        private string m_Text = "";
        [SerializeField]
        private ContentType m_ContentType;
        [SerializeField]
        private char m_AsteriskChar = '*';
        [SerializeField]
        private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField]
        private SubmitEvent m_OnEndEdit = new SubmitEvent();

        public TMP_Text textComponent
        {
            get { return m_TextComponent; }
            set
            {
                m_TextComponent = value;
                UpdateLabel();
            }
        }

        public string text
        {
            get { return m_Text; }
            set { SetText(value, true); }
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

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit; }
            set { m_OnEndEdit = value; }
        }

        public void SetTextWithoutNotify(string input)
        {
            SetText(input, false);
        }

        public void SetTextFromUser(string input)
        {
            if (!AcceptsUserInput())
            {
                return;
            }
            try
            {
                SetText(input, true);
                m_OnEndEdit.Invoke(m_Text);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void SetText(string value, bool sendCallback)
        {
            value = value ?? "";
            if (m_Text == value)
            {
                return;
            }
            m_Text = value;
            UpdateLabel();
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        private void UpdateLabel()
        {
            if (m_TextComponent != null)
            {
                m_TextComponent.text = m_ContentType == ContentType.Password ? new string(m_AsteriskChar, m_Text.Length) : m_Text;
            }
        }
    }
}
