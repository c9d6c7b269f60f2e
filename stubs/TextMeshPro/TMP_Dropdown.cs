// Stand-in for TMPro.TMP_Dropdown: the options list, the selected value clamped to it (raising onValueChanged), and the caption.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
        /// <summary>
        /// Holds only the text here, while TextMesh Pro's option data also carries a Sprite image
        /// shown next to the option.
        /// </summary>
        [Serializable]
        public class OptionData
        {
            [SerializeField]
            private string m_Text;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                m_Text = text;
            }

            public string text
            {
                get { return m_Text; }
                set { m_Text = value; }
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField]
        private TMP_Text m_CaptionText;
        [SerializeField]
        private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField]
        private int m_Value;
        [SerializeField]
        private DropdownEvent m_OnValueChanged = new DropdownEvent();

        public TMP_Text captionText
        {
            get { return m_CaptionText; }
            set
            {
                m_CaptionText = value;
                RefreshShownValue();
            }
        }

        public List<OptionData> options
        {
            get { return m_Options; }
            set
            {
                m_Options = value ?? new List<OptionData>();
                RefreshShownValue();
            }
        }

        public int value
        {
            get { return m_Value; }
            set { SetValue(value, true); }
        }

        public DropdownEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public void SetValueWithoutNotify(int input)
        {
            SetValue(input, false);
        }

        public void AddOptions(List<OptionData> options)
        {
            m_Options.AddRange(options);
            RefreshShownValue();
        }

        public void AddOptions(List<string> options)
        {
            foreach (string option in options)
            {
                m_Options.Add(new OptionData(option));
            }
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        /// <summary>
        /// Only the caption text is updated here, while TextMesh Pro's dropdown also sets its
        /// caption image from the chosen option.
        /// </summary>
        public void RefreshShownValue()
        {
            if (m_CaptionText != null)
            {
                bool valid = m_Value >= 0 && m_Value < m_Options.Count;
                m_CaptionText.text = valid && m_Options[m_Value] != null ? m_Options[m_Value].text ?? "" : "";
            }
        }

        private void SetValue(int input, bool sendCallback)
        {
            if (input == m_Value || m_Options.Count == 0)
            {
                return;
            }
            m_Value = Mathf.Clamp(input, 0, m_Options.Count - 1);
            RefreshShownValue();
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(m_Value);
            }
        }
    }
}
