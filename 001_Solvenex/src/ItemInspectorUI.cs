/*
 * Drives a grid of inventory slots for one hero. Child 0 of the slot list shows money, children 1
 * up to the bag's item count show bag items, and the remaining slots up to the bag size are empty.
 * Init caches the child objects. Show binds the hero, rebuilds the grid with ResetItemList,
 * restores the selection from the bag's stored index and reveals the panel. HandleInput moves the
 * selection with wrap-around, or uses or discards the selected entry and then rebuilds the grid. A
 * slot index is always one more than the matching bag index because of the money slot.
 */
using UnityEngine;
using TMPro;

namespace Solvenex
{
    public class ItemInspectorUI : MonoBehaviour
    {
        private DDSystem ddSystem;
        private Transform item_list;
        /// <summary>
        /// Child index of the selected slot in item_list; 0 is the money slot, so bag item n sits
        /// at slot n+1.
        /// </summary>
        private int index = 0;
        private Transform selected_sprite;
        /// <summary>
        /// Set by ResetItemList to the bag size plus one for the money slot; all the navigation
        /// arithmetic in HandleInput depends on it being current.
        /// </summary>
        private int item_list_size = 0;
        /// <summary>
        /// Columns per row, used both to lay the slots out and to step up and down by a whole row.
        /// </summary>
        private const int per_list_num = 4;
        
        private GameObject intro_obj;
        private TextMeshProUGUI intro_text;
        /// <summary>
        /// Distance in local units between neighbouring slots, both across and down.
        /// </summary>
        private const float item_size = 94f;

        /// <summary>
        /// Number of filled bag entries as of the last ResetItemList; it bounds which slots may be
        /// used or discarded.
        /// </summary>
        private int bag_item_count;
        [System.NonSerialized]
        public Hero owner;

        private TextMeshProUGUI press_text;
        private TextMeshProUGUI action_1_text;
        private TextMeshProUGUI action_2_text;

        public DictionaryOfGameLanguageAndString press_string;
        public DictionaryOfGameLanguageAndString action_1_string;
        public DictionaryOfGameLanguageAndString action_2_string;

        private Transform key1_obj;
        private Transform key2_obj;

        private RectTransform rectTransform;
        /// <summary>
        /// Hide parks the panel at far_pos as well as deactivating it, and Show moves it back to
        /// tar_pos.
        /// </summary>
        private Vector2 tar_pos = new Vector2(0f, -215f);
        private Vector2 far_pos = new Vector2(0f, 20000f);

        void Awake()
        {
            
        }

        public void Init()
        {
            // Init must run before Show or HandleInput, which use these references without null
            // checks; only ddSystem is looked up again by ResetItemList if it is missing.
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            item_list = transform.Find("item_list");
            selected_sprite = transform.Find("selected_sprite");

            //intro
            intro_obj = transform.Find("intro_obj").gameObject;
            intro_text = intro_obj.transform.Find("intro").GetComponent<TextMeshProUGUI>();
            //key to use and discard
            press_text = intro_obj.transform.Find("press_text").GetComponent<TextMeshProUGUI>();
            action_1_text = intro_obj.transform.Find("action_1").GetComponent<TextMeshProUGUI>();
            action_2_text = intro_obj.transform.Find("action_2").GetComponent<TextMeshProUGUI>();

            key1_obj = intro_obj.transform.Find("key_image_1");
            key2_obj = intro_obj.transform.Find("key_image_2");

            rectTransform = GetComponent<RectTransform>();
        }

        public void HandleInput(InputController.KeyType input)
        {
            switch (input)
            {
                case InputController.KeyType.Up:
                    // Moving up from the top row wraps to the lowest existing slot in the same
                    // column.
                    if (index >= per_list_num)
                    {
                        index -= per_list_num;
                    }
                    else
                    {
                        // The partial last row only counts for the columns it fills. With 10
                        // slots, row is 2 and rest is 2, so index 1 becomes 2*4+1 = 9, while index
                        // 3 becomes 1*4+3 = 7.
                        int row = item_list_size / per_list_num;
                        int rest = item_list_size % per_list_num;
                        if (index < rest)
                        {
                            row++;
                        }
                        index = (row - 1) * per_list_num + index;
                    }
                    ShowSelectedItem();
                    break;
                case InputController.KeyType.Down:
                    // Wraps to the top of the column when there is no slot one row below. With 10
                    // slots, index 6 gives 10-6 = 4 and goes to 2, while index 5 moves down to 9.
                    if (item_list_size - index <= per_list_num)
                    {
                        index = index % per_list_num;
                    }
                    else
                    {
                        index += per_list_num;
                    }
                    ShowSelectedItem();
                    break;
                case InputController.KeyType.Left:
                    // Left wraps from the first slot to the last; Right wraps from the last back
                    // to 0 through the modulo.
                    if (index == 0)
                    {
                        index = item_list_size - 1;
                    }
                    else
                    {
                        index--;
                    }
                    ShowSelectedItem();
                    break;
                case InputController.KeyType.Right:
                    index = (index + 1) % item_list_size;
                    ShowSelectedItem();
                    break;
                case InputController.KeyType.DiscardItem:
                    // Discard works on the money slot and on filled item slots, and DiscardItem
                    // receives true only for the money slot. The grid is rebuilt afterwards so it
                    // matches the bag.
                    if (index <= bag_item_count)
                    {
                        owner.DiscardItem(index == 0);
                        ResetItemList();
                    }
                    break;
                case InputController.KeyType.UseItem:
                    // The money slot is excluded here, so only filled item slots reach
                    // UseItemAnim.
                    if (index <= bag_item_count && index != 0)
                    {
                        owner.UseItemAnim();
                        ResetItemList();
                    }
                    break;
            }
        }

