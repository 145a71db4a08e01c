/*
 * When initialised, the earthquake skill arms a shockwave effect fetched by name from the effects
 * manager. It gives that effect this skill's damage and a damage width of effectRange, then places
 * it and a splashing-stone effect just ahead of the hero. Damage is the owner's attack times
 * damageFactor, computed in InitExtraObj before the effects are set up. EarthQuakeEffect instead
 * scans the monster layer and hits each eligible monster in range by reusing the hero's own damage
 * collider. OnDestroy clears isForceAttack on that collider.
 */
using UnityEngine;

namespace Solvenex
{
    public class Skill_EarthQuake : Solvenex.ExtraObjInNet
    {
        public float damageFactor = 0.3f;
        public float hardValueDamage = 25;
        [Range(1,100)]
        public float effectRange = 5;
        public float enemyFellDownDis = 0.1f;
        public float enemyFellDownHeight = 0.1f;
        public float enemyFellBackDis = 0.1f;
        public string shockWaveEffectName = "skill_shockwave";
        public string splashingStoneEffectName = "skill_splashingStone";
        public float hitGroundPointShiftX = 1.1f;

        Vector2 startPosition;
        private int realDamage;

        // Use this for initialization
        protected override void Start()
        {
            base.Start();
            startPosition = OwnerHero.transform.position;
        }

        protected override void InitExtraObj()
        {
            base.InitExtraObj();
            Creature cratureComponent = owner_net.GetComponent<Creature>();
            // Example: attack 100 with damageFactor 0.3 gives 30, and the int cast drops any
            // fraction.
            realDamage = (int)(cratureComponent.propertiesInspector.attack * damageFactor);
            // Must come after realDamage is set, since the shockwave copies it.
            EarthQuakeEffect2();
        }

        protected override void OnDestroy()
        {
            var temp_obj = OwnerHero.transform.Find("noumenon/damageObject");
            var damageObject = temp_obj.GetComponent<DamageInfo>();
            if (damageObject == null) return;
            damageObject.isForceAttack = false;
            base.OnDestroy();
        }

        private void EarthQuakeEffect2()
        {
            int dir = OwnerHero.getDir();
            GameObject shockWaveEffect = ddSystem.effectsMgr.getEffectByName(shockWaveEffectName);
            Transform shockWaveDamageObject = null;
            if (shockWaveEffect != null)
            {
                shockWaveDamageObject = shockWaveEffect.transform.Find("noumenon/damageObject");
            }
            GameObject splashingStoneEffect = ddSystem.effectsMgr.getEffectByName(splashingStoneEffectName);
            DamageInfo damageInfo = null;
            if (shockWaveDamageObject != null)
            {
                damageInfo = shockWaveDamageObject.GetComponent<DamageInfo>();
            }
            // If the shockwave, its damageObject or its DamageInfo is missing, neither effect is
            // placed, including the splashing stone.
            if (damageInfo == null)
            {
                return;
            }

            damageInfo.damage = realDamage;
            damageInfo.damage_width = effectRange;
            PlayHitGroundEffect(shockWaveEffect, dir);
            PlayHitGroundEffect(splashingStoneEffect, dir);
        }

        private void EarthQuakeEffect()
        {
            if (ddSystem == null)
            {
                return;
            }
            // This path also sets the remaining destroy_timer to 1 s.
            destroy_timer = 1.0f;
            Monster monster;
            for (int i = 0; i < ddSystem.stageCtrl.cur_stage.monster_layer.childCount; i++)
            {
                monster = null;
                if (ddSystem.stageCtrl.cur_stage.monster_layer.GetChild(i) != null)
                {
                    monster = ddSystem.stageCtrl.cur_stage.monster_layer.GetChild(i).GetComponent<Monster>();
                }
                if (monster == null || !monster.IsAlive)
                    continue;
                // Flying creatures, bosses and monsters not affected by debuffs are skipped, and
                // so are hiding monsters just below.
                if (monster.m_isFlyingCreature || monster.m_isBoss || !monster.m_isEffectByDebuff)
                    continue;
                var monsterAI = monster.GetComponent<MonsterAI>();
                if (monsterAI != null && monsterAI.IsHiding)
                {
                    continue;
                }
                // Range is the straight-line distance from this object, not from the hero; with
                // effectRange 5, a monster 4.9 units away is hit.
                if ((monster.transform.position - this.transform.position).magnitude < effectRange)
                {
                    EatEarthQuake(monster.transform);
                }
            }
            int dir = OwnerHero.getDir();
            GameObject shockWaveEffect = ddSystem.effectsMgr.getEffectByName(shockWaveEffectName);
            GameObject splashingStoneEffect = ddSystem.effectsMgr.getEffectByName(splashingStoneEffectName);
            PlayHitGroundEffect(shockWaveEffect, dir);
            PlayHitGroundEffect(splashingStoneEffect, dir);
        }
        void PlayHitGroundEffect(GameObject effect, int dir)
        {
            if (effect == null)
                return;
            // Example: with a shift of 1.1 and the hero facing left (dir −1), the effect lands 1.1
            // units to the hero's left at the hero's height, and the Vector2 cast sets z to 0.
            effect.transform.position = (Vector2)OwnerHero.transform.position + new Vector2(hitGroundPointShiftX * dir, 0);
        }

        private void EatEarthQuake(Transform t)
        {
            BodyCollideDetector body = null;
            if (t.Find("noumenon") != null)
            {
                body = t.Find("noumenon").GetComponent<BodyCollideDetector>();
            }
            if (body != null)
            {
                // The hero's own damage collider is reused: its DamageInfo is overwritten with the
                // quake's damage and knockdown values before TriggerAttack is called on the
                // monster's body.
                var temp_obj = OwnerHero.transform.Find("noumenon/damageObject");
                var damageObject = temp_obj.GetComponent<DamageInfo>();
                if (damageObject == null) return;
                damageObject.damage = realDamage;
                damageObject.hard_value = 25;
                damageObject.fell_down_height = enemyFellDownHeight;
                damageObject.fell_dowm_dis = enemyFellDownDis;
                damageObject.back_dis = enemyFellBackDis;
                body.TriggerAttack(temp_obj.gameObject, false);
            }
        }

        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
        }
        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
        }
    }
}
