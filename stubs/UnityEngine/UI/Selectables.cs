// Stand-in for uGUI: UnityEngine.UI controls (Selectable, Button, Toggle, Slider, Scrollbar, ScrollRect, Dropdown, InputField).
// Values and events are real; nothing is drawn and no pointer reaches them.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerExitHandler
    {
        public bool interactable { get; set; } = true;

        public virtual void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerExit(PointerEventData eventData) { }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        private bool m_IsOn;

        public bool isOn
        {
            get => m_IsOn;
            set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); }
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged { get; } = new SliderEvent();
        private float m_Value;
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;

        public float value
        {
            get => m_Value;
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (m_Value == v) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class Scrollbar : Selectable
    {
        private float m_Value;
        /// <summary>
        /// Clamps but raises no event, unlike uGUI's Scrollbar, whose value setter also invokes
        /// onValueChanged.
        /// </summary>
        public float value { get => m_Value; set => m_Value = Mathf.Clamp01(value); }
    }

    public class ScrollRect : UIBehaviour
    {
        public Scrollbar verticalScrollbar { get; set; }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
        }

        public class DropdownEvent : UnityEvent<int> { }
        public DropdownEvent onValueChanged { get; } = new DropdownEvent();
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public Text captionText { get; set; }
        private int m_Value;

        public int value
        {
            get => m_Value;
            set
            {
                int v = options.Count == 0 ? 0 : Mathf.Clamp(value, 0, options.Count - 1);
                if (m_Value == v) return;
                m_Value = v;
                if (captionText != null) captionText.text = options.Count > 0 ? options[v].text : "";
                onValueChanged.Invoke(v);
            }
        }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
            if (captionText != null) captionText.text = "";
        }

        /// <summary>
        /// Does nothing here; uGUI's Hide closes the open option list.
        /// </summary>
        public void Hide() { }
    }

    public class InputField : Selectable
    {
        /// <summary>
        /// A plain store: unlike uGUI, setting text applies no character limit or validation and
        /// fires no onValueChanged.
        /// </summary>
        public string text { get; set; } = "";
    }
}
