/*
 * Drops a projectile along a straight slanted line from born_height to the ground, then spawns a
 * named explosion when it lands. Start raises the noumenon child to born_height and builds
 * speed_vec. The x and y parts of speed_vec move the transform, and its z part is spent as height
 * lost by the noumenon. Update advances this only while the base layer is in born or flying.
 * aimFlying switches to hit near the ground, and castEvilExplosion passes this projectile's damage
 * to the explosion.
 */
using System;
using UnityEngine;
using DrareRix;

namespace Solvenex
{
    public class Anim_DemonOrb_Bullet : FlyingObj
    {
        /// <summary>
        /// [NonSerialized] keeps Unity from storing an Inspector value, so 1.8 holds until
        /// RestoreState reads a saved one.
        /// </summary>
        [NonSerialized]
        public float born_height = 1.8f;
        public Debuff.DebuffType debuffType;
        public ParticleSystem fly_particleSystem;
        public ParticleSystem explode_partivleSystem;
        public Light lightCast;
        public string explosion_name;
        /// <summary>
        /// Light plus noumenon local height, taken before the raise; aimFlying keeps the light's
        /// local y plus the noumenon's local y equal to this sum.
        /// </summary>
        private float lightCast_height;
        /// <summary>
        /// Keeps its default of 0, as nothing in this class assigns it.
        /// </summary>
        private float aim_height;
        private float lightCast_intensity = 3f;
        protected override void Start()
        {
            base.Start();
            if (null != fly_particleSystem)
            {
                fly_particleSystem.gameObject.SetActive(true);
                fly_particleSystem.Clear();
                fly_particleSystem.Play();
            }
            if (null != explode_partivleSystem)
            {
                explode_partivleSystem.gameObject.SetActive(true);
                explode_partivleSystem.Clear();
            }
            if (lightCast != null)
            {
                lightCast_height = lightCast.transform.localPosition.y + noumenon.localPosition.y;
            }
            Vector3 pos = noumenon.localPosition;
            pos.y = born_height;
            noumenon.localPosition = pos;
            // Pulls the target x a tenth of the way back toward this object; from x 0 with a
            // target at 10, the aim becomes 9.
            attack_pos.x -= (attack_pos.x - transform.position.x) * 0.1f;
            float dis_to_aimpos = MyMath.Distance(transform.position, attack_pos);
            // With aim_height 0, tan(angle) is born_height / dis_to_aimpos, so dis_to_endupoint
            // equals dis_to_aimpos and end_up_pos falls on attack_pos.
            float angle_tan = Mathf.Atan2(born_height - aim_height, dis_to_aimpos);
            float dis_to_endupoint = born_height / Mathf.Tan(angle_tan);
            Vector3 end_up_pos = new Vector3(transform.position.x + (attack_pos.x - transform.position.x) * (dis_to_endupoint / dis_to_aimpos),
                transform.position.y + (attack_pos.y - transform.position.y) * (dis_to_endupoint / dis_to_aimpos), 0);
            // Height is carried in z, so the normalized difference splits speed between ground
            // travel and descent in the slope's ratio.
            Vector3 aim_start_pos = new Vector3(transform.position.x, transform.position.y, born_height);
            speed_vec = (end_up_pos - aim_start_pos).normalized * speed;
        }

        protected override void Update()
        {
            base.Update();
            AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
            if (stateInfo.fullPathHash == Animator.StringToHash("Base Layer.flying") || stateInfo.fullPathHash == Animator.StringToHash("Base Layer.born"))
            {
                aimFlying();
            }
        }

        private void aimFlying()
        {
            Vector3 _speed_vec = speed_vec * Time.deltaTime;
            Vector3 trans_pos = transform.position;
            trans_pos.x += _speed_vec.x;
            trans_pos.y += _speed_vec.y;
            transform.position = trans_pos;
            Vector3 pos = noumenon.localPosition;
            pos.y -= Mathf.Abs(_speed_vec.z);
            noumenon.localPosition = pos;
            if (lightCast != null)
            {
                // Intensity rises linearly from 0 at born_height to 3 at height 0; at 0.9 of 1.8
                // it is 1.5.
                lightCast.intensity = lightCast_intensity * (born_height - pos.y) / born_height;
                Vector3 lPos = lightCast.transform.localPosition;
                lPos.y = lightCast_height - pos.y;
                lightCast.transform.localPosition = lPos;
            }
            if (pos.y <= 0.1f)
            {
                animator.Play("hit");
                castEvilExplosion();
            }
        }

        private void castEvilExplosion()
        {
            // Both the pooled explosion and this object must have a noumenon/damageObject
            // DamageInfo; the blast takes this damage and tag and faces m_ent's direction.
            GameObject _explosion = ddSystem.effectsMgr.getEffectByName(explosion_name);
            _explosion.transform.position = transform.position;
            DamageInfo d_info = _explosion.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            DamageInfo pDamageInfo = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            d_info.damage = pDamageInfo.damage;
            d_info.tag = pDamageInfo.tag;
            _explosion.GetComponent<Entity>().changeDir(m_ent.getDir());
        }


        protected override void collideWall(DIR collide_dir)
        {
            base.collideWall(collide_dir);
            if (null != animator)
            {
                AnimatorStateInfo stateInfo_0 = animator.GetCurrentAnimatorStateInfo(0);
                // Skips the crossfade while already in hit or fall, so repeated wall contact does
                // not restart it.
                if (stateInfo_0.fullPathHash != Animator.StringToHash("Base Layer.hit") && stateInfo_0.fullPathHash != Animator.StringToHash("Base Layer.fall"))
                {
                    animator.CrossFade("hit", 0.1f);
                }
            }
        }

        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("born_height", born_height);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("born_height", out born_height);
        }
    }
}