        private void ShowSelectedItem()
        {
            Item item = item_list.GetChild(index).GetComponent<UIItemUnit>().GetItem();
            // A null item marks an empty slot, and its description panel is hidden instead of
            // filled.
            if (item != null)
            {
                intro_obj.SetActive(true);
                // Intro strings store a backslash followed by n as two characters; these pairs are
                // turned into real line breaks.
                intro_text.text = item.GetIntro().Replace("\\n", "\n");
                press_text.text = press_string[GameSettingMgr.singleton.language];
                action_1_text.text = action_1_string[GameSettingMgr.singleton.language];
                action_2_text.text = action_2_string[GameSettingMgr.singleton.language];
                // The key glyphs follow the hero's current input device and are read from the same
                // input mapping for joystick or keyboard.
                if (owner.isUseJoystick)
                {
                    key1_obj.GetComponent<KeySpriteUI>().SetInfo(ddSystem.inputMapping.GetJoystickInfo(InputController.KeyType.UseItem));
                    key2_obj.GetComponent<KeySpriteUI>().SetInfo(ddSystem.inputMapping.GetJoystickInfo(InputController.KeyType.DiscardItem));
                }
                else
                {
                    key1_obj.GetComponent<KeySpriteUI>().SetInfo(ddSystem.inputMapping.GetKeyInfo(InputController.KeyType.UseItem));
                    key2_obj.GetComponent<KeySpriteUI>().SetInfo(ddSystem.inputMapping.GetKeyInfo(InputController.KeyType.DiscardItem));
                }               
            }
            else
                intro_obj.SetActive(false);

            selected_sprite.transform.position = item_list.GetChild(index).position;
            // The bag's stored index is updated only for item slots, with the money offset
            // removed. Selecting the money slot leaves the stored index unchanged.
            if (index != 0)
            {
                BagSystem bag_system = ddSystem.bagMgr.GetBagSystem(owner.NetId);
                bag_system.CurrentIndexAndShowUI = index - 1;
            }
        }

        public void Show(Hero h)
        {
            // The first hero passed in stays the owner, and later calls with a different hero keep
            // the old one.
            if(owner == null)
            {
                owner = h;
            }

            // The grid is rebuilt before ShowSelectedItem reads a child by index, so the slot for
            // the restored index exists.
            ResetItemList();
            BagSystem bag_system = ddSystem.bagMgr.GetBagSystem(owner.NetId);  //背包预设（根据预设来确定拾取时UI发生变化的初始位置）
            // Turns the bag's zero-based item index into a slot index by skipping the money slot.
            index = bag_system.CurrentIndexAndShowUI + 1; 
            ShowSelectedItem();
            this.gameObject.SetActive(true);
            rectTransform.anchoredPosition = tar_pos;
        }

        
        public void ResetItemList()
        {
            if(owner == null)
            {
                // Nothing can be shown until an owner is bound.
                return;
            }

            if(null == ddSystem)
            {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }

            BagSystem bag_system = ddSystem.bagMgr.GetBagSystem(owner.NetId);  
            item_list_size = bag_system.bag_size + 1;

            // Slots are only added here, never removed. New slots are laid out row by row: with 4
            // columns, slot 5 lands at row 1, column 1, which is local position (94, -94).
            if (item_list_size > item_list.childCount)
            {
                for (int i = item_list.childCount; i < item_list_size; i++)
                {
                    int row = i / per_list_num;
                    int column = i % per_list_num;
                    GameLanguage ll = GameSettingMgr.singleton.language;
                    // The slot prefab is chosen by the enum name of the current language, so each
                    // language needs its own prefab under Resources.
                    GameObject temp_item = Instantiate((GameObject)Resources.Load("UI/Game/passive_prop_" + ll.ToString())) as GameObject;
                    temp_item.transform.SetParent(item_list);
                    temp_item.transform.localScale = Vector3.one;
                    temp_item.transform.localPosition = new Vector3(column * item_size, -row * item_size, 0f);
                }
            }

            //show item
            bag_item_count = bag_system.item_list.Count;
            int slot = 1;
            // Slot 0 always shows the coin amount taken from the bag's money.
            UIItemUnit ui_tem = item_list.GetChild(0).GetComponent<UIItemUnit>();
            ui_tem.broadcast_obj = base.gameObject;
            ui_tem.SetCoin(ddSystem.coinMgr.getCoinCloneByType(Coin.CoinType.COIN), bag_system.GetMoney());
            for (; slot <= bag_item_count; slot++)
            {
                Item i = bag_system.item_list[slot - 1];
                // An item with no entry in item_stack, which is keyed by item name, is shown with
                // a count of 1.
                int stack_count = bag_system.item_stack.ContainsKey(i.itemName) ? bag_system.item_stack[i.itemName] : 1;
                UIItemUnit item_unit = item_list.GetChild(slot).GetComponent<UIItemUnit>();
                item_unit.broadcast_obj = base.gameObject;
                item_unit.SetItem(i, stack_count);
            }

            // Slots after the bag items and below item_list_size are cleared with a null item and
            // a count of 0.
            for (; slot < item_list_size; slot++)
            {
                UIItemUnit item_unit = item_list.GetChild(slot).GetComponent<UIItemUnit>();
                item_unit.broadcast_obj = base.gameObject;
                item_unit.SetItem(null, 0);
            }
        }

        public void Hide()
        {
            this.gameObject.SetActive(false);
            rectTransform.anchoredPosition = far_pos;
        }

        private void ItemBeSelected(int selected_index)
        {
            // Selects a slot directly by its child index and refreshes the display as a key move
            // would.
            index = selected_index;
            ShowSelectedItem();
        }
    }
}
