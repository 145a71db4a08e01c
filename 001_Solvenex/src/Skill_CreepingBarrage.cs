/*
 * Spawns a creeping barrage ahead of the hero. After each barrageInterval a wave of barragePrefab
 * copies appears, two on odd waves and three on even waves, stacked vertically, and each wave
 * lands barrageDistance farther from the start. Damage is computed from the owner's attack once in
 * InitExtraObj, then copied into every piece along with the owner id and team. Start records the
 * hero's position and facing before the first wave, so later waves do not follow the hero. The
 * wave counter and distance are written to save state and read back on restore.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class Skill_CreepingBarrage : Solvenex.ExtraObjInNet
    {
        public float attackFactor = 1.2f;
        public float barrageInterval = 0.8f;
        public float barrageRange = 3;
        public float barrageDistance = 2;
        public int barrageWaves = 4;
        /// <summary>
        /// Counts from 1, and the coroutine stops once it exceeds barrageWaves.
        /// </summary>
        private int curWave = 1;

        public GameObject barragePrefab;

        Vector2 startPosition = Vector2.zero;
        int dir = 1;
        int atkDamage;

        float curBarrageDis = 0;

        // Use this for initialization
        protected override void Start()
        {
            base.Start();
            startPosition = OwnerHero.transform.position;
            dir = OwnerHero.getDir();
            BornBarrage();
            // Lifetime covers all waves plus 2 s; with the defaults this is 4 × 0.8 + 2 = 5.2 s.
            destroy_timer = barrageWaves * barrageInterval + 2.0f;
        }

        protected override void InitExtraObj()
        {
            base.InitExtraObj();
            Creature cratureComponent = owner_net.GetComponent<Creature>();
            atkDamage = (int)(cratureComponent.propertiesInspector.attack * attackFactor);
        }

        private void BornBarrage()
        {
            curBarrageDis = 0;
            curWave = 1;
            StartCoroutine(IEBornBarrage());
        }

        /// <summary>
        /// Each call waits one interval, spawns one wave and starts itself again, so the first wave
        /// appears barrageInterval after Start.
        /// </summary>
        IEnumerator IEBornBarrage()
        {
            if (curWave > barrageWaves)
                yield break;
            yield return new WaitForSeconds(barrageInterval);
            if (curWave % 2 == 1)
            {
                GameObject tempObj = Instantiate(barragePrefab, ddSystem.stageCtrl.cur_stage.temp_objs_layer);
                GameObject tempObj2 = Instantiate(barragePrefab, ddSystem.stageCtrl.cur_stage.temp_objs_layer);
                // The whole offset is multiplied by dir, but the vertical offsets are symmetric,
                // so in effect only the forward distance flips. With the defaults the forward
                // offsets are 3, 5, 7 and 9 for waves 1 to 4.
                tempObj.transform.position = startPosition + new Vector2(barrageRange + curBarrageDis, 0.8f) * dir;
                tempObj2.transform.position = startPosition + new Vector2(barrageRange + curBarrageDis, -0.8f) * dir;
                SetBarrageInfoAndDo(tempObj);
                SetBarrageInfoAndDo(tempObj2);
            }
            else
            {
                GameObject tempObj = Instantiate(barragePrefab, ddSystem.stageCtrl.cur_stage.temp_objs_layer);
                GameObject tempObj2 = Instantiate(barragePrefab, ddSystem.stageCtrl.cur_stage.temp_objs_layer);
                GameObject tempObj3 = Instantiate(barragePrefab, ddSystem.stageCtrl.cur_stage.temp_objs_layer);
                tempObj.transform.position = startPosition + new Vector2(barrageRange + curBarrageDis, 1.6f) * dir;
                tempObj2.transform.position = startPosition + new Vector2(barrageRange + curBarrageDis, 0) * dir;
                tempObj3.transform.position = startPosition + new Vector2(barrageRange + curBarrageDis, -1.6f) * dir;
                SetBarrageInfoAndDo(tempObj);
                SetBarrageInfoAndDo(tempObj2);
                SetBarrageInfoAndDo(tempObj3);
            }
            curBarrageDis += barrageDistance;
            curWave++;
            StartCoroutine(IEBornBarrage());
        }

        void SetBarrageInfoAndDo(GameObject barrage)
        {
            var hugeAxeTrap = barrage.GetComponent<HugeAxeTrap>();
            if (hugeAxeTrap != null)
            {
                hugeAxeTrap.damage = atkDamage;
            }
            var damageInfo = barrage.transform.Find("noumenon/damageObject").GetComponent<Solvenex.DamageInfo>();
            damageInfo.damage = atkDamage;
            // Pieces take the tag from this object's own damageInfo, and the team from its
            // team_type.
            damageInfo.tag = this.damageInfo.tag;
            damageInfo.attacker_team_type = team_type;
            // Both messages are optional; with DontRequireReceiver, a piece with no handler raises
            // no error.
            barrage.SendMessage("MsgSetupOwner", ownerNetId, SendMessageOptions.DontRequireReceiver);
            barrage.SendMessage("MsgSetupOwnerTeamType", this.team_type, SendMessageOptions.DontRequireReceiver);
            var barrageAnimator = barrage.GetComponent<Animator>();
            // Only prefabs with a Base Layer state named activate are started; the rest keep their
            // default animation.
            if (barrageAnimator.HasState(0, Animator.StringToHash("Base Layer.activate")))
            {
                barrageAnimator.Play("activate");
            }
        }

        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("curBarrageDis", curBarrageDis);
            saveDict.SetAttribute("curWave", curWave);
        }
        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("curBarrageDis",out curBarrageDis);
            saveDict.TryGetAttribute("curWave",out curWave);
        }
    }
}
