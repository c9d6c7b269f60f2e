// Stand-in for UnityEngine.UI.Toggle and ToggleGroup: isOn with onValueChanged, group exclusivity, and the host entry Press() for a user's click.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        public ToggleEvent onValueChanged = new ToggleEvent();

        [SerializeField]
        private bool m_IsOn;
        [SerializeField]
        private ToggleGroup m_Group;

        public bool isOn
        {
            get { return m_IsOn; }
            set { Set(value, true); }
        }

        public ToggleGroup group
        {
            get { return m_Group; }
            set { SetToggleGroup(value, true); }
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            Set(value, false);
        }

        /// <summary>
        /// Press is not part of Unity's Toggle. It stands in for the click and submit events that
        /// Unity delivers through the event system.
        /// </summary>
        public void Press()
        {
            if (!AcceptsUserInput())
            {
                return;
            }
            try
            {
                isOn = !isOn;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetToggleGroup(m_Group, false);
        }

        protected override void OnDisable()
        {
            SetToggleGroup(null, false);
            base.OnDisable();
        }

        private void SetToggleGroup(ToggleGroup newGroup, bool setMember)
        {
            if (m_Group != null)
            {
                m_Group.UnregisterToggle(this);
            }
            if (setMember)
            {
                m_Group = newGroup;
            }
            if (newGroup != null && IsActive())
            {
                newGroup.RegisterToggle(this);
                if (m_IsOn)
                {
                    newGroup.NotifyToggleOn(this, true);
                }
            }
        }

        private void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value)
            {
                return;
            }
            m_IsOn = value;
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
            {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, sendCallback);
                }
            }
            if (sendCallback)
            {
                onValueChanged.Invoke(m_IsOn);
            }
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField]
        private bool m_AllowSwitchOff;
        private List<Toggle> m_Toggles = new List<Toggle>();

        public bool allowSwitchOff
        {
            get { return m_AllowSwitchOff; }
            set { m_AllowSwitchOff = value; }
        }

        /// <summary>
        /// Unity's ToggleGroup also runs this settling step in OnEnable, but here it happens only
        /// in Start.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            List<Toggle> toggles = Members();
            if (!m_AllowSwitchOff && !AnyTogglesOn() && toggles.Count != 0)
            {
                toggles[0].isOn = true;
                NotifyToggleOn(toggles[0], true);
            }
            Toggle first = null;
            foreach (Toggle t in toggles)
            {
                if (!t.isOn)
                {
                    continue;
                }
                if (first == null)
                {
                    first = t;
                }
                else
                {
                    t.isOn = false;
                }
            }
        }

        public bool AnyTogglesOn()
        {
            foreach (Toggle t in Members())
            {
                if (t.isOn)
                {
                    return true;
                }
            }
            return false;
        }

        public IEnumerable<Toggle> ActiveToggles()
        {
            List<Toggle> on = new List<Toggle>();
            foreach (Toggle t in Members())
            {
                if (t.isOn)
                {
                    on.Add(t);
                }
            }
            return on;
        }

        public void SetAllTogglesOff(bool sendCallback = true)
        {
            bool oldAllowSwitchOff = m_AllowSwitchOff;
            m_AllowSwitchOff = true;
            foreach (Toggle t in Members())
            {
                if (sendCallback)
                {
                    t.isOn = false;
                }
                else
                {
                    t.SetIsOnWithoutNotify(false);
                }
            }
            m_AllowSwitchOff = oldAllowSwitchOff;
        }

        internal void RegisterToggle(Toggle toggle)
        {
            if (!m_Toggles.Contains(toggle))
            {
                m_Toggles.Add(toggle);
            }
        }

        internal void UnregisterToggle(Toggle toggle)
        {
            m_Toggles.Remove(toggle);
        }

        /// <summary>
        /// A toggle that is not in the group is accepted silently here, whereas Unity throws an
        /// ArgumentException for it.
        /// </summary>
        internal void NotifyToggleOn(Toggle toggle, bool sendCallback)
        {
            foreach (Toggle t in Members())
            {
                if (t == toggle)
                {
                    continue;
                }
                if (sendCallback)
                {
                    t.isOn = false;
                }
                else
                {
                    t.SetIsOnWithoutNotify(false);
                }
            }
        }

        private List<Toggle> Members()
        {
            m_Toggles.RemoveAll(t => t == null || t.group != this || !t.IsActive());
            return new List<Toggle>(m_Toggles);
        }
    }
}
