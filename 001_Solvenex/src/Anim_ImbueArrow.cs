/*
 * Extends the normal arrow with a debuff on its damage object and two particle systems. The flight
 * particles start on spawn and stop on a target hit, a wall contact or a fall. The hit particles
 * are cleared on spawn and played on any collision.
 */
using UnityEngine;

namespace Solvenex
{
    public class Anim_ImbueArrow : Anim_NormalArrow
    {
        public Debuff.DebuffType debuffType;
        public ParticleSystem fly_ps;
        public ParticleSystem hit_ps;
        protected override void Start()
        {
            base.Start();
            DamageInfo damage_info = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            // Debuff strength comes from damage by integer division: damage 12 gives 12/5+1 = 3,
            // and damage 4 gives 1. When no debuff is returned, the damage object keeps its
            // current one.
            Debuff.DebuffInfo new_debuff = Debuff.DebuffInfo.GetDebuffInfoByType(debuffType, (damage_info.damage / 5) + 1);
            if (new_debuff != null)
            {
                damage_info.debuff_obj = new_debuff;
            }

            if (fly_ps != null)
            {
                fly_ps.gameObject.SetActive(true);
                fly_ps.Clear();
                fly_ps.Play();
            }
            if (hit_ps != null)
            {
                hit_ps.gameObject.SetActive(true);
                hit_ps.Clear();
            }
        }

        protected override void attackCollided()
        {
            base.attackCollided();
            if (fly_ps != null)
            {
                fly_ps.Stop();
            }
            if (hit_ps != null)
            {
                hit_ps.Play();
            }
        }

        protected override void collideWall(DIR collide_dir)
        {
            // Hit particles play on every wall contact, including contacts the base class treats
            // as non-blocking.
            base.collideWall(collide_dir);
            if (fly_ps != null)
            {
                fly_ps.Stop();
            }
            if (hit_ps != null)
            {
                hit_ps.Play();
            }
        }

        protected override void arrowFall()
        {
            base.arrowFall();
            if (fly_ps != null)
            {
                // The flight particles stop 0.2 seconds later rather than at once, so the trail
                // carries into the fall.
                StartCoroutine(stopFlyPs());
            }
        }

        System.Collections.IEnumerator stopFlyPs()
        {
            yield return new WaitForSeconds(0.2f);
            if (fly_ps != null)
            {
                fly_ps.Stop();
            }
            yield break;
        }
    }
}
