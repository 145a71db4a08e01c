/*
 * Lobs a bomb from where it spawns to a ground target on a sine arc and plays its explode
 * animation on arrival. Start fixes the target, using the spawning monster's attack target when
 * ExtraObjGenerator ran first, or else a random nearby hero, then works out the arc constants A
 * and K. Update steps the root toward target_pos and sets the noumenon child's height from the
 * distance left. isBombed ends movement once the explosion starts.
 */
using UnityEngine;
using DrareRix;

namespace Solvenex
{
    public class Anim_fruitBomb : FlyingObj
    {
        [System.NonSerialized]
        public Vector3 target_pos;

        public float start_height = 2.65f;
        float fly_height_factor = 0.2f;

        float move_speed = 5;

        float start_dist;
        bool isBombed;
        /// <summary>
        /// A is the peak height of the arc; K shifts the sine so the arc begins at start_height
        /// rather than at zero.
        /// </summary>
        float A, K;
        bool isInit;
        protected override void Start()
        {
            base.Start();
            if (!isInit)
            {
                // Fallback targets: a random hero within 30 units, or else a point 8 units ahead
                // in the facing direction.
                Transform target = MyAI.getRandomTransformDiscovered(ddSystem.stageCtrl.cur_stage.hero_layer, transform, 30f);
                if (target != null)
                {
                    target_pos = target.position;
                }
                else
                {
                    target_pos = transform.position + new Vector3(8 * m_ent.getDir(), 0, 0);
                }
            }
            this.startPos = transform.localPosition;
            target_pos.y -= 0.15f;
            start_dist = MyMath.Distance(startPos, target_pos);

            Vector3 temp_noumenon = noumenon.localPosition;
            temp_noumenon.y = start_height;
            noumenon.localPosition = temp_noumenon;
            A = start_dist * fly_height_factor + start_height;
            // angle is the fraction of half a sine period at which the arc starts, and K = angle *
            // d / (1 - angle) makes K / (K + d) equal that fraction. Example: d = 4 gives A =
            // 3.45, angle ≈ 0.279 and K ≈ 1.55.
            float angle = Mathf.Asin(start_height / A) / Mathf.PI;
            K = angle * start_dist / (1 - angle);
            // With d = 4, move_speed drops from 5 to 4, so the throw still takes about one second.
            if (start_dist < 5)
            {
                move_speed -= move_speed * (5 - start_dist) / 5;
            }
            if (target_pos.x > transform.localPosition.x)
                m_ent.changeDir(1);
            else
            {
                m_ent.changeDir(-1);
            }
        }


        protected override void Update()
        {
            base.Update();
            if (!isBombed)
            {
                var dir_1 = target_pos - transform.localPosition;
                dir_1 = dir_1.normalized * move_speed * Time.deltaTime;
                transform.localPosition += dir_1;
                var dis = MyMath.Distance(target_pos, transform.localPosition);
                // At dis = start_dist the phase is K / (K + d), which gives start_height; at dis =
                // 0 the phase is 1 and the height is zero.
                float tmp_height = A * Mathf.Sin(Mathf.PI * ((K + start_dist - dis) / (K + start_dist)));
                Vector3 new_pos = noumenon.localPosition;
                new_pos.y = tmp_height;
                noumenon.localPosition = new_pos;
                // isBombed makes the explode cross-fade happen only once and freezes the bomb
                // where it stands.
                if (dis < 0.1f)
                {
                    animator.CrossFade("explode", normaltransitfade);
                    isBombed = true;

                }
            }
        }

        /// <summary>
        /// Presets target_pos and isInit only when the generator has a MonsterAI with an attack
        /// target, and this has an effect only if it runs before Start.
        /// </summary>
        public override void ExtraObjGenerator(Transform generator)
        {
            base.ExtraObjGenerator(generator);
            if (generator == null)
            {
                Debug.Log("fruitBomb obj generator is null");
                return;
            }

            MonsterAI mai = generator.GetComponent<MonsterAI>();
            if (mai != null)
            {
                var target = mai.getAttackTarget();
                if (target != null)
                {
                    target_pos = target.position;
                    isInit = true;
                }
            }
        }
        /// <summary>
        /// Save and restore use matching keys, the arc constants and the reduced move_speed
        /// included.
        /// </summary>
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("start_height", start_height);
            saveDict.SetAttribute("move_speed", move_speed);
            saveDict.SetAttribute("target_pos", target_pos);
            saveDict.SetAttribute("start_dist", start_dist);
            saveDict.SetAttribute("isBombed", isBombed);
            saveDict.SetAttribute("A", A);
            saveDict.SetAttribute("K", K);
            saveDict.SetAttribute("isInit", isInit);
        }
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("start_height", out start_height);
            saveDict.TryGetAttribute("move_speed", out move_speed);
            saveDict.TryGetAttribute("target_pos", out target_pos);
            saveDict.TryGetAttribute("start_dist", out start_dist);
            saveDict.TryGetAttribute("isBombed", out isBombed);
            saveDict.TryGetAttribute("A", out A);
            saveDict.TryGetAttribute("K", out K);
            saveDict.TryGetAttribute("isInit", out isInit);
        }
    }


}
