using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// 大头植物射手
    /// </summary>
    public class AI_BigHead_PlantShooter : MonsterAI
    {
        // Start is called before the first frame update
        protected override void Start()
        {
            base.Start();
            //使该怪物始终面向左侧
            monster.changeDir(-1);
        }

        // Update is called once per frame
        protected override void Update()
        {
            base.Update();

            //使该怪物始终面向左侧
            monster.changeDir(-1);
        }

        protected override void resetTarget()
        {
            base.resetTarget();

            // Only fills in a target when the base logic left it empty; the nearest hero is used.
            if (null == attack_target)
            {
                attack_target = MyAI.getNearestTransform(ddSystem.stageCtrl.cur_stage.hero_layer, transform);
            }
        }

        protected override void attack()
        {
            base.attack();

            if (doAttack)
            {
                // The flag is cleared before the animation starts, so each request leads to one
                // shot.
                doAttack = false;
                monsterAnim.attack0();
            }
        }
    }
}
