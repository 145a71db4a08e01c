/*
 * Fires a crystal projectile that descends along a straight slanted line toward the target and
 * plays its hit animation on landing or on contact. Start attaches a damage-scaled debuff to the
 * noumenon/damageObject DamageInfo, raises the noumenon to born_height and builds speed_vec.
 * Update then applies speed_vec through aimFlying while the base layer is in born or flying:
 * ground travel moves the transform, and the z part lowers the noumenon. attackCollided also
 * widens the damage area for the hit.
 */
using System;
using UnityEngine;
using DrareRix;

namespace Solvenex
{
    public class Anim_MagicCrystal_Bullet : FlyingObj
    {
        [NonSerialized]
        public float born_height = 2.1f;
        public Debuff.DebuffType debuffType;
        public ParticleSystem fly_particleSystem;
        public ParticleSystem explode_partivleSystem;
        public Light lightCast;
        private float lightCast_height;
        private float lightCast_intensity = 3f;
        /// <summary>
        /// Height of the aim line at the target. With born 2.1, aim 0.5 and a target 8 away, tan is
        /// 1.6 / 8 = 0.2 and the end point is 2.1 / 0.2 = 10.5 away. The line therefore grounds
        /// past the target and crosses it at height 0.5.
        /// </summary>
        private float aim_height = 0.5f;
        /// <summary>
        /// Added to damage_width on every attackCollided call.
        /// </summary>
        private float expload_damage_width_add = 0.3f;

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
            DamageInfo d_info = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            // Level is damage / 5 + 1 in integer division, so damage 12 gives level 3; a null
            // result leaves any existing debuff_obj in place.
            Debuff.DebuffInfo debuffinfo = Debuff.DebuffInfo.GetDebuffInfoByType(debuffType, (d_info.damage / 5) + 1, -1, -1);
            if (debuffinfo != null)
            {
                d_info.debuff_obj = debuffinfo;
            }
            if (lightCast != null)
            {
                // aimFlying keeps the light's local y plus the noumenon's local y equal to this
                // starting sum.
                lightCast_height = lightCast.transform.localPosition.y + noumenon.localPosition.y;
            }
            Vector3 pos = noumenon.localPosition;
            pos.y = born_height;
            noumenon.localPosition = pos;
            float dis_to_aimpos = MyMath.Distance(transform.position, attack_pos);
            float angle_tan = Mathf.Atan2(born_height - aim_height, dis_to_aimpos);
            float dis_to_endupoint = born_height / Mathf.Tan(angle_tan);
            Vector3 end_up_pos = new Vector3(transform.position.x + (attack_pos.x - transform.position.x) * (dis_to_endupoint / dis_to_aimpos),
                transform.position.y + (attack_pos.y - transform.position.y) * (dis_to_endupoint / dis_to_aimpos), 0);
            // Height goes in z, so the normalized difference shares speed between ground travel
            // and descent.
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
                // Intensity grows linearly from 0 at born_height to 3 at height 0.
                lightCast.intensity = lightCast_intensity * (born_height - pos.y) / born_height;
                Vector3 lPos = lightCast.transform.localPosition;
                lPos.y = lightCast_height - pos.y;
                lightCast.transform.localPosition = lPos;
            }
            // Only the animation changes here; once hit is current, Update stops calling
            // aimFlying.
            if (pos.y <= 0.1f)
            {
                animator.Play("hit");
            }
        }

        protected override void attackCollided()
        {
            base.attackCollided();
            // Crossfade and widening need an animator; each call adds another 0.3 to damage_width.
            if (null != animator)
            {
                animator.CrossFade("hit", 0.1f);
                DamageInfo d_info = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
                d_info.damage_width += expload_damage_width_add;
            }
        }

        protected override void collideWall(DIR collide_dir)
        {
            base.collideWall(collide_dir);
            if (null != animator)
            {
                AnimatorStateInfo stateInfo_0 = animator.GetCurrentAnimatorStateInfo(0);
                // Leaves hit and fall alone so a repeated wall contact does not restart them.
                if (stateInfo_0.fullPathHash != Animator.StringToHash("Base Layer.hit") && stateInfo_0.fullPathHash != Animator.StringToHash("Base Layer.fall"))
                {
                    animator.CrossFade("hit", 0.1f);
                }
            }
        }
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            // born_height is stored under the same key that RestoreState reads back.
            saveDict.SetAttribute("born_height", born_height);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("born_height", out born_height);
        }
    }
} // namespace Solvenex
