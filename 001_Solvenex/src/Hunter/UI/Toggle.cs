namespace Hunter.UI {
    /// <summary>
    /// An item of a Hunter.UI.Dropdown list. Selecting it tells the list which item is under the
    /// cursor; InternalToggle switches it on the way a click does, which picks the item.
    /// </summary>
    public class Toggle : UnityEngine.UI.Toggle {
        private Dropdown owner;
        private int index;

        internal void Setup(Dropdown dropdown, int item_index, bool on) {
            owner = dropdown;
            index = item_index;
            isOn = on;
        }

        public override void Select() {
            base.Select();
            if (owner != null) {
                owner.ItemSelecting(index);
            }
        }

        public void InternalToggle() {
            if (!interactable) {
                return;
            }
            isOn = !isOn;
            if (isOn && owner != null) {
                owner.ItemChosen(index);
            }
        }
    }
}
