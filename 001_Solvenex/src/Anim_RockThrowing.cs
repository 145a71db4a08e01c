/*
 * Throws a rock in an arc toward attack_pos: the root moves across the ground plane at a constant
 * velocity while the noumenon child rises and falls under gravity. Both speeds scale with the
 * distance measured in Start, and reaching a low height switches to the hit animation and ends all
 * movement. makeHeroBeAtked, kept under its name by DoNotRename, damages living heroes near the
 * rock, and the flight state is saved and restored under fixed keys.
 */
using UnityEngine;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
    public class Anim_RockThrowing : FlyingObj
    {
        float start_height = 1.8f;

        float y_speed;
        Vector3 move_speed;

        bool isFellDown;//是否已经丢出了

        // Use this for initialization
        protected override void Start()
        {
            base.Start();
            float tmp_dist = MyMath.Distance(attack_pos, transform.localPosition);
            move_speed = (Vector3)(new Vector2(attack_pos.x - transform.localPosition.x, attack_pos.y - transform.localPosition.y).normalized);
            // Farther targets get both faster ground travel and a higher launch, e.g. distance 5
            // gives ground speed 3.5 + 4 = 7.5 and upward speed 8.
            move_speed *= 3.5f + tmp_dist * 0.8f;
            y_speed = tmp_dist * 1.6f;

            Vector3 tmp_localPos = noumenon.localPosition;
            tmp_localPos.y = start_height;
            noumenon.localPosition = tmp_localPos;
        }

        // Update is called once per frame
        protected override void Update()
        {
            base.Update();
            if (!isFellDown)
            {
                Vector3 m_pos_pos = this.transform.localPosition;
                m_pos_pos += move_speed * Time.deltaTime;
                this.transform.localPosition = m_pos_pos;
                // Gravity of 30 units/s² pulls the height down; once y reaches 0.15 the hit
                // animation starts and isFellDown stops all further movement.
                y_speed += -30f * Time.deltaTime;
                Vector3 m_pos = noumenon.localPosition;
                m_pos.y += y_speed * Time.deltaTime;
                if (m_pos.y <= 0.15f)
                {
                    animator.CrossFade("hit", 0.1f);
                    isFellDown = true;
                }
                noumenon.localPosition = m_pos;
            }
        }

        [DoNotRename]
        private void makeHeroBeAtked()
        {
            foreach (Hero target_hero in ddSystem.heros)
            {
                if (target_hero.IsAlive)
                {
                    // Each living hero within 3 world units of the rock's root takes
                    // beAttacked(1).
                    if (MyMath.Distance(target_hero.transform.position, this.transform.position) < 3)
                    {
                        target_hero.GetComponent<HeroAnim>().beAttacked(1);
                    }
                }
            }
        }

        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("y_speed", y_speed);
            saveDict.SetAttribute("move_speed", move_speed);
            saveDict.SetAttribute("isFellDown", isFellDown);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("y_speed", out y_speed);
            saveDict.TryGetAttribute("move_speed", out move_speed);
            saveDict.TryGetAttribute("isFellDown", out isFellDown);
        }
    }
}
