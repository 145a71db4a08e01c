using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Hunter.UI {
    /// <summary>
    /// Drop-down list driven by keys as well as the mouse. Show opens the list as one Toggle per
    /// option under the "list" child; moving the selection onto an item reports its index through
    /// OnSelectingIndexChanged, and toggling an item on makes it the value and closes the list.
    /// </summary>
    public class Dropdown : UnityEngine.UI.Selectable, IPointerClickHandler {
        public class DropdownEvent : UnityEvent<int> { }

        public UnityEvent onHide = new UnityEvent();
        public UnityEvent onClick = new UnityEvent();
        public DropdownEvent onValueChanged = new DropdownEvent();
        public DropdownEvent OnSelectingIndexChanged = new DropdownEvent();

        public List<UnityEngine.UI.Dropdown.OptionData> options = new List<UnityEngine.UI.Dropdown.OptionData>();

        private int m_value;
        private Transform list;

        public int value {
            get { return m_value; }
            set {
                int v = options.Count == 0 ? 0 : Mathf.Clamp(value, 0, options.Count - 1);
                if (v == m_value) {
                    return;
                }
                m_value = v;
                onValueChanged.Invoke(v);
            }
        }

        public void AddOptions(List<string> texts) {
            foreach (string text in texts) {
                options.Add(new UnityEngine.UI.Dropdown.OptionData(text));
            }
        }

        public void ClearOptions() {
            options.Clear();
            m_value = 0;
        }

        /// <summary>
        /// Opens the list; false when it can't open (not interactable, no options, already open).
        /// </summary>
        public bool Show() {
            if (!interactable || options.Count == 0 || list != null) {
                return false;
            }
            list = new GameObject("list").transform;
            list.SetParent(transform);
            for (int i = 0; i < options.Count; i++) {
                GameObject item = new GameObject("Item " + i + ": " + options[i].text);
                item.transform.SetParent(list);
                Toggle toggle = item.AddComponent<Toggle>();
                toggle.Setup(this, i, i == m_value);
            }
            return true;
        }

        public void Hide() {
            if (list == null) {
                return;
            }
            Destroy(list.gameObject);
            list = null;
            onHide.Invoke();
        }

        public void OnPointerClick(PointerEventData eventData) {
            if (!interactable) {
                return;
            }
            onClick.Invoke();
            Show();
        }

        internal void ItemSelecting(int index) {
            OnSelectingIndexChanged.Invoke(index);
        }

        internal void ItemChosen(int index) {
            value = index;
            Hide();
        }
    }
}
