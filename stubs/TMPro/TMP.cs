// Stand-in of the text components of TextMesh Pro (not available here): the engine's text and
// dropdown under TextMesh Pro's names; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// The engine's text with TextMesh Pro's name.
    /// </summary>
    public class TMP_Text : Text
    {
    }

    /// <summary>
    /// The engine's dropdown with TextMesh Pro's option type.
    /// </summary>
    public class TMP_Dropdown : Dropdown
    {
        [Serializable]
        public new class OptionData : Dropdown.OptionData
        {
            private OptionData()
            {
            }

            public OptionData(string text) : base(text)
            {
            }
        }

        public void AddOptions(List<OptionData> options)
        {
            this.options.AddRange(options);
        }
    }
}
