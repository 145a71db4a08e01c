/*
 * Fires a volley of mortar bombs ahead of its owner, one every shootInterval seconds up to
 * shootCount, then removes itself two seconds after the last one. Progress lives in spawnedCount,
 * which is saved and restored, so a restored object fires only the bombs it still owes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

namespace Solvenex
{
    public class Skill_GoblinFortBombs_Player : ExtraObjInNet
    {
        private Creature creature;

        private bool isInit;

        public GameObject bomb_prefab;

        public int shootCount = 5;

        public float shootInterval = 0.1f;

        public int damageValue = 50;

        private int spawnedCount;

        private Coroutine shootingCoroutine;

        protected override void InitExtraObj()
        {
            base.InitExtraObj();
            creature = getOwner().GetComponent<Creature>();
            UnityEngine.Random.InitState(m_seed);
            spawnedCount = 0;
            shootingCoroutine = StartCoroutine(Shooting());
        }

        private IEnumerator Shooting()
        {
            // If the owner is not alive, the object detaches and destroys itself before any bomb
            // is fired.
            for (int j = 0; j < shootCount; j++)
            {
                if (!creature.IsAlive)
                {
                    base.transform.parent = null;
                    UnityEngine.Object.Destroy(base.gameObject);
                    yield break;
                }
            }
            for (int i = spawnedCount; i < shootCount; i++)
            {
                // Targets step outward along the facing direction. With getDir() returning 1 and i
                // running from 0 to 4, the x offsets are 3, 4, 5, 6 and 7, each 0.2 below the
                // launcher.
                Vector3 targetPos = base.transform.position + new Vector3(getDir() * 3 + getDir() * i, -0.2f);
                BornBomb(targetPos);
                spawnedCount++;
                yield return new WaitForSeconds(shootInterval);
            }
            yield return new WaitForSeconds(2f);
            base.transform.parent = null;
            UnityEngine.Object.Destroy(base.gameObject);
        }

        /// <summary>
        /// Every bomb launches from the same spot next to the launcher, 0.23 along the facing and
        /// 0.48 below, and gets its landing point through Anim_MortarBomb. Its damage collider is
        /// tagged and given damageValue and a hard value of 30.
        /// </summary>
        private void BornBomb(Vector3 pos)
        {
            GameObject bomb = UnityEngine.Object.Instantiate(bomb_prefab, ddSystem.stageCtrl.cur_stage.temp_objs_layer);
            bomb.transform.position = base.transform.position + new Vector3((float)getDir() * 0.23f, -0.48f);
            bomb.GetComponent<Anim_MortarBomb>().SetTargetPos(pos);
            bomb.transform.Find("noumenon/damageObject").tag = "mDamage_collider";
            DamageInfo component = bomb.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            component.damage = damageValue;
            component.hard_value = 30;
        }

        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("spawnedCount", spawnedCount);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            // Restoring restarts the volley coroutine, and Shooting() resumes from the restored
            // spawnedCount, so only the remaining bombs are fired.
            StopCoroutine(shootingCoroutine);
            saveDict.TryGetAttribute("spawnedCount", out spawnedCount);
            shootingCoroutine = StartCoroutine(Shooting());
        }
    }
}
