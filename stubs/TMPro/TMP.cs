// Stand-in of the text components of TextMesh Pro (not available here): their text and the
// dropdown's options and value; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        [SerializeField] private string m_text = "";

        public string text
        {
            get { return m_text; }
            set { m_text = value; }
        }
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;

            private OptionData()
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

        [SerializeField] private int m_Value;
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();

        public List<OptionData> options
        {
            get { return m_Options; }
        }

        public DropdownEvent onValueChanged
        {
            get { return m_OnValueChanged; }
        }

        public int value
        {
            get { return m_Value; }
            set { Set(value, true); }
        }

        public void SetValueWithoutNotify(int input)
        {
            Set(input, false);
        }

        /// <summary>
        /// Clamped to the options; ignored while there are none.
        /// </summary>
        void Set(int input, bool sendCallback)
        {
            if (options.Count == 0)
            {
                return;
            }
            int clamped = Mathf.Clamp(input, 0, options.Count - 1);
            if (clamped == m_Value)
            {
                return;
            }
            m_Value = clamped;
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(clamped);
            }
        }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
        }

        public void AddOptions(List<OptionData> options)
        {
            this.options.AddRange(options);
        }

        /// <summary>
        /// Nothing is drawn, so there is no caption to refresh.
        /// </summary>
        public void RefreshShownValue()
        {
        }
    }
}
