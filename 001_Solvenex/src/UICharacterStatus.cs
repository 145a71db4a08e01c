/*
 * Drives one hero's status panel. Awake caches the child widgets by path. Start needs owner
 * already set: it activates the owner's or another player's bag, hides currency widgets by game
 * mode, tints the outline by player index and, online, adds a voice widget. Update redraws HP
 * every frame from the owner's properties. The other methods pass bag, property and dialog calls
 * to child components, set the money, soul and skill-charge displays, and rebuild the head
 * portrait from a clone of the hero's head.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using Photon.Voice.Unity;

namespace Solvenex
{
    public class UICharacterStatus : MonoBehaviour
    {
        private Transform headPortrait;// 玩家头像图片
        private Image hp_bar;
        private Image white_bar;
        private TextMeshProUGUI hpText;// 玩家生命文本
        private Image skill_cd_bar;// 技能CD图标
        private TextMeshProUGUI money_text;
        private Image money_image;
        private TextMeshProUGUI soul_text;
        /// <summary>
        /// Assigned from outside. Start dereferences it without a check, so it must be set before
        /// Start runs; only Update tolerates null.
        /// </summary>
        [NonSerialized]
        public Hero owner;
        private BagUI bagUI;
        private PropertiesUI propertiesUI;
        private GameObject nightmare_obj;

        private float scaleTime = 0.4f;
        public List<Sprite> skill_bar_sprite;
        private CharacterStatusDialog characterStatusDialog;


        private void Awake()
        {
            headPortrait = transform.Find("status/head_portrait");
            // The portrait container is scaled up 100 times, and cloned head models are placed
            // inside it at scale one.
            headPortrait.localScale = new Vector3(100, 100, 1);
            hp_bar = transform.Find("status/hp_bar").GetComponent<Image>();
            white_bar = transform.Find("status/whiteHP_bar").GetComponent<Image>();
            hpText = transform.Find("status/hp_text").GetComponent<TextMeshProUGUI>();
            skill_cd_bar = transform.Find("status/skill_cover").GetComponent<Image>();
            money_text = transform.Find("status/money_text").GetComponent<TextMeshProUGUI>();
            money_image = transform.Find("status/money_image").GetComponent<Image>();
            soul_text = transform.Find("status/soul_text").GetComponent<TextMeshProUGUI>();
            nightmare_obj = transform.Find("status/Nightmare").gameObject;
            propertiesUI = transform.Find("properties").GetComponent<PropertiesUI>();
            characterStatusDialog = transform.Find("status/Dialog").GetComponent<CharacterStatusDialog>();
        }

        private void Start()
        {
            // 向背包UI传送角色的参照
            if (owner.IsOwner)
            {
                transform.Find("status/Bag_Owner").gameObject.SetActive(true);
                bagUI = transform.Find("status/Bag_Owner").GetComponent<BagUI>();
            }
            else
            {
                transform.Find("status/Bag_Other").gameObject.SetActive(true);
                bagUI = transform.Find("status/Bag_Other").GetComponent<BagUI>();
                // Bags shown for other players are resized to six slots.
                bagUI.ChangeBagSize(6);
            }
            bagUI.owner = owner;
            propertiesUI.owner = owner;

            // PVE keeps both money and soul. PVP_Wealthy keeps money and hides soul. Any other
            // mode hides both.
            if (GameSettingMgr.singleton.gameMode != GameMode.PVE)
            {
                var money_image = transform.Find("status/money_image");
                var soul_image = transform.Find("status/soul_image");
                if(GameSettingMgr.singleton.gameMode != GameMode.PVP_Wealthy)
                {
                    money_image.gameObject.SetActive(false);
                    money_text.gameObject.SetActive(false);
                }
                soul_image.gameObject.SetActive(false);
                soul_text.gameObject.SetActive(false);
            }



            // 玩家颜色
            Image player_color_image = transform.Find("status/bg_outline").GetComponent<Image>();
            Color player_color = Color.white;
            // With several players, indices 0 to 3 get red, blue, yellow and green outlines, and
            // any other index stays white. With one player the outline is hidden, although a
            // purple colour is still assigned to it.
            if (GameSettingMgr.singleton.player_num > 1)
            {
                switch (owner.PlayerIndex)
                {
                    case 0:
                        player_color = new Color(1, 60 / 255.0f, 60 / 255.0f, 1);
                        break;
                    case 1:
                        player_color = new Color(81 / 255.0f, 103 / 255.0f, 1, 1);
                        break;
                    case 2:
                        player_color = new Color(1, 225 / 255.0f, 0, 1);
                        break;
                    case 3:
                        player_color = new Color(19 / 255.0f, 1, 0, 1);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                player_color = new Color(196 / 255.0f, 60 / 255.0f, 1, 1);
                player_color_image.gameObject.SetActive(false);
            }
            player_color_image.color = player_color;


            // 显示声音图标
            if (GameSettingMgr.singleton.gameType == GameType.OnlineMutilPlayer)
            {
                // Online games get the voice widget.
                AddVoiceUI();
            }
        }

        private void Update()
        {
            if (null == owner)
                return;

            // Called every frame. UpdateHP only rebuilds the text when a value changed.
            UpdateHP(owner.propertiesInspector.CurrentHp, owner.propertiesInspector.maxHp, owner.propertiesInspector.WhiteHp);
        }

        public Vector3 MoneyImage_pos()
        {
            // Adds a fixed offset, the icon's anchored position and this panel's local position.
            // For example, anchored (100, -50) with the panel at the origin gives (-860, 490, 0).
            return new Vector3(-960, 540, 0) + (Vector3)money_image.rectTransform.anchoredPosition + transform.localPosition;
        }

        public void SetToNormalType()
        {

        }

        // 根据传入的hp和maxHP更新生命值
        private int lastCurHP = 0;
        /// <summary>
        /// These hold the values from the previous UpdateHP call, so the HP string is rebuilt only
        /// when one of them changes.
        /// </summary>
        private int lastMaxHP = 0;
        private int lastWhiteHP = 0;
        public void UpdateHP(int currentHP, int maxHP, int whiteHP)
        {
            // Float division, e.g. 30/120 gives a 0.25 fill. A maxHP of 0 gives infinity or NaN
            // instead of an exception.
            float percentHP = (float)currentHP / (float)maxHP;
            float percentWhiteHP = (float)whiteHP / (float)maxHP;

            hp_bar.fillAmount = percentHP;
            white_bar.fillAmount = percentWhiteHP;
            // When whiteHP is positive it is appended in white rich text, e.g. 80/120 with 20
            // white HP shows "80/120(20)" with the bracket part in white.
            if (whiteHP <= 0)
            {
                if (currentHP != lastCurHP || lastMaxHP != maxHP || lastWhiteHP != whiteHP)
                    hpText.text = currentHP + "/" + maxHP;
            }
            else
            {
                if (currentHP != lastCurHP || lastMaxHP != maxHP || lastWhiteHP != whiteHP)
                    hpText.text = currentHP + "/" + maxHP + "<color=white>(" + whiteHP + ")</color>";
            }
            // Stored after the comparison so the next frame compares against this frame's values.
            lastCurHP = currentHP;
            lastMaxHP = maxHP;
            lastWhiteHP = whiteHP;
        }

        // 根据传入值设置CD图标
        public void UpdateSkillCD(float deg)
        {
            // deg is used directly as the fill fraction. Reaching 1 or more starts a short pulse,
            // and each such call starts another coroutine.
            skill_cd_bar.fillAmount = deg;
            if (deg >= 1)
                StartCoroutine(ScaleEntity(skill_cd_bar)); 
        }

        public void ShowSkill(float deg)
        {
            // The sprite follows the owner's skill charge type. Damage uses the first sprite;
            // Time, AttacFactor and Battle use the second; other types keep the current sprite.
            // The fill is set even when there is no skill.
            if(owner.Skill!=null)
            {
                switch (owner.Skill.chargeType)
                {
                    case ActionInfo.ChargeType.Damage:
                        skill_cd_bar.sprite = skill_bar_sprite[0];
                        break;
                    case ActionInfo.ChargeType.Time:
                    case ActionInfo.ChargeType.AttacFactor:
                    case ActionInfo.ChargeType.Battle:
                        skill_cd_bar.sprite = skill_bar_sprite[1];
                        Debug.Log("damage");
                        break;
                    default:
                        break;
                }
            }
            skill_cd_bar.fillAmount = deg;
        }
        // 根据传入的图片更新玩家头像
        public void ChangeheadPortrait()
        {
            // The lookup is repeated here so this works even if it is called before Awake has
            // cached the container.
            if (headPortrait == null)
            {
                headPortrait = transform.Find("status/head_portrait");
            }
            if (headPortrait.childCount > 0)
            {
                Destroy(headPortrait.GetChild(0).gameObject);// 删除以前的角色模型
            }
            // Clones the hero's head subtree, found by the path noumenon/body/head, so the
            // portrait matches the current model.
            GameObject headClone = Instantiate(owner.transform.Find("noumenon/body/head").gameObject);
            Material forModrial = transform.Find("status/ForMetrial").GetComponent<SpriteRenderer>().material;

            // The clone is moved to the UI layer with the material taken from the ForMetrial
            // sprite renderer, before being parented.
            GameObjectProcessor.ChangeObjectLayer(headClone, "UI", "UI", forModrial, 1);
            headClone.transform.parent = headPortrait;
            // z of -1 places the head in front of the container's own z.
            headClone.transform.localPosition = new Vector3(0, 0, -1);
            headClone.transform.localScale = Vector3.one;
        }

        public void UpdateMoney(int money)
        {
            money_text.text = money.ToString();
        }

        public void AddMoney(int value, int real_money)
        {
            // Counts up from the number currently shown, not from a stored value, so the text must
            // hold a plain integer. The result is capped at real_money: shown 90, value 20 and
            // real 100 display 100.
            int now_value = int.Parse(money_text.text, System.Globalization.CultureInfo.InvariantCulture);
            now_value += value;
            if (now_value > real_money)
            {
                money_text.text = real_money.ToString();
            }
            else
            {
                money_text.text = now_value.ToString();
            }
        }
        public void UpdateSoul(int soul)
        {
            soul_text.text = soul.ToString();
        }

        /// <summary>
        /// Pulses the image with a sine over scaleTime. With 0.4 s, the scale peaks at 1.2 around
        /// 0.2 s and is set back to exactly 1 once the timer passes 0.4 s.
        /// </summary>
        private IEnumerator ScaleEntity(Image image)
        {
            float scaleTimer = 0;
            while (true)
            {
                scaleTimer += Time.deltaTime;
                float scale = Mathf.Sin(scaleTimer / scaleTime * Mathf.PI) * 0.2f + 1;
                Vector3 scaleVec = new Vector3(scale, scale, 1);

                image.transform.localScale = scaleVec;
                // 缩放移动时间判定
                if (scaleTimer >= scaleTime)
                {
                    image.transform.localScale = Vector3.one;
                    break;
                }
                yield return new WaitForEndOfFrame();
            }
        }

        public void ChangeDifficultMode(GameDifficultyMode.DifficultyMode mode)
        {
            // The Nightmare marker is shown only for Nightmare difficulty and hidden for every
            // other mode.
            if(mode == GameDifficultyMode.DifficultyMode.Nightmare)
            {
                nightmare_obj.SetActive(true);
            }
            else
            {
                nightmare_obj.SetActive(false);
            }
        }


        /// <summary>
        /// The bag methods below only forward to whichever bag, owner or other, Start chose, so
        /// they need Start to have run first.
        /// </summary>
        public void UpdateBagItem_Other(List<Item> item_list, Dictionary<string, CodeStage.AntiCheat.ObscuredTypes.ObscuredInt> supply_stack)
        {
            bagUI.UpdateItemList_Other(item_list, supply_stack);
        }
        public void ChangeBagSize(int size)
        {
            bagUI.ChangeBagSize(size);
        }
        public void UpdateBagItem(List<Item> item_list, Dictionary<string, CodeStage.AntiCheat.ObscuredTypes.ObscuredInt> supply_stack)
        {
            bagUI.UpdateItemList(item_list, supply_stack);
        }
        public bool NextBagItem(List<Item> item_list, Dictionary<string, CodeStage.AntiCheat.ObscuredTypes.ObscuredInt> supply_stack)
        {
            return bagUI.NextItem(item_list, supply_stack);
        }
        public bool PreBagItem(List<Item> item_list, Dictionary<string, CodeStage.AntiCheat.ObscuredTypes.ObscuredInt> supply_stack)
        {
            return bagUI.PreItem(item_list, supply_stack);
        }
        public void ShowItemIntro(string name, string intro) { bagUI.ShowItemIntro(name, intro); }
        /// <summary>
        /// Property display and its input handling are delegated to the PropertiesUI child.
        /// </summary>
        public void ShowPropertiesUI()
        {
            propertiesUI.ShowProperties();
        }
        public void HandleInput(InputController.KeyType input) { propertiesUI.HandleInput(input); }
        public void ResetItemInspector()
        {
            propertiesUI.ResetItemInspector();
        }

        public void ShowDialog(string dialog)
        {
            characterStatusDialog.ShowContent(dialog);
        }

        private GameObject voice_ui_obj;
        /// <summary>
        /// Any previous widget is destroyed first, so repeated calls leave one widget. No widget is
        /// created when the cloud region is "cn". The owner gets the mic prefab keyed by the
        /// lobby's unique id; other players get the sound prefab keyed by their user id. Both sit
        /// at the same spot and scale under status.
        /// </summary>
        private void AddVoiceUI()
        {
            if (voice_ui_obj != null)
            {
                GameObject.DestroyImmediate(voice_ui_obj);
            }

            if (Photon.Pun.PhotonNetwork.NetworkingClient.CloudRegion == "cn")
            {
                return;
            }

            if (owner.IsOwner)
            {
                GameObject mic_ui_prefab = Resources.Load("UI/Voice/MicUI") as GameObject;
                voice_ui_obj = Instantiate(mic_ui_prefab);
                voice_ui_obj.transform.SetParent(this.transform.Find("status"));
                voice_ui_obj.transform.localPosition = new Vector3(115, -195, 0);
                voice_ui_obj.transform.localScale = new Vector3(0.4f, 0.4f, 1);
                voice_ui_obj.GetComponent<VoiceUI>().ShowMic(NetworkMgr.gameLobbyCtrl.UniqueId);
            }
            else
            {
                GameObject sound_ui_prefab = Resources.Load("UI/Voice/SoundUI") as GameObject;
                voice_ui_obj = Instantiate(sound_ui_prefab);
                voice_ui_obj.transform.SetParent(this.transform.Find("status"));
                voice_ui_obj.transform.localPosition = new Vector3(115, -195, 0);
                voice_ui_obj.transform.localScale = new Vector3(0.4f, 0.4f, 1);
                voice_ui_obj.GetComponent<VoiceUI>().ShowSound(owner.UserUniqueID);
            }
        }
        public void DeleteVoiceUI()
        {
            // Unity's null comparison treats an already destroyed object as null, so calling this
            // twice does not destroy anything again.
            if (voice_ui_obj != null)
            {
                GameObject.DestroyImmediate(voice_ui_obj);
            }
        }
    }
}
