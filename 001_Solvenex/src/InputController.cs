/*
 * Routes controller and keyboard input for one or more local players either to a hero or to
 * whichever UI screen is active. Each entry in input_map pairs by index with a PlayerActions set
 * of 62 InControl actions: 31 for a controller and 31 for the keyboard, with action_start_index
 * choosing which block is read. SetInputDevice or SetMenuButtomSetting registers a player and
 * loads bindings from the DDSystem mapping lists through LoadButtomSetting, and Start registers
 * the first controller. Each Update walks the players, reattaches devices, and dispatches by
 * inputLayer. IgnoreInput switches to IGNORE and back, remembering the previous layer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System;

using InControl;
using Steamworks;
using Epic.OnlineServices.Lobby;
using Photon.Realtime;
using System.Linq;

namespace Solvenex
{
    /// <summary>
    /// Expects a GameObject named "system" with a DDSystem component in the scene. Start caches it,
    /// and most members dereference ddSystem and the two lists without null checks, so Start has to
    /// run before they are called.
    /// </summary>
    public class InputController : MonoBehaviour
    {
        /// <summary>
        /// ipnut des layer
        /// </summary>
        [NonSerialized]
        public InputLayer inputLayer = InputLayer.IGNORE;
        /// <summary>
        /// Exposes the layer saved by the last IgnoreInput(true), which is the one
        /// IgnoreInput(false) restores.
        /// </summary>
        public InputLayer OldLayer { get { return old_layer;  } }

        /// <summary>
        /// input control
        /// </summary>
        private DDSystem ddSystem;
        /// <summary>
        /// Shared by every controller and kept across frames. It is set when a held key is
        /// forwarded in the GAME layer and cleared on single presses.
        /// </summary>
        private bool m_isLongDown = false;
        /// <summary>
        /// With true, saves the current layer and switches to IGNORE so Update dispatches nothing;
        /// with false, restores the saved layer. Example: in GAME, IgnoreInput() then
        /// IgnoreInput(false) returns to GAME. A second IgnoreInput() while already ignoring
        /// returns early, so old_layer is not overwritten with IGNORE.
        /// </summary>
        public void IgnoreInput(bool isIgnore = true)
        {
            if (isIgnore && inputLayer == InputLayer.IGNORE)
            {
                return;
            }
            // Looked up lazily because this can be called before Start has cached the component.
            if (null == ddSystem)
            {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }
            if (isIgnore)
            {
                old_layer = inputLayer;
                inputLayer = InputLayer.IGNORE;
                //close all button
                foreach (var it in ddSystem.heros)
                {
                    // Only heroes this instance owns are sent to idle, so an action held when
                    // input stops does not stay active while input is ignored.
                    if (it.IsOwner)
                    {
                        it.ToIdleState();
                    }
                }
            }
            else
            {
                inputLayer = old_layer;
                // If the saved layer was itself IGNORE, falls back to GAME so restoring never
                // leaves input switched off.
                if (inputLayer == InputLayer.IGNORE)
                {
                    inputLayer = InputLayer.GAME;
                }
            }
        }

        /// <summary>
        /// Returns false rather than throwing when ctrl_index has no PlayerActions. It indexes
        /// Actions by the key's enum value without adding action_start_index, so it reads slots
        /// 0–30 for every player.
        /// </summary>
        public bool GetKeyDown(KeyType key, int ctrl_index = 0)
        {
            return playerInputActions_list.Count > ctrl_index ? playerInputActions_list[ctrl_index].Actions[(int)key].WasPressed : false;
        }
        /// <summary>
        /// Removes the same index from the DDSystem's inputCtrl.input_map and from
        /// playerInputActions_list; when inputCtrl is this instance, the two parallel lists stay
        /// aligned. An index past either list throws ArgumentOutOfRangeException.
        /// </summary>
        public void RemoveInputType(int player_index)
        {
            ddSystem.inputCtrl.input_map.RemoveAt(player_index);
            playerInputActions_list.RemoveAt(player_index);
        }
        /// <summary>
        /// Empties only input_map. playerInputActions_list keeps its PlayerActions, so the next
        /// SetInputDevice at an index reuses the existing set instead of creating one. The
        /// parameter is not read.
        /// </summary>
        public void ClearBind(bool clear_ctrl_num = false)
        {
            if (null != input_map)
            {
                input_map.Clear();
            }
        }

        /// <summary>
        /// Ordered controller types of the local players. A position here is the player slot: it
        /// matches playerInputActions_list and, with several players, ddSystem.heros.
        /// </summary>
        [NonSerialized]
        public List<ControllerType> input_map;
        /// <summary>
        /// One PlayerActions per input_map entry at the same index. It is grown only by
        /// SetInputDevice and SetMenuButtomSetting.
        /// </summary>
        List<PlayerActions> playerInputActions_list;

        /// <summary>
        /// 设置输入设备
        /// </summary>
        /// <param name="controller_type"></param>
        /// <param name="isNeedKeyBoard"></param>
        public void SetInputDevice(ControllerType controller_type, bool isNeedKeyBoard)
        {
            // A type that is already registered keeps its slot, so calling again only rebinds it.
            // A new type is appended and gets a new PlayerActions when the list is too short.
            // Example: with [Controller_1], adding KeyBoard takes index 1 and a second set.
            if (!input_map.Contains(controller_type))
            {
                input_map.Add(controller_type);
            }
            int index = input_map.IndexOf(controller_type);
            if (playerInputActions_list.Count <= index)
            {
                playerInputActions_list.Add(new PlayerActions());
            }
            PlayerActions playerInput = playerInputActions_list[index];
            // Keyboard players read the second block: action_start_index becomes action_count
            // (31), so Update reads actions 31–61. joystick_index is set to "Keyboard" and no
            // device is assigned.
            if(controller_type == ControllerType.KeyBoard)
            {
                playerInput.action_start_index = playerInput.action_count;
                playerInput.joystick_index = "Keyboard";
            }
            else
            {
                playerInput.action_start_index = 0;
                // The enum's numeric value doubles as the index into InputManager.Devices. If
                // fewer devices are attached, Device stays null and Update later attaches one by
                // name or takes the first device.
                playerInput.Device = InputManager.Devices.Count > (int)controller_type ? InputManager.Devices[(int)controller_type] : null;
                if(playerInput.Device != null)
                {
                    // The name, " #" and SortOrder form the key that OnDeviceAttach and Update use
                    // to find this device again after it reconnects.
                    playerInput.joystick_index = playerInput.Device.Name + " #" + playerInput.Device.SortOrder;
                }
            }
            // Binds from the gameplay mapping; SetMenuButtomSetting follows the same steps but
            // loads menu_key_mapping.
            LoadButtomSetting(playerInput, isNeedKeyBoard, ddSystem.inputMapping.key_mapping);
        }

        /// <summary>
        /// Re-applies the gameplay bindings to every registered player. With a single player,
        /// keyboard keys are merged into the controller actions so one person can use both; with
        /// two or more players, each set keeps its keyboard keys in its own block.
        /// </summary>
        public void ReloadButtomSetting()
        {
            for (int ctrl_index = 0; ctrl_index < input_map.Count; ctrl_index++)
            {
                if (input_map.Count > 1)
                {
                    LoadButtomSetting(playerInputActions_list[ctrl_index], false, ddSystem.inputMapping.key_mapping);
                }
                else
                {
                    LoadButtomSetting(playerInputActions_list[ctrl_index], true, ddSystem.inputMapping.key_mapping);
                }
            }
        }
        /// <summary>
        /// Registers the player and picks the device the same way SetInputDevice does, but binds
        /// from menu_key_mapping.
        /// </summary>
        public void SetMenuButtomSetting(ControllerType controller_type, bool isNeedKeyBoard)
        {
            if (!input_map.Contains(controller_type))
            {
                input_map.Add(controller_type);
            }
            int index = input_map.IndexOf(controller_type);
            if (playerInputActions_list.Count <= index)
            {
                playerInputActions_list.Add(new PlayerActions());
            }
            PlayerActions playerInput = playerInputActions_list[index];
            if (controller_type == ControllerType.KeyBoard)
            {
                playerInput.action_start_index = playerInput.action_count;
                playerInput.joystick_index = "Keyboard";
            }
            else
            {
                playerInput.action_start_index = 0;
                playerInput.Device = InputManager.Devices.Count > (int)controller_type ? InputManager.Devices[(int)controller_type] : null;
                if (playerInput.Device != null)
                {
                    playerInput.joystick_index = playerInput.Device.Name + " #" + playerInput.Device.SortOrder;
                }
            }
            LoadButtomSetting(playerInput, isNeedKeyBoard, ddSystem.inputMapping.menu_key_mapping);
        }
        /// <summary>
        /// Expects key_mapping to hold at least 62 entries: 0–30 are InputControlType controller
        /// bindings and 31–61 are keyboard Key bindings, stored as ints and cast back here. A
        /// shorter list throws ArgumentOutOfRangeException.
        /// </summary>
        private void LoadButtomSetting(PlayerActions playerInput, bool isNeedKeyBoard, List<BindingKey> key_mapping)
        {
            int i;
            for (i = 0; i < 31; i++)
            {
                var action = key_mapping[i];
                // Cleared before re-adding, so a reload replaces controller bindings rather than
                // stacking them. Entries with null bindings leave the action unbound.
                playerInput.Actions[i].ClearBindings();
                if (action.bindings != null)
                {
                    for (int binding_index = 0; binding_index < action.bindings.Length; binding_index++)
                    {
                        playerInput.Actions[i].AddDefaultBinding((InputControlType)action.bindings[binding_index]);
                    }
                }                
            }

            playerInput.ListenOptions.MaxAllowedBindings = 4;
            // offset decides where keyboard keys go. With isNeedKeyBoard the offset is 31, so
            // key_mapping[37] (Jump's keyboard entry) is added to Actions[6] beside the controller
            // Jump; without it, the offset is 0 and the key stays on Actions[37].
            int offset = 31;
            if (!isNeedKeyBoard)
            {
                offset = 0;
            }
            for (i = 31; i < 62; i++)
            {
                var action = key_mapping[i];
                if (action.bindings != null)
                {
                    // Only the separate keyboard block is cleared here. In merged mode, the target
                    // actions 0–30 were already cleared in the first loop, and actions 31–61 keep
                    // whatever bindings they had.
                    if (!isNeedKeyBoard)
                    {
                        playerInput.Actions[i - offset].ClearBindings();
                    }
                    for (int binding_index = 0; binding_index < action.bindings.Length; binding_index++)
                    {
                        playerInput.Actions[i - offset].AddDefaultBinding((Key)action.bindings[binding_index]);
                    }
                }
            }

            // Returning true accepts every binding that InControl captures while listening for a
            // rebind.
            playerInput.ListenOptions.OnBindingFound = (action, binding) => {
                return true;
            };

            // Subscribed with +=, so each call to this method adds one more logging handler to the
            // same ListenOptions.
            playerInput.ListenOptions.OnBindingAdded += (action, binding) => {
                Debug.LogWarning("Added binding... " + binding.DeviceName + ": " + binding.Name);
            };
        }

        /// <summary>
        /// Hooked to InputManager.OnDeviceAttached in Start. It gives a reconnected device back to
        /// the first player whose stored joystick_index matches the device's name and sort order.
        /// </summary>
        void OnDeviceAttach(InputDevice device)
        {
            Debug.LogWarning("OnDeviceAttach : " + device.Name + " #" + device.SortOrder);
            foreach (var playerInput in playerInputActions_list)
            {
                if ((device.Name + " #" + device.SortOrder).Equals(playerInput.joystick_index))
                {
                    playerInput.Device = device;
                    break;
                }
            }
        }

        /// <summary>
        /// Each value except IGNORE selects one case in Update; IGNORE, like any value without a
        /// case, dispatches nothing.
        /// </summary>
        public enum InputLayer
        {
            GAME,
            PauseMenu,
            MainMenu,
            OverMenu,
            Setting,
            Listener,
            RecordUI,
            GeniusUI,
            ManualUI,
            IGNORE,
        }

        /// <summary>
        /// The order has to match the creation order in PlayerActions. Update casts an action
        /// offset straight to KeyType and uses fixed offsets 5, 6 and 17–20 for SP_ATK, Jump and
        /// the dialog directions. NULL (31) is one past the last action and marks no key.
        /// </summary>
        public enum KeyType
        {
            Up,
            Down ,
            Left ,
            Right ,
            Attack,
            SP_ATK,
            Jump,
            Skill,
            UseItem,
            DiscardItem,
            NextItem,
            PreItem,
            PickUp,
            TAB,
            Dialog_show,
            Voice_Chat,
            EXIT,

            DialogUp,
            DialogDown,
            DialogLeft,
            DialogRight,
            Dialog_1,
            Dialog_2,
            Dialog_3,
            Dialog_4,
            Dialog_5,
            Dialog_6,
            Dialog_7,
            Dialog_8,
            Dialog_9,
            Dialog_0,
            
            NULL
        }
        
        /// <summary>
        /// Layer saved by IgnoreInput(true) and restored by IgnoreInput(false).
        /// </summary>
        private InputLayer old_layer;
        /// <summary>
        /// Creates both lists before registering Controller_1 with keyboard keys merged in, then
        /// subscribes to device attachment. SetInputDevice would throw on a null input_map if it
        /// ran first.
        /// </summary>
        void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            input_map = new List<ControllerType>();
            playerInputActions_list = new List<PlayerActions>();
            m_isLongDown = false;
            SetInputDevice(ControllerType.Controller_1, true);
            InControl.InputManager.OnDeviceAttached += OnDeviceAttach;
        }

        void Update()
        {
            // Stops all dispatching once the system is quitting.
            if(ddSystem.QuitRequested)
            {
                return;
            }

            for (int ctrl_index = 0; ctrl_index < input_map.Count; ctrl_index++)
            {
                Hero hero = null;
                if (null != ddSystem)
                {
                    // With one player, the local hero is used. With several, the player slot
                    // indexes ddSystem.heros directly, so slot order has to match hero order.
                    if (input_map.Count == 1)
                    {
                        if (ddSystem.heros.Count > 0)
                        {
                            hero = ddSystem.GetLocalPlayer();
                        }
                    }
                    else if(ddSystem.heros.Count > ctrl_index)
                    {
                        hero = ddSystem.heros[ctrl_index];
                    }
                }
                ControllerType controller_type = input_map[ctrl_index];
                PlayerActions playerInput = playerInputActions_list[ctrl_index];

                #region 转换控制信息
                // Updates the joystick flag. Keyboard players clear it on their hero; controller
                // players set it both globally and on the hero whenever any device is attached.
                if(controller_type == ControllerType.KeyBoard)
                {
                    if (hero != null)
                    {
                        hero.isUseJoystick = false;
                    }
                }
                else if (InputManager.Devices.Count > 0)
                {
                    GameSettingMgr.singleton.isUseJoystick = true;
                    if (hero != null)
                    {
                        hero.isUseJoystick = true;
                    }
                    // A player without a device first looks for its saved device by name. If that
                    // fails, it takes the first attached device, which may also belong to another
                    // player.
                    if (playerInput.Device == null)
                    {
                        foreach (var controller in InputManager.Devices)
                        {
                            string name = controller.Name + " #" + controller.SortOrder;
                            if (playerInput.joystick_index != null && playerInput.joystick_index == name)
                            {
                                playerInput.Device = controller;
                                break;
                            }
                        }
                        if (playerInput.Device == null)
                            playerInput.Device = InputManager.Devices[0];
                    }
                }
                else if (null != hero)
                {
                    hero.isUseJoystick = false;
                }
                #endregion

                #region 监听
                // Dispatches by layer. Several cases use return, which ends the whole Update, so
                // players later in input_map are not processed in a frame where an earlier player
                // triggered it.
                switch (inputLayer)
                {
                    case InputLayer.GAME:
                        {
                            // continue moves on to the next player rather than leaving the switch.
                            if (null == hero)
                            {
                                continue;
                            }
                            //old input event
                            if (hero.other_input)
                            {
                                // When the hero uses other_input, only the first newly pressed
                                // action is forwarded, as a single event. EXIT opens the pause
                                // menu instead of reaching the hero.
                                KeyType key = KeyType.NULL;
                                for (int i = 0; i < playerInput.action_count; i++)
                                {
                                    if (playerInput.Actions[playerInput.action_start_index + i].WasPressed)
                                    {
                                        m_isLongDown = false;
                                        key = (KeyType)i;
                                        if (key == KeyType.EXIT)
                                        {
                                            UIMgr.Instance.pauseMenu.PauseGame();
                                            return;
                                        }
                                        // A direction is forwarded only if it is also the
                                        // strongest of the four, so a diagonal stick counts as its
                                        // dominant axis; otherwise the press is dropped.
                                        if (i < 4)
                                        {
                                            if (GetWasPresseDir(playerInput, playerInput.action_start_index) == i)
                                            {
                                                hero.HandleInput(key);
                                                return;
                                            }
                                        }
                                        else
                                        {
                                            hero.HandleInput(key);
                                        }
                                        return;
                                    }
                                }
                                continue;
                            }

                            // Analog directions below 0.4 are written as zero to ignore stick
                            // drift. Example: 0.35 writes 0, while 0.6 writes 0.6.
                            var input_value = playerInput.Actions[playerInput.action_start_index + 0].Value;
                            hero.InputDirValue.up = input_value >= 0.4f ? input_value : 0;
                            input_value = playerInput.Actions[playerInput.action_start_index + 1].Value;
                            hero.InputDirValue.down = input_value >= 0.4f ? input_value : 0;
                            input_value = playerInput.Actions[playerInput.action_start_index + 2].Value;
                            hero.InputDirValue.left = input_value >= 0.4f ? input_value : 0;
                            input_value = playerInput.Actions[playerInput.action_start_index + 3].Value;
                            hero.InputDirValue.right = input_value >= 0.4f ? input_value : 0;

                            // Dialog directions (offsets 17–20) use a lower 0.2 threshold, so 0.25
                            // is kept here though movement would zero it.
                            input_value = playerInput.Actions[playerInput.action_start_index + 17].Value;
                            hero.DialogInputDirValue.up = input_value >= 0.2f ? input_value : 0;
                            input_value = playerInput.Actions[playerInput.action_start_index + 18].Value;
                            hero.DialogInputDirValue.down = input_value >= 0.2f ? input_value : 0;
                            input_value = playerInput.Actions[playerInput.action_start_index + 19].Value;
                            hero.DialogInputDirValue.left = input_value >= 0.2f ? input_value : 0;
                            input_value = playerInput.Actions[playerInput.action_start_index + 20].Value;
                            hero.DialogInputDirValue.right = input_value >= 0.2f ? input_value : 0;


                            // Release events are reported only for SP_ATK, Jump and the four
                            // dialog directions.
                            if (playerInput.Actions[playerInput.action_start_index + 5].WasReleased)
                            {
                                hero.HandleInputKeyUp(KeyType.SP_ATK);
                            }
                            if (playerInput.Actions[playerInput.action_start_index + 6].WasReleased)
                            {
                                hero.HandleInputKeyUp(KeyType.Jump);
                            }
                            if (playerInput.Actions[playerInput.action_start_index + 17].WasReleased)
                            {
                                hero.HandleInputKeyUp(KeyType.DialogUp);
                            }
                            if (playerInput.Actions[playerInput.action_start_index + 18].WasReleased)
                            {
                                hero.HandleInputKeyUp(KeyType.DialogDown);
                            }
                            if (playerInput.Actions[playerInput.action_start_index + 19].WasReleased)
                            {
                                hero.HandleInputKeyUp(KeyType.DialogLeft);
                            }
                            if (playerInput.Actions[playerInput.action_start_index + 20].WasReleased)
                            {
                                hero.HandleInputKeyUp(KeyType.DialogRight);
                            }


                            bool isNotIdealState = false;
                            KeyType key_press = KeyType.NULL;
                            // Offsets below combo_count count as held keys and are forwarded every
                            // frame while pressed at 0.4 or more. In combo mode this adds Attack
                            // (offset 4); otherwise Attack is handled as a single press.
                            int combo_count = 4;
                            if (GameSettingMgr.singleton.isUseCombo)
                            {
                                combo_count = 5;
                            }
                            for (int i = 0; i < playerInput.action_count; i++)
                            {
                                if (i < combo_count/*4或5*/)
                                {
                                    //上右下左 攻击 技能按下
                                    if (playerInput.Actions[playerInput.action_start_index + i].IsPressed && Mathf.Abs(playerInput.Actions[playerInput.action_start_index + i].Value) >= 0.4f)
                                    {
                                        key_press = (KeyType)i;
                                        m_isLongDown = true;
                                        // Held keys do not return, so several held directions are
                                        // each forwarded in index order within one frame.
                                        hero.HandleInput(key_press);
                                        isNotIdealState = true;
                                    }
                                }
                                else if (i > 16 && i < 21)//Dialog
                                {
                                    // A held dialog direction is forwarded and ends Update, so at
                                    // most one is sent per frame.
                                    if (playerInput.Actions[playerInput.action_start_index + i].IsPressed && Mathf.Abs(playerInput.Actions[playerInput.action_start_index + i].Value) >= 0.4f)
                                    {
                                        key_press = (KeyType)i;
                                        m_isLongDown = true;
                                        hero.HandleInput(key_press);
                                        isNotIdealState = true;
                                        return;
                                    }
                                }
                                else if (playerInput.Actions[playerInput.action_start_index + i].WasPressed)
                                {
                                    // Any other action is forwarded once, on the frame it becomes
                                    // pressed, and ends Update.
                                    m_isLongDown = false;
                                    key_press = (KeyType)i;
                                    hero.HandleInput(key_press);
                                    isNotIdealState = true;
                                    return;
                                }
                            }

                            // Reaching this point means no single press was forwarded. The hero
                            // goes idle unless a held key was forwarded this frame, because only
                            // that sets both m_isLongDown and isNotIdealState.
                            if (!m_isLongDown)
                            {
                                m_isLongDown = false;
                                hero.ToIdleState();
                            }

                            if (!isNotIdealState)
                            {
                                m_isLongDown = false;
                                hero.ToIdleState();
                            }
                        }
                        break;
                    case InputLayer.PauseMenu:
                        {
                            // Menu layers forward only the first newly pressed action and then end
                            // Update. Presses weaker than 0.3 are consumed without being
                            // forwarded; for example, a stick nudge reported as pressed at 0.25
                            // does nothing.
                            KeyType key = KeyType.NULL;
                            for (int i = 0; i < playerInput.action_count; i++)
                            {
                                if (playerInput.Actions[playerInput.action_start_index + i].WasPressed)
                                {
                                    m_isLongDown = false;
                                    if (Mathf.Abs(playerInput.Actions[playerInput.action_start_index + i].Value) >= 0.3f)
                                    {
                                        key = (KeyType)i;
                                        UIMgr.Instance.pauseMenu.HandleInput(key);
                                    }
                                    return;
                                }
                            }
                        }
                        break;
                    case InputLayer.MainMenu:
                        {
                            KeyType key = KeyType.NULL;
                            for (int i = 0; i < playerInput.action_count; i++)
                            {
                                if (playerInput.Actions[playerInput.action_start_index + i].WasPressed)
                                {
                                    m_isLongDown = false;
                                    if (Mathf.Abs(playerInput.Actions[playerInput.action_start_index + i].Value) >= 0.3f)
                                    {
                                        key = (KeyType)i;
                                        UIMgr.Instance.mainMenu.HandleInput(key);
                                    }
                                    return;
                                }
                            }
                        }
                        break;
                    case InputLayer.OverMenu:
                        {
                            KeyType key = KeyType.NULL;
                            for (int i = 0; i < playerInput.action_count; i++)
                            {
                                if (playerInput.Actions[playerInput.action_start_index + i].WasPressed)
                                {
                                    m_isLongDown = false;
                                    if (Mathf.Abs(playerInput.Actions[playerInput.action_start_index + i].Value) >= 0.3f)
                                    {
                                        key = (KeyType)i;
                                        UIMgr.Instance.gameOverMenu.HandleInput(key);
                                    }
                                    return;
                                }
                            }
                        }
                        break;
                    // Every held action is reported with its analog value each frame. The first
                    // new press is also sent to HandleInput and ends Update, so held actions after
                    // it are not reported in that frame.
                    case InputLayer.Setting:
                        {
                            KeyType key = KeyType.NULL;
                            for (int i = 0; i < playerInput.action_count; i++)
                            {
                                if (playerInput.Actions[playerInput.action_start_index + i].IsPressed)
                                {
                                    m_isLongDown = false;
                                    key = (KeyType)i;
                                    UIMgr.Instance.settingUI.HanleInputIsPressed(key, playerInput.Actions[playerInput.action_start_index + i].Value);
                                }
                                if (playerInput.Actions[playerInput.action_start_index + i].WasPressed)
                                {
                                    m_isLongDown = false;
                                    key = (KeyType)i;
                                    UIMgr.Instance.settingUI.HandleInput(key);
                                    return;
                                }
                            }
                        }
                        break;
                    // Forwards held events (for directions, only the dominant one), pressed events
                    // and released events for every action, along with the player's device.
                    // Nothing returns, so all actions and players are processed.
                    case InputLayer.Listener:
                        {
                            KeyType key = KeyType.NULL;
                            for (int i = 0; i < playerInput.action_count; i++)
                            {
                                //上右下左 攻击按下
                                if (i < 4 && playerInput.Actions[playerInput.action_start_index + i].IsPressed && GetWasPresseDir(playerInput, playerInput.action_start_index) == i)
                                {
                                    m_isLongDown = false;
                                    key = (KeyType)i;
                                    InputListeningSub.GetInstance().ButtomIsPressed(playerInput.Device, key);
                                }
                                if (playerInput.Actions[playerInput.action_start_index + i].WasPressed)
                                {
                                    m_isLongDown = false;
                                    key = (KeyType)i;
                                    InputListeningSub.GetInstance().ButtomPressed(playerInput.Device, key);
                                }
                                if(playerInput.Actions[playerInput.action_start_index + i].WasReleased)
                                {
                                    m_isLongDown = false;
                                    key = (KeyType)i;
                                    InputListeningSub.GetInstance().ButtomReleased(playerInput.Device, key);
                                }
                            }
                        }
                        break;
                    // Works like the other menu layers but also passes the controller type, and
                    // clears m_isLongDown only when the press is forwarded.
                    case InputLayer.RecordUI:
                        {
                            KeyType key = KeyType.NULL;
                            for (int i = 0; i < playerInput.action_count; i++)
                            {
                                if (playerInput.Actions[playerInput.action_start_index + i].WasPressed)
                                {
                                    if (Mathf.Abs(playerInput.Actions[playerInput.action_start_index + i].Value) >= 0.3f)
                                    {
                                        m_isLongDown = false;
                                        key = (KeyType)i;
                                        UIMgr.Instance.recordUI.HandleInput(controller_type, key);
                                    }
                                    return;
                                }
                            }
                        }
                        break;
                    // A direction press is sent only if it is the dominant direction, and sending
                    // it ends Update. Other presses are sent and the loop continues, so several
                    // can arrive in one frame.
                    case InputLayer.GeniusUI:
                        {
                            KeyType key = KeyType.NULL;
                            for (int i = 0; i < playerInput.action_count; i++)
                            {
                                if (playerInput.Actions[playerInput.action_start_index + i].WasPressed)
                                {
                                    //上右下左
                                    if (i < 4)
                                    {
                                        if (GetWasPresseDir(playerInput, playerInput.action_start_index) == i)
                                        {
                                            m_isLongDown = false;
                                            key = (KeyType)i;
                                            UIMgr.Instance.geniusUI.HandleInput(controller_type, key);
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        m_isLongDown = false;
                                        key = (KeyType)i;
                                        UIMgr.Instance.geniusUI.HandleInput(controller_type, key);
                                    }
                                }
                            }
                        }
                        break;
                    // A direction gets KeyDown every frame while it is held and dominant, and
                    // KeyUp on release. New presses also go to HandleInput, with the same
                    // dominant-direction rule as GeniusUI.
                    case InputLayer.ManualUI:
                        {
                            KeyType key = KeyType.NULL;
                            for (int i = 0; i < playerInput.action_count; i++)
                            {
                                if (i < 4)//上右下左 长按
                                {
                                    if (playerInput.Actions[playerInput.action_start_index + i].IsPressed && GetWasPresseDir(playerInput, playerInput.action_start_index) == i)
                                    {
                                        m_isLongDown = false;
                                        key = (KeyType)i;
                                        UIMgr.Instance.manualUI.KeyDown(key);
                                    }
                                    if (playerInput.Actions[playerInput.action_start_index + i].WasReleased)
                                    {
                                        m_isLongDown = false;
                                        key = (KeyType)i;
                                        UIMgr.Instance.manualUI.KeyUp(key);
                                    }

                                }
                                if (playerInput.Actions[playerInput.action_start_index + i].WasPressed)
                                {
                                    //上右下左
                                    if (i < 4)
                                    {
                                        if (GetWasPresseDir(playerInput, playerInput.action_start_index) == i)
                                        {
                                            m_isLongDown = false;
                                            key = (KeyType)i;
                                            UIMgr.Instance.manualUI.HandleInput(key);
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        m_isLongDown = false;
                                        key = (KeyType)i;
                                        UIMgr.Instance.manualUI.HandleInput(key);
                                    }
                                }
                            }
                        }
                        break;
                }
                #endregion
            }
        }
        
        /// <summary>
        /// Returns the offset 0–3 (Up, Down, Left, Right) with the largest positive value; ties
        /// keep the earlier index, and all-zero input returns 0. Example: Up 0.2 and Right 0.7
        /// returns 3.
        /// </summary>
        private int GetWasPresseDir(PlayerActions playerInput, int action_start_num)
        {
            float up_down_left_right = 0;
            int up_down_left_right_index = 0;
            for (int i = 0; i < 4; i++)
            {
                var input_value = playerInput.Actions[i + action_start_num].Value;
                if (input_value > up_down_left_right)
                {
                    up_down_left_right = input_value;
                    up_down_left_right_index = i;
                }
            }
            return up_down_left_right_index;
        }
        /// <summary>
        /// Waits at least 0.03 s of real time, checked at frame ends so time scale does not affect
        /// it. It then forwards the action to geniusUI only if it is still held above 0.3.
        /// </summary>
        IEnumerator WaitForRealSeconds(PlayerActions playerInput, int index, ControllerType controller_type)
        {
            float timer = Time.realtimeSinceStartup;
            while (Time.realtimeSinceStartup - timer < 0.03f)
            {
                yield return new WaitForEndOfFrame();
            }
            if (playerInput.Actions[index + playerInput.action_start_index].IsPressed && playerInput.Actions[index + playerInput.action_start_index].Value > 0.3f)
            {
                KeyType key = KeyType.NULL;
                key = (KeyType)index;
                UIMgr.Instance.geniusUI.HandleInput(controller_type, key);
            }
        }
    }

    /// <summary>
    /// 输入事件操作
    /// </summary>
    public class PlayerActions : PlayerActionSet
    {
        /// <summary>
        /// Device identity as "Name #SortOrder", or "Keyboard"; matched when devices are
        /// reattached.
        /// </summary>
        public string joystick_index;
        /// <summary>
        /// 0 for controllers and 31 for keyboard players; added to every action offset that Update
        /// and GetWasPresseDir read.
        /// </summary>
        public int action_start_index;
        /// <summary>
        /// Number of actions per block. Both blocks hold 31, and Update loops over this many.
        /// </summary>
        public int action_count = 31;
        /// <summary>
        /// Creates 62 actions. Indices 0–30 mirror KeyType and 31–61 repeat them for the keyboard,
        /// so an action's keyboard twin sits at index + 31, the layout LoadButtomSetting and
        /// action_start_index rely on.
        /// </summary>
        public PlayerActions()
        {
            // Create our actions.
            CreatePlayerAction("Up");
            CreatePlayerAction("Down");
            CreatePlayerAction("Left");
            CreatePlayerAction("Right");
            CreatePlayerAction("Attack");
            CreatePlayerAction("SP_ATK");
            CreatePlayerAction("Jump");
            CreatePlayerAction("Skill");
            CreatePlayerAction("UseItem");
            CreatePlayerAction("DiscardItem");
            CreatePlayerAction("NextItem");
            CreatePlayerAction("PreItem");
            CreatePlayerAction("PickUp");
            CreatePlayerAction("TAB");
            CreatePlayerAction("Dialog_show");
            CreatePlayerAction("Voice_Chat");
            CreatePlayerAction("EXIT");

            CreatePlayerAction("DialogUp");
            CreatePlayerAction("DialogDown");
            CreatePlayerAction("DialogLeft");
            CreatePlayerAction("DialogRight");
            CreatePlayerAction("Dialog_1");
            CreatePlayerAction("Dialog_2");
            CreatePlayerAction("Dialog_3");
            CreatePlayerAction("Dialog_4");
            CreatePlayerAction("Dialog_5");
            CreatePlayerAction("Dialog_6");
            CreatePlayerAction("Dialog_7");
            CreatePlayerAction("Dialog_8");
            CreatePlayerAction("Dialog_9");
            CreatePlayerAction("Dialog_0");

            CreatePlayerAction("KeyBoard_Up");
            CreatePlayerAction("KeyBoard_Down");
            CreatePlayerAction("KeyBoard_Left");
            CreatePlayerAction("KeyBoard_Right");
            CreatePlayerAction("KeyBoard_Attack");
            CreatePlayerAction("KeyBoard_SP_ATK");
            CreatePlayerAction("KeyBoard_Jump");
            CreatePlayerAction("KeyBoard_Skill");
            CreatePlayerAction("KeyBoard_UseItem");
            CreatePlayerAction("KeyBoard_DiscardItem");
            CreatePlayerAction("KeyBoard_NextItem");
            CreatePlayerAction("KeyBoard_PreItem");
            CreatePlayerAction("KeyBoard_PickUp");
            CreatePlayerAction("KeyBoard_TAB");
            CreatePlayerAction("KeyBoard_Dialog_show");
            CreatePlayerAction("KeyBoard_Voice_Chat");
            CreatePlayerAction("KeyBoard_EXIT");

            CreatePlayerAction("KeyBoard_DialogUp");
            CreatePlayerAction("KeyBoard_DialogDown");
            CreatePlayerAction("KeyBoard_DialogLeft");
            CreatePlayerAction("KeyBoard_DialogRight");
            CreatePlayerAction("KeyBoard_Dialog_1");
            CreatePlayerAction("KeyBoard_Dialog_2");
            CreatePlayerAction("KeyBoard_Dialog_3");
            CreatePlayerAction("KeyBoard_Dialog_4");
            CreatePlayerAction("KeyBoard_Dialog_5");
            CreatePlayerAction("KeyBoard_Dialog_6");
            CreatePlayerAction("KeyBoard_Dialog_7");
            CreatePlayerAction("KeyBoard_Dialog_8");
            CreatePlayerAction("KeyBoard_Dialog_9");
            CreatePlayerAction("KeyBoard_Dialog_0");
        }
    }

    /// <summary>
    /// Per-direction magnitudes that Update writes after applying its thresholds.
    /// </summary>
    public class InputDirValue
    {
        public float up;
        public float down;
        public float left;
        public float right;

        /// <summary>
        /// True only when all four values are exactly zero. Since Update writes 0 below its
        /// threshold, drift under 0.4 for movement reads as zero.
        /// </summary>
        public bool IsZero
        {
            get
            {
                if(up == 0 && down == 0 && left == 0 && right == 0)
                {
                    return true;
                }
                return false;
            }
        }
    }
}
