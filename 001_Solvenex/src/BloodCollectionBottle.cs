/*
 * Each monster killed by the living owner adds 1 to the owner's Attribute.HP, maxHp and CurrentHp,
 * until add_hp_max points have been granted. The running count is kept in props.curValue.
 * ResetLevel and CheckResetLevel add a stored curValue to the owner in one step. If there is no
 * owner yet, CheckResetLevel waits up to about five seconds for one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex {
public class BloodCollectionBottle : PropTreasure,Observer
    {
        
        public int add_hp_max;
        /// <summary>
        /// Number of HP points granted so far; onNotify stops granting once it reaches add_hp_max.
        /// </summary>
        private int add_hp_current;
        protected override  void Start()
        {
            base.Start();
        }
        protected override  void PickUp()
        {
            base.PickUp();
            //订阅
            EnemyKilledSub.getSingleton().addObserver(this);
            // A fresh pickup restarts the stored count at zero.
            props.curValue = 0;
        }

        void ResetLevel()
        {
            if (props.Owner != null)
            {
                // Applies the whole stored value at once; e.g. a curValue of 7 adds 7 to each of
                // the three HP fields and sets add_hp_current to 7.
                props.Owner.Attribute.HP += props.curValue;
                props.Owner.propertiesInspector.maxHp += props.curValue;
                props.Owner.propertiesInspector.CurrentHp += props.curValue;
                add_hp_current = props.curValue;
            }
            else
                StartCoroutine(CheckResetLevel());
        }

        IEnumerator CheckResetLevel()
        {
            float timer = 0;
            // timer grows by deltaTime each frame; if no owner shows up within about 5 seconds,
            // nothing is applied.
            while (timer < 5)
            {
                timer += Time.deltaTime; 
                if (props.Owner != null)
                {
                    props.Owner.Attribute.HP += props.curValue;
                    props.Owner.propertiesInspector.maxHp += props.curValue;
                    props.Owner.propertiesInspector.CurrentHp += props.curValue;
                    add_hp_current = props.curValue;
                    break;
                }
                yield return new WaitForEndOfFrame();
            }
        }

        private void OnDestroy()
        {
            
            ClearSelfFromSub();

        }

        #region 观察者接口
        public void onNotify(ObEvent obEvent)
        {
            // The cap is checked first; with add_hp_max 10, kills after the tenth grant are
            // ignored.
            if (add_hp_current >= add_hp_max)
                return;
            if (obEvent.type == ObEventType.MonsterKilled)
            {

                if (obEvent.obj == null)
                    return;
                if (props.Owner == null)
                    return;

                MonsterValue monsterValue = (MonsterValue)obEvent.obj;
                // The kill counts only if the recorded attacker name equals the owner's GameObject
                // name.
                if (monsterValue.attaker_name != props.Owner.name)
                    return;
                if (!props.Owner.IsAlive)
                    return;
                props.Owner.Attribute.HP += 1;
                props.Owner.propertiesInspector.maxHp += 1;
                props.Owner.propertiesInspector.CurrentHp += 1;

                add_hp_current++;
                // curValue mirrors the count so ResetLevel can reapply it.
                props.curValue = add_hp_current;
                if(props.Owner.IsOwner)
                    PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(props);

            }
        }

        public void ClearSelfFromSub()
        {
            EnemyKilledSub.getSingleton().removeObserver(this);
        }
        #endregion 
    }
}
