// Not a Unity type: the part that the InputField and TMPro.TMP_InputField stand-ins share (text, onValueChanged/onEndEdit,
// and the host entry SetTextFromUser); each shows the text in its own label.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public abstract class TextEntry : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [SerializeField]
        private string m_Text = "";
        [SerializeField]
        private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField]
        private SubmitEvent m_OnEndEdit = new SubmitEvent();

        public string text
        {
            get { return m_Text; }
            set { SetText(value, true); }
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
            // Stored as given, whereas Unity's InputField first removes line breaks in single-line
            // mode, applies its character validation and cuts the text to characterLimit.
            m_Text = value;
            UpdateLabel();
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        protected abstract void UpdateLabel();
    }
}
