/*
 * Shows a two-option localized prompt about crossplay and saves the player's choice. The choice
 * goes to PlayerPrefs under "crossplay" as 0 for no or 1 for yes, and then the Hide animation
 * plays. Start is a coroutine: it fills in the texts, finds the DDSystem on the "system" object,
 * waits for its input controller, then sets the Listener input layer and subscribes to button
 * presses. OnDisable undoes that setup. Presses arrive through onNotify into HandleInput, while
 * mouse buttons call MouseOver and MouseClick directly. Both paths share current_index and end in
 * Confirm.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;
using System.Collections;

namespace Solvenex {

    public class CrossplayPrompt : MonoBehaviour, Observer
    {
        [SerializeField] private TextMeshProUGUI prompt_text;
        [SerializeField] private TextMeshProUGUI no_text;
        [SerializeField] private TextMeshProUGUI yes_text;
        [SerializeField] private Animator _animator;

        private string tips_string;
        private string no_string;
        private string yes_string;
        /// <summary>
        /// Selected option: 0 highlights the no button and 1 the yes button. This is the value
        /// saved under "crossplay".
        /// </summary>
        private int current_index;
        private DDSystem ddSystem;
        /// <summary>
        /// Makes InitTextStr read the localized strings only once.
        /// </summary>
        private bool isInitTextStr;
        private Observer _observerImplementation;
        /// <summary>
        /// Checked only by the mouse callbacks. Confirm clears it so a second click cannot confirm
        /// again.
        /// </summary>
        private bool isCanInput=true;

        private IEnumerator Start()
        {
            InitTextStr();
            prompt_text.text = tips_string;
            no_text.text = no_string;
            yes_text.text = yes_string;

            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            // Waits until inputCtrl has been assigned, because the input layer is set on it right
            // after.
            yield return new WaitUntil(() => (ddSystem.inputCtrl));

            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.Listener;
            InputListeningSub.GetInstance().addObserver(this);
            Show();
        }

        private void OnDisable()
        {
            // Once disabled, button presses stop reaching this prompt and the input layer goes
            // back to IGNORE.
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;
            InputListeningSub.GetInstance().removeObserver(this);
        }

        private void InitTextStr()
        {
            if (isInitTextStr)
                return;

            isInitTextStr = true;
            // Each string table is indexed by the current language setting.
            no_string = UITextCtrl.Instance.no_str[GameSettingMgr.singleton.language];
            yes_string = UITextCtrl.Instance.yes_str[GameSettingMgr.singleton.language];
            tips_string = UITextCtrl.Instance.crossplay_prompt_steam_str[GameSettingMgr.singleton.language];
        }

        public int HandleInput(InputController.KeyType input)
        {

            switch (input)
            {
                case InputController.KeyType.Left:
                    ddSystem?.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                    // With only two options, Left and Right both toggle: 0 becomes 1 and 1 becomes
                    // 0.
                    if (current_index == 0)
                        current_index = 1;
                    else
                        current_index = 0;
                    ShowSelected();
                    break;
                case InputController.KeyType.Right:
                    ddSystem?.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                    if (current_index == 0)
                        current_index = 1;
                    else
                        current_index = 0;
                    ShowSelected();
                    break;
                case InputController.KeyType.PickUp:
                    ddSystem?.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false, false, true);
                    Confirm();
                    break;

            }

            // onNotify ignores this return value.
            return current_index;

        }

        void ShowSelected()
        {
            if (current_index == 0)
            {
                // The highlight is the first Image under each label's parent, and exactly one of
                // the two is enabled.
                no_text.transform.parent.GetComponentInChildren<UnityEngine.UI.Image>().enabled = true;
                yes_text.transform.parent.GetComponentInChildren<UnityEngine.UI.Image>().enabled = false;
            }
            else
            {
                no_text.transform.parent.GetComponentInChildren<UnityEngine.UI.Image>().enabled = false;
                yes_text.transform.parent.GetComponentInChildren<UnityEngine.UI.Image>().enabled = true;
            }
        }

        void Confirm()
        {

            isCanInput = false;
            PlayerPrefs.SetInt("crossplay", current_index);
            // Save writes the preference to disk right away instead of waiting for the application
            // to quit.
            PlayerPrefs.Save();
            _animator.Play("Hide");
        
        }

        public void Show(bool isCanInput=true)
        {
            // The caller can open the prompt with mouse input off. The selection always resets to
            // no.
            this.isCanInput = isCanInput;
            current_index = 0;
            ShowSelected();

        }

        public void MouseOver(int index)
        {
            if (!isCanInput)
                return;
            ddSystem?.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
            // Any nonzero index displays as yes in ShowSelected, so callers should pass 0 or 1.
            current_index = index;
            ShowSelected();
        }

        public void MouseClick()
        {
            if (!isCanInput)
                return;
            ddSystem?.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false, false, true);
            Confirm();
        }

        public void onNotify(ObEvent obEvent)
        {
            if (obEvent.type == ObEventType.ButtomWasPressed)
            {
                // For this event type, obj must be InputListeningData or the cast throws. Other
                // event types are ignored.
                InputListeningData rec_data = (InputListeningData)(obEvent.obj);
                HandleInput(rec_data.input_key);
                return;
            }
        }

        public void ClearSelfFromSub()
        {

        }

        private void OnCrossplayPromptExit() 
        {
            // Raises the static event that starts scene loading.
            SyncSceneLoad.OnStartLoadingEvent.Invoke();
        }

    }
}
