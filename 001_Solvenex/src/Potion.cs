/*
 * Base behaviour for drinkable items and the lifecycle each subclass plugs into. UseItem records
 * the use, marks the potion in use, plays a hit reaction for listed bad types and calls
 * DrinkPotion, which starts the UseTimer coroutine. That coroutine calls TakeEffect once per
 * interval; when the duration runs out it calls TakeEffect once more, then StopEffect and a
 * delayed self-destroy. StopEffect is reached from several paths, including OnDestroy, so
 * overrides that undo state guard on IsUsing. Names, intros and pickup dialogs stay generic until
 * the type or this instance has been used.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex {
    public class Potion : Item {
        public enum PotionEffectType {
            Positive,
            Negative,
        }

        /// <summary>
        /// Unity stores enum fields by integer value, so inserting or reordering members changes
        /// the type saved in every prefab or asset; new members belong at the end.
        /// </summary>
        public enum PotionType {
            Lesser_Healing_Potion,
            Healing_Potion,
            Super_Healing_Potion,
            Lesser_Sustained_Healing_Potion,
            Sustained_Healing_Potion,
            Strength_Potion,
            Sturdy_Potion,
            Potion_of_Life,
            Potion_of_Invulnerability,
            Berserker_Potion,
            Rotten_Potion,
            Poision,
            Weaken_Potion,
            Fragile_Potion,
            Dull_Potion,
            Potion_of_Impoverishment,
            Cathartics,
            Hair_dye_Potion,
            NATURAL_POTION,
            Giant_Potion,
            Dwarf_Potion,
            Potion_of_Ice_Magic,
            Potion_of_Magic_Power,
            Rum,
            Blind_Potion,
            Ferity_Potion,
            Fart_Machine,
            Ignition_Potion,          
            Weatlthy_Potion,          
            Weak_Strength_Potion,     
            Weak_Sturdy_Potion,       
            Weak_Potion_of_Life,      
            Weak_Poison,              
            Weak_Weaken_Potion,       
            Weak_Fragile_Potion,      
            Weak_Rotten_Potion,      
            Strong_Strength_Potion,   
            Strong_Sturdy_Potion,     
            Strong_Potion_of_Life,    
            Strong_Poison,            
            Strong_Impoverishment_potion, 
            Strong_Sustained_Healing_Potion, 
            Strong_Weaken_Potion,     
            Strong_Fragile_Potion,   
            Strong_Rotten_Potion,
            Shield_Potion,
            Strong_Shield_Potion,
            Potion_Of_Disorientation,
            Adrenaline,
            Electrolytic,
            Hypnagogue,
            Potion_of_Soul,
            AtkToDef_Potion,
            HotFix,
        }

        public PotionType type;
        public PotionEffectType m_potionEffectType;
        public int m_hotfix_type;
        /// <summary>
        /// Total seconds of effect, counted down by UseTimer in steps of takeEffect_interval.
        /// </summary>
        public int duration = 10;
        public int powerValue;
        public string effectName = "getSupplyEffect";
        public string drink_audio;
        public float drink_audio_delay;
        [System.NonSerialized]
        protected bool m_isHadUsed;

        public DictionaryOfGameLanguageAndString useDialog;


        /// <summary>
        /// Remaining seconds, set to duration when UseTimer starts; subclasses read it to time
        /// their late-stage effects.
        /// </summary>
        protected float timer;
        /// <summary>
        /// Seconds per tick. A subclass may change it inside TakeEffect, which alters both the next
        /// wait and the next decrement.
        /// </summary>
        protected float takeEffect_interval = 1;

        public DictionaryOfGameLanguageAndString drink_tips;
        public DictionaryOfGameLanguageAndString resist_drink_tips;

        protected bool isUsing;
        public bool IsHadUsed {
            get {
                return m_isHadUsed;
            }
            set {
                m_isHadUsed = value;
            }
        }

        /// <summary>
        /// Returns an empty string when the current language has no entry.
        /// </summary>
        public string GetUseDialog() {
            if (useDialog.ContainsKey(GameSettingMgr.singleton.language)) {
                return useDialog[GameSettingMgr.singleton.language];
            }
            Debug.LogError("GetUseDialog error");
            return "";
        }

        public bool IsUsing { get { return isUsing; } }

        protected void ShowDrinkTips() {
            if (Owner == null) {
                return;
            }
            if (!Owner.IsOwner) {
                return;
            }
            if (drink_tips.ContainsKey(GameSettingMgr.singleton.language)) {
                UIMgr.Instance.potionTipMgr.ShowTips(Owner, drink_tips[GameSettingMgr.singleton.language]);
            } else {
                Debug.LogError("tip error" + transform.name);
            }
        }

        /// <summary>
        /// Used when a subclass's DrinkPotion resists the drink before calling the base, so no
        /// UseTimer runs. Clearing isUsing makes guarded StopEffect overrides skip undoing effects
        /// that were never applied, and PotionDestorySelf is what removes the item.
        /// </summary>
        protected void ShowResistDrinkTips() {
            isUsing = false;
            if (Owner.IsOwner) {
                if (resist_drink_tips.ContainsKey(GameSettingMgr.singleton.language)) {
                    UIMgr.Instance.potionTipMgr.ShowTips(Owner, resist_drink_tips[GameSettingMgr.singleton.language]);
                } else {
                    Debug.LogError("resist_drink_tips error" + transform.name)        ;
                }
            }
            GameObject effect = ddSystem.effectsMgr.getEffectByName("resist_badpotion_effect");
            Transform p = Owner.NoumenonTransform;
            effect.transform.parent = p;
            effect.transform.localPosition = new Vector3(-.3f, -.3f);
            PotionDestorySelf();
        }

        protected override void Start() {
            base.Start();
            // Negative potions get a separate pickup order from positive ones.
            if (ddSystem.potionMgr.IsNegativePotion(type)) {
                PickUpOrder = ItemPickUpOrder.NegativePotion;
            } else {
                PickUpOrder = ItemPickUpOrder.PositivePotion;
            }
        }

        /// <summary>
        /// The real dialog appears only once the manager records this type as used or this instance
        /// was used; otherwise the manager's default text is shown.
        /// </summary>
        public override string GetPickUpDialog() {
            if (ddSystem.potionMgr.IsHadUsed(type) || m_isHadUsed) {
                return pickupDialog[GameSettingMgr.singleton.language];
            } else {
                return ddSystem.potionMgr.DefaultDialog[GameSettingMgr.singleton.language];
            }
        }

        public override string GetIntro(Hero hero = null) {
            if (ddSystem == null || ddSystem.potionMgr == null) {
                return base.GetIntro();
            }
            if (ddSystem.potionMgr.IsHadUsed(type) || m_isHadUsed) {
                return base.GetIntro();
            } else {
                return ddSystem.potionMgr.DefaultItro[GameSettingMgr.singleton.language];
            }
        }

        public override string GetItemName() {
            if (ddSystem == null || ddSystem.potionMgr == null) {
                return itemNameForShow[GameSettingMgr.singleton.language];
            }

            if (ddSystem.potionMgr.IsHadUsed(type) || m_isHadUsed) {
                return itemNameForShow[GameSettingMgr.singleton.language];
            } else {
                return ddSystem.potionMgr.DefaultItemName[GameSettingMgr.singleton.language];
            }
        }
        protected virtual void ShowEffect() {
            // An empty effectName disables the effect. The offset cancels the noumenon's x and the
            // body height, and the effect is turned to match the owner's facing.
            if (effectName.Equals("")) {
                return;
            }
            if (Owner == null) {
                return;
            }
            GameObject effect = ddSystem.effectsMgr.getEffectByName(effectName);
            if (effect != null) {
                Transform p = Owner.NoumenonTransform;
                effect.transform.parent = p;
                effect.transform.localPosition = new Vector3(-p.transform.localPosition.x, -Owner.BodyHeight, -0.1f);
                effect.GetComponent<Entity>().changeDir(Owner.getDir());
            }
        }

        protected void PotionDestorySelf() {
            Debug.LogWarning("PotionDestorySelf");
            StopEffect();
            // Unity cannot start a coroutine on an inactive object, so an inactive potion is only
            // stopped here, not destroyed.
            if (gameObject.activeSelf) {

                StartCoroutine(DestoryDelay());
            }
        }

        IEnumerator DestoryDelay() {
            yield return new WaitForSeconds(3);
            DestorySelf();
        }

        public override void UseItem(int seed) {
            if (Owner == null) {
                return;
            }
            base.UseItem(seed);


            // The manual unlock and the per-type use are recorded before the drink, so the potion
            // counts as identified even when the drink is resisted.
            if (IsCanUnlockContent()) {
                ddSystem.manualDataMgr.AddPickupItem(itemName);
            }
            ddSystem.potionMgr.UsePotion(type);
            // isUsing is set before DrinkPotion so that a resisting override can clear it again.
            isUsing = true;
            DrinkBadPotion();
            DrinkPotion(seed);
            StatisticsData.Instance.GetStatisticsPersonalData(Owner.GetStatID()).drink_potion++;
            if (drink_audio != "") {
                StartCoroutine(playDrinkAudio());
            }
        }

        IEnumerator playDrinkAudio() {
            yield return new WaitForSeconds(drink_audio_delay + 0.1f);
            if (drink_audio != "") {
                ddSystem.audioMgr.playSoundEffect(drink_audio);
            }



        }

        protected virtual void DrinkPotion(int seed) {
            if (Owner == null) {
                return;
            }
            StartCoroutine(UseTimer());

            if (Owner.IsAlive)
                Owner.Talking(GetUseDialog());
            if (Owner.IsOwner) {
                ShowDrinkTips();
            }
        }
        /// <summary>
        /// Ticks start at the moment of drinking. With duration 10 and interval 1, timer goes 9, 8,
        /// … 0 over ten iterations, so TakeEffect runs ten times across nine seconds of waits, and
        /// the last call is followed directly by StopEffect and the delayed destroy. A dead owner
        /// stops the effect without destroying the potion; a missing owner ends the loop silently.
        /// </summary>
        protected virtual IEnumerator UseTimer() {
            timer = duration;
            while (true) {
                if (Owner == null) {
                    yield break;
                }
                if (!Owner.IsAlive) {
                    StopEffect();
                    break;
                }

                // The decrement comes before the zero test, so the first TakeEffect runs
                // immediately and no wait follows the last one.
                timer -= takeEffect_interval;
                if (timer <= 0) {
                    TakeEffect();

                    StopEffect();
                    PotionDestorySelf();
                    break;
                }
                TakeEffect();
                yield return new WaitForSeconds(takeEffect_interval);
            }
        }

        /// <summary>
        /// Plays the owner's hit animation, with 0 as argument, for the listed negative types and
        /// only on the owning client. This list is separate from the manager's IsNegativePotion
        /// check.
        /// </summary>
        protected virtual void DrinkBadPotion() {
            if (Owner == null) {
                return;
            }
            if (Owner.IsOwner) {
                switch (type) {
                    case PotionType.Rotten_Potion:
                    case PotionType.Poision:
                    case PotionType.Weaken_Potion:
                    case PotionType.Fragile_Potion:
                    case PotionType.Dull_Potion:
                    case PotionType.Potion_of_Impoverishment:
                    case PotionType.Weak_Poison:
                    case PotionType.Weak_Weaken_Potion:
                    case PotionType.Weak_Fragile_Potion:
                    case PotionType.Weak_Rotten_Potion:
                    case PotionType.Strong_Poison:
                    case PotionType.Strong_Impoverishment_potion:
                    case PotionType.Strong_Weaken_Potion:
                    case PotionType.Strong_Fragile_Potion:
                    case PotionType.Strong_Rotten_Potion:
                    case PotionType.Fart_Machine:
                    case PotionType.Blind_Potion:
                    case PotionType.Rum:
                        Owner.GetComponent<HeroAnim>().beAttacked(0);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Does nothing here; subclasses may override it.
        /// </summary>
        public virtual void ReTakeEffect() {

        }

        protected virtual void TakeEffect() {
            ShowEffect();
        }

        /// <summary>
        /// Only clears isUsing; the guarded overrides test IsUsing first and then call this.
        /// </summary>
        protected virtual void StopEffect() {
            isUsing = false;
        }
        /// <summary>
        /// Stops and destroys at once, skipping the three-second delay of PotionDestorySelf.
        /// </summary>
        public void StopPotionEffect() {
            StopEffect();
            DestorySelf();
        }

        /// <summary>
        /// StopEffect runs again on destruction, which is why overrides that undo state guard on
        /// IsUsing.
        /// </summary>
        protected override void OnDestroy() {
            base.OnDestroy();
            StopEffect();
        }
    }
}
