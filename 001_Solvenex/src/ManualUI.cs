/*
 * Drives the manual screen, a menu of four tabs (0 equipment, 1 items, 2 monsters, 3 bosses), each
 * backed by a sub-panel. Show moves the screen into view and starts LoadResource. LoadResource
 * shows a loading tip, loads the ManualSpriteData prefab asynchronously, hands each panel its
 * catalogue and obtained data from ManualDataMgr, and applies localized tab names; only then is
 * input accepted. HandleInput moves the highlighted tab while the menu has control, or forwards
 * keys to the open panel once control has passed to it; SetControl takes control back. KeyDown and
 * KeyUp add auto-repeat for held Up and Down inside a panel, and Hide restores the previous input
 * layer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex
{
    public class ManualUI : MonoBehaviour
    {
        /// <summary>
        /// Selected tab, from 0 to menu_count-1. Every switch maps 0 to equipment, 1 to items, 2 to
        /// monsters and 3 to bosses, and menu_list and menu_name_list follow the same order.
        /// </summary>
        private int current_index = 0;
        /// <summary>
        /// False until LoadResource finishes, and false again after Hide. While false, every input
        /// method returns at once.
        /// </summary>
        [System.NonSerialized]
        public bool isCanInput = false;
        /// <summary>
        /// True while a sub-panel owns input. HandleInput then forwards keys instead of moving
        /// between tabs.
        /// </summary>
        [System.NonSerialized]
        public bool isOtherCtrl = false;
        private UIMonsterManual monsterManual;
        private UIItemManual itemManual;
        private UIEquipManual equipManual;
        private UIBossManual bossManual;
        private DDSystem ddSystem;
        /// <summary>
        /// Input layer that Hide restores.
        /// </summary>
        [System.NonSerialized]
        public InputController.InputLayer lastInputLayer = InputController.InputLayer.MainMenu;
        public List<GameObject> menu_list;
        private List<DictionaryOfGameLanguageAndString> menu_name_list;  // Localization
        public Image manual_image;
        public List<Sprite> manual_image_list;

        // resource
        public ManualSpriteData ManualSpriteData { get; protected set; }

        private bool isInitData = false;

        public GameObject tips_obj;
        private DictionaryOfGameLanguageAndString tips_string;

        /// <summary>
        /// The screen is placed at tarPos when shown and moved to farPos when hidden.
        /// </summary>
        private Vector3 tarPos = new Vector3(0, 0, 0);
        private Vector3 farPos = new Vector3(5000, 5000, 0);
        /// <summary>
        /// Must not exceed the size of menu_list, since ShowSelectItem and ChangeLanguage index
        /// entries 0 to menu_count-1.
        /// </summary>
        private int menu_count = 4;
        /// <summary>
        /// Auto-repeat interval in seconds and the time held since the last repeat. Both are reset
        /// to 0.2 and 0 on key release or on Left/Right.
        /// </summary>
        float pressed_time = 0.2f;
        float pressed_timer = 0;

        Vector3 selectedItemScale = new Vector3(1.2f, 1.2f, 1f);

        private bool isShow = false;
        private bool isInitTextStr = false;

        /// <summary>
        /// Resolves references and hides all four panels, so nothing is visible or accepts input
        /// before Show.
        /// </summary>
        void Awake()
        {
            Init();
            current_index = 0;
            isCanInput = false;
        }

        /// <summary>
        /// Looks everything up by name: it needs a GameObject named "system" with a DDSystem, and
        /// four children with these names. Repeated calls only look up references that are still
        /// null, but they always hide all four panels.
        /// </summary>
        void Init()
        {
            if (ddSystem == null)
            {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }

            if (equipManual == null)
            {
                equipManual = transform.Find("Equipment_Manual").GetComponent<UIEquipManual>();
            }

            if (itemManual == null)
            {
                itemManual = transform.Find("Item_Manual").GetComponent<UIItemManual>();
            }

            if (monsterManual == null)
            {
                monsterManual = transform.Find("Monster_Manual").GetComponent<UIMonsterManual>();
            }

            if (bossManual == null)
            {
                bossManual = transform.Find("Boss_Manual").GetComponent<UIBossManual>();
            }

            equipManual.Hide();
            itemManual.Hide();
            monsterManual.Hide();
            bossManual.Hide();

            this.InitTextStr();
        }

        /// <summary>
        /// Runs Init again, then pairs each catalogue with its obtained names or counts from
        /// ManualDataMgr, which must have loaded its data first.
        /// </summary>
        void InitData()
        {
            Init();

            var manualMgr = ddSystem.manualDataMgr;  //データ管理担当
            monsterManual.InitData(ddSystem.manualDataMgr.monster_manual_list, manualMgr.monster_list);
            bossManual.InitData(ddSystem.manualDataMgr.boss_manual_list, manualMgr.boss_list);
            itemManual.InitData(ddSystem.manualDataMgr.item_manual_list, manualMgr.item_list);
            equipManual.InitData(ddSystem.manualDataMgr.equip_manual_list, manualMgr.equip_list);
        }

        IEnumerator WaitToLoad()
        {
            yield return new WaitForSeconds(2.0f);
            tips_obj.SetActive(false);
            ddSystem.inputCtrl.IgnoreInput(false);
        }

        void ResetMenu()
        {
            current_index = 0;
            ShowSelectItem();
        }

        /// <summary>
        /// Up wraps from 0 to the last tab, and Down wraps from the last tab back to 0: with 4
        /// tabs, Down at 3 gives (3+1)%4 = 0.
        /// </summary>
        public void HandleInput(InputController.KeyType input)  //ボタン受
        {
            if (!isCanInput) return;

            // While a panel has control, every key, EXIT included, goes to that panel and the tab
            // selection stays where it is.
            if (isOtherCtrl)
            {
                switch (current_index)
                {
                    case 0:
                        equipManual.HandleInput(input);
                        break;

                    case 1:
                        itemManual.HandleInput(input);
                        break;

                    case 2:
                        monsterManual.HandleInput(input);
                        break;

                    case 3:
                        bossManual.HandleInput(input);
                        break;
                }

                return;
            }

            switch (input)
            {
                case InputController.KeyType.Up:
                    // The zero case is handled separately because C# % keeps the sign, so (0-1)%4
                    // would give -1.
                    if (current_index == 0)
                        current_index = menu_count - 1;
                    else
                        current_index = (current_index - 1) % menu_count;

                    ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString());

                    ShowSelectItem();
                    break;

                case InputController.KeyType.Down:
                    current_index = (current_index + 1) % menu_count;
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString());

                    ShowSelectItem();
                    break;

                case InputController.KeyType.Right:
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString());

                    SetToOtherControl();
                    break;

                case InputController.KeyType.EXIT:
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString());

                    Hide();
                    break;
            }
        }

        /// <summary>
        /// Auto-repeat for a held Up or Down while a panel has control. The hold time uses unscaled
        /// delta, so it keeps running when Time.timeScale is 0. Each time the hold passes the
        /// interval, one move is sent and the interval shrinks by 10%, with a floor of 0.05 s.
        /// Starting at 0.2 s, the intervals go 0.18, 0.162 and so on, and reach the floor on the
        /// 14th repeat.
        /// </summary>
        public void KeyDown(InputController.KeyType input)
        {
            if (!isCanInput) return;

            if (!isOtherCtrl) return;

            switch (input)
            {
                case InputController.KeyType.Up:
                case InputController.KeyType.Down:
                    pressed_timer += Time.unscaledDeltaTime;

                    if (pressed_timer > pressed_time)
                    {
                        pressed_timer = 0f;
                        pressed_time *= 0.9f;

                        if (pressed_time < 0.05f)
                        {
                            pressed_time = 0.05f;
                        }

                        HandleInput(input);
                    }
                    break;

                // Pressing sideways resets the repeat to its slow start.
                case InputController.KeyType.Left:
                case InputController.KeyType.Right:
                    pressed_timer = 0f;
                    pressed_time = 0.2f;
                    break;
            }
        }

        /// <summary>
        /// Releasing Up or Down resets the repeat, so the next hold starts again at 0.2 s.
        /// </summary>
        public void KeyUp(InputController.KeyType input)
        {
            if (!isCanInput) return;

            if (!isOtherCtrl) return;

            switch (input)
            {
                case InputController.KeyType.Up:
                case InputController.KeyType.Down:
                    pressed_timer = 0f;
                    pressed_time = 0.2f;
                    break;
            }
        }

        void Test()
        {
            for (int idx = 0; idx < menu_count; idx++)
            {
                menu_list[idx].transform.localScale = new Vector3(1, 1, 1);
                menu_list[idx].transform.Find("selected").gameObject.SetActive(false);
                menu_list[idx].transform.SetSiblingIndex(idx);
            }
            
            menu_list[current_index].transform.localScale = selectedItemScale;
            menu_list[current_index].transform.SetSiblingIndex(menu_count);
            menu_list[current_index].transform.Find("selected").gameObject.SetActive(true);
        }

        /// <summary>
        /// Restores the scale, cursor and sibling order of every tab. It then enlarges the selected
        /// tab, moves it to the end of its siblings so it draws over the others, and shows only the
        /// panel for that index.
        /// </summary>
        void ShowSelectItem()
        {
            for (int idx = 0; idx < menu_count; idx++)
            {
                menu_list[idx].transform.localScale = Vector3.one;
                menu_list[idx].transform.Find("selected").gameObject.SetActive(false);
                menu_list[idx].transform.SetSiblingIndex(idx);
            }

            menu_list[current_index].transform.localScale = selectedItemScale;  //＊１．２
            menu_list[current_index].transform.SetSiblingIndex(menu_count);
            menu_list[current_index].transform.Find("selected").gameObject.SetActive(true);

            switch (current_index)
            {
                case 0:
                    equipManual.Show();
                    itemManual.Hide();
                    monsterManual.Hide();
                    bossManual.Hide();
                    break;

                case 1:
                    equipManual.Hide();
                    itemManual.Show();
                    monsterManual.Hide();
                    bossManual.Hide();
                    break;

                case 2:
                    equipManual.Hide();
                    itemManual.Hide();
                    monsterManual.Show();
                    bossManual.Hide();
                    break;

                case 3:
                    equipManual.Hide();
                    itemManual.Hide();
                    monsterManual.Hide();
                    bossManual.Show();
                    break;
            }


        }

        /// <summary>
        /// Returns control from the panels to the tab menu. It shows the cursor on the current tab
        /// and calls ReturnControl on all four panels, not only the open one.
        /// </summary>
        public void SetControl()
        {
            isOtherCtrl = false;

            menu_list[current_index].transform.Find("selected").gameObject.SetActive(true);

            monsterManual.ReturnControl();
            equipManual.ReturnControl();
            itemManual.ReturnControl();
            bossManual.ReturnControl();
        }

        /// <summary>
        /// Hides the tab cursor and gives input to the panel of the current tab; HandleInput
        /// forwards keys to the panel at the same index.
        /// </summary>
        public void SetToOtherControl()
        {
            menu_list[current_index].transform.Find("selected").gameObject.SetActive(false);

            isOtherCtrl = true;

            switch (current_index)
            {
                case 0:
                    equipManual.SetControl();
                    break;

                case 1:
                    itemManual.SetControl();
                    break;

                case 2:
                    monsterManual.SetControl();
                    break;

                case 3:
                    bossManual.SetControl();
                    break;
            }
        }

        // カーソルのないメニューへの移動
        public void HideSelected()
        {
            menu_list[current_index].transform.Find("selected").gameObject.SetActive(false);
            // Unlike SetToOtherControl, this gives no panel control, so forwarded keys go to
            // whichever panel matches current_index.
            isOtherCtrl = true;
        }

        /// <summary>
        /// Input stays off and the tab buttons stay hidden until LoadResource finishes.
        /// current_index is kept, so reopening returns to the last tab.
        /// </summary>
        public void Show()
        {
            isCanInput = false;
            isShow = true;
            gameObject.SetActive(true);
            transform.localPosition = tarPos;
            Transform menu = transform.Find("Menu");
            for (int i = 0; i < menu.childCount; i++)
            {
                menu.GetChild(i).gameObject.SetActive(false);
            }

            StartCoroutine(LoadResource());
        }

        /// <summary>
        /// Waits use real time, so loading proceeds while the game is paused. The async load is
        /// polled every 0.1 s until it completes, then the prefab is instantiated and its component
        /// is exposed through ManualSpriteData.
        /// </summary>
        IEnumerator LoadResource()
        {

            // ここからIO
            tips_obj.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = tips_string[GameSettingMgr.singleton.language];
            tips_obj.gameObject.SetActive(true);
            UIMgr.Instance.SetLoadingIcon(true);
            yield return new WaitForSecondsRealtime(0.1f);

            //　スプライトデータの読み込み
            var manualSpriteDataSync = Resources.LoadAsync("SpriteData/ManualSpriteData");
            while (!manualSpriteDataSync.isDone)
            {
                yield return new WaitForSecondsRealtime(0.1f);
            }

            this.ManualSpriteData = (GameObject.Instantiate(manualSpriteDataSync.asset) as GameObject).GetComponent<ManualSpriteData>();

            yield return new WaitForSecondsRealtime(0.1f);
            if (!isInitData)
            {
                InitData();
            }
            yield return new WaitForSecondsRealtime(0.1f);
            ChangeLanguage();
            tips_obj.gameObject.SetActive(false);
            UIMgr.Instance.SetLoadingIcon(false);

            Transform menu = transform.Find("Menu");
            for (int i = 0; i < menu.childCount; i++)
            {
                menu.GetChild(i).gameObject.SetActive(true);
            }

            // Runs after the tab buttons are active again, so the highlight and the shown panel
            // are applied to visible objects.
            ShowSelectItem();
            isCanInput = true;
        }

        /// <summary>
        /// Does nothing unless the screen is shown, so repeated calls restore the input layer only
        /// once. Deactivating the GameObject stops a LoadResource that is still running, and the
        /// loading icon is cleared here as well.
        /// </summary>
        public void Hide()
        {
            if (!isShow)
                return;

            isShow = false;

            transform.localPosition = farPos;

            gameObject.SetActive(false);

            if (ddSystem != null)
            {
                ddSystem.inputCtrl.inputLayer = lastInputLayer;
            }

            var objCamera = GameObject.Find("Main Camera");
            if (objCamera != null)
                objCamera.GetComponent<Camera>().enabled = true;

            UIMgr.Instance.SetLoadingIcon(false);
            isCanInput = false;
        }

        /// <summary>
        /// Pointer selection: selects the tab at index, hands control back to the menu and shows
        /// that tab's panel. The index must be between 0 and 3.
        /// </summary>
        public void OnClickItem(int index)  //カーソル決定
        {
            current_index = index;
            ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString());
            SetControl();
            ShowSelectItem();
        }

        /// <summary>
        /// Reads the current language setting each time, so every load picks up a language change.
        /// </summary>
        void ChangeLanguage()  //ローカリゼーション
        {
            for (int idx = 0; idx < menu_count; idx++)
            {
                menu_list[idx].GetComponentInChildren<TMPro.TextMeshProUGUI>().text = menu_name_list[idx][GameSettingMgr.singleton.language];
            }
        }

        /// <summary>
        /// Runs only once. The order in which entries are added must match the tab indices used by
        /// the switches.
        /// </summary>
        private void InitTextStr()
        {
            if (isInitTextStr) return;
            isInitTextStr = true;

            this.menu_name_list = new List<DictionaryOfGameLanguageAndString>();
            this.menu_name_list.Add(UITextCtrl.Instance.equip_manual_str);
            this.menu_name_list.Add(UITextCtrl.Instance.item_manual_str);
            this.menu_name_list.Add(UITextCtrl.Instance.monster_manual_str);
            this.menu_name_list.Add(UITextCtrl.Instance.boss_manual_str);

            this.tips_string = UITextCtrl.Instance.record_load_str;
        }
    }
}
