/*
 * Runs a team buff that follows its owner. After a 0.5 s delay, a seeded roll picks either an
 * attack or a defence bonus, a buff effect is attached to every hero in ddSystem.heros, and the
 * bonus is multiplied in for duration seconds and then divided back out. The coroutine started
 * from InitExtraObj does the buffing, while Update keeps the object under the owner and removes it
 * after twice the duration. It subscribes to both stage-change subjects on init, unsubscribes in
 * OnDestroy and reparents itself around stage changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DrareRix;
using NetworkCommunicate;

namespace Solvenex
{
    /// <summary>
    /// 神圣祝福的特效脚本
    /// </summary>
    public class DivneGrace : ExtraObjInNet, Observer
    {
        public float duration;
        public GameObject divneGraceBuff;
        private List<GameObject> buffList;
        private float duration_timer;
        private int type;
        private float atk_up;
        private float def_up;

        Transform _noumenon;
        /// <summary>
        /// Looked up by name on first use and cached, so later reads skip the Find.
        /// </summary>
        Transform noumenon{
            get{
                if(_noumenon == null){
                    _noumenon = transform.Find("noumenon");
                }
                return _noumenon;
            }
        }

        /// <summary>
        /// 初始化附加物体
        /// </summary>
        protected override void InitExtraObj()
        {
            base.InitExtraObj();
            if (owner_net != null)
            {
                Vector3 pos = owner_net.transform.position;
                // Kept 0.02 below the owner, the same offset Update reapplies every frame.
                pos.y -= 0.02f;
                transform.position = pos;
            }
            // Both bonuses are fixed at 1.2 here, a 20 percent multiplier.
            atk_up = 1.2f;
            def_up = 1.2f;     

            buffList = new List<GameObject>();
            // A restored skill has already applied its buff.
            if (!isRestored)
                DivneGraceSkill();
            // Each addObserver here is paired with a removeObserver in ClearSelfFromSub, which
            // OnDestroy calls.
            BeforeStageChangeSub.getInstance().addObserver(this);
            StageChangedSub.getSingleton().addObserver(this);
        }


        protected override void Update()
        {
            base.Update();
            if(!IsInitOver){
                return;
            }
            if (owner_net != null)
            {
                Vector3 pos = owner_net.transform.position;
                pos.y -= 0.02f;
                transform.position = pos;
            }
            if(!noumenon.gameObject.activeSelf){
                noumenon.gameObject.SetActive(true);
            }
            //buff结束，销毁自己
            duration_timer += Time.deltaTime;
            // With duration 5 this fires at 10 s, while on a fresh object the coroutine removes
            // the bonus at about 5.5 s and sets destroy_timer there.
            if (duration_timer > duration * 2)
            {
                transform.parent = null;
                Destroy(gameObject);
            }
        }

        protected override void OnDestroy(){
            base.OnDestroy();
            ClearSelfFromSub();
        }

        public void onNotify(ObEvent obEvent)
        {
            //玩家进/出门时做的事
            if (obEvent.type == ObEventType.BeforeStageChange)
            {
                // Parenting to ddSystem during the change and then to the new current stage's
                // other_layer carries the effect across stages.
                transform.parent = ddSystem.transform;
            }
            if (obEvent.type == ObEventType.StageChanged)
            {
                transform.parent  = ddSystem.stageCtrl.cur_stage.other_layer;
            }
        }

        /// <summary>
        /// 神圣祝福技能 运行流程
        /// </summary>
        void DivneGraceSkill()
        {
            StartCoroutine(RpcDivneGrace_Process());
        }

        IEnumerator RpcDivneGrace_Process()
        {
            yield return new WaitForSeconds(0.5f);
            // Seeded from m_seed, as the other skills are, so every client rolls the same type.
            Random.InitState(m_seed);
            // Random.value lies in [0,1], so each type comes up about half the time: 0 raises
            // attack_damage_factor, 1 raises damage_factor.
            type = Random.value < 0.5f ? 0 : 1; // 随机 类型

            //添加buff的特效 到hero身上
            foreach (Hero hero in ddSystem.heros)
            {
                GameObject buff = GameObject.Instantiate(divneGraceBuff);
                buff.transform.name = divneGraceBuff.transform.name;
                buff.transform.parent = hero.NoumenonTransform.transform;
                // Each effect becomes a child of the hero's noumenon at local (0, 0.16, 0.1),
                // copies the prefab's scale and rotation, and is tracked in buffList for removal.
                buff.transform.localPosition = new Vector3(0, .16f, 0.1f);
                buff.transform.localScale = divneGraceBuff.transform.localScale;
                buff.transform.localRotation = divneGraceBuff.transform.localRotation;
                buffList.Add(buff);
            }

            List<Hero> buffedHeroes = new List<Hero>(ddSystem.heros);
            if (type == 0)
            {
                Debug.LogWarning("DivneGrace ATK");
                foreach (Hero hero in ddSystem.heros)
                {
                    // The bonus is multiplicative, so overlapping graces stack: 1.0 becomes 1.2, a
                    // second grace makes 1.44, and each later division by 1.2 undoes one of them.
                    hero.attack_damage_factor *= atk_up; 
                }
            }
            else
            {
                Debug.LogWarning("DivneGrace DEF");
                foreach (Hero hero in ddSystem.heros)
                {
                    hero.damage_factor *= def_up; 
                }
            }
            // The bonus is removed from the heroes that were in ddSystem.heros when it was
            // applied.
            yield return new WaitForSeconds(duration);
            if (type == 0)
            {
                foreach (Hero hero in buffedHeroes)
                {
                    hero.attack_damage_factor /= atk_up; 
                }
            }
            else
            {
                foreach (Hero hero in buffedHeroes)
                {
                    hero.damage_factor /= def_up; 
                }
            }
            //去掉buff的粒子特效
            Debug.LogWarning("DivneGrace Buff end");
            // The loop walks by buffList.Count, the effects added when the buff was applied.
            for (int i = buffList.Count - 1; i >= 0; i--)
            {
                buffList[i].transform.parent = null;
                Destroy(buffList[i]);
                buffList.Remove(buffList[i]);
            }
            buffList.Clear();
            destroy_timer = 1;//销毁掉自己

           
        }

        /// <summary>
        /// 清理订阅
        /// </summary>
        public void ClearSelfFromSub()
        {
            BeforeStageChangeSub.getInstance().removeObserver(this);
            StageChangedSub.getSingleton().removeObserver(this);
        }

        /// <summary>
        /// 当前场景存档点
        /// </summary>
        /// <param name="saveDict">$.$creatureProperties.value.父物体.$saveDict.SetValue</param>
        public override void SetSaveState(TorritroStateObject saveDict)
        {

            base.SetSaveState(saveDict);
            // The rolled type and the elapsed duration_timer are saved alongside the tuning
            // values.
            saveDict.SetAttribute("duration", duration);
            saveDict.SetAttribute("duration_timer", duration_timer);
            saveDict.SetAttribute("type", type);
            saveDict.SetAttribute("atk_up", atk_up);
            saveDict.SetAttribute("def_up", def_up);
        }

        /// <summary>
        /// 回溯
        /// </summary>
        /// <param name="saveDict">$.$creatureProperties.value.父物体.$saveDict.value</param>
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {

            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("duration", out duration);
            saveDict.TryGetAttribute("duration_timer", out duration_timer);
            saveDict.TryGetAttribute("type", out type);
            saveDict.TryGetAttribute("atk_up", out atk_up);
            saveDict.TryGetAttribute("def_up", out def_up);
        }

    }
}
