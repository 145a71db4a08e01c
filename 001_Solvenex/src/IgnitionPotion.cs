/*
 * Makes the drinker leave damaging fire patches along the path it walks for the potion's duration.
 * Drinking attaches flame effects to both feet and starts the inherited countdown. Update then
 * drops a fire effect each time the owner has moved far enough since the last one, plays a
 * footstep sound while more than two seconds remain, and stops the foot particles in the last
 * second. StopEffect and OnDestroy destroy the foot effects.
 */
using UnityEngine;

namespace Solvenex {
    public class IgnitionPotion : Potion {
        public GameObject ignition_effect_prefab;

        public string ignition_foot_audio;
        HeroAnim owner_anim;

        GameObject ignition_effect_lfoot;
        GameObject ignition_effect_rfoot;
        int ignition_fire_damage = 15;

        Vector3 last_burn_p;

        /// <summary>
        /// Once StopEffect sets isOver, Update does no further work; toOver makes sure the foot
        /// particles are stopped only once.
        /// </summary>
        bool isOver;
        bool toOver;

        float foot_ignition_audio_timer;

        protected override void Awake() {
            base.Awake();
            isUsed = false;
            isOver = false;
            toOver = false;
        }

        protected override void DrinkPotion(int seed) {
            base.DrinkPotion(seed);
            isUsed = true;

            owner_anim = Owner.GetComponent<HeroAnim>();

            ignition_effect_lfoot = Instantiate(ignition_effect_prefab);
            ignition_effect_lfoot.transform.parent = Owner.transform.Find("noumenon/Lfoot");
            ignition_effect_lfoot.transform.localPosition = Vector3.zero;
            ignition_effect_rfoot = Instantiate(ignition_effect_prefab);
            ignition_effect_rfoot.transform.parent = Owner.transform.Find("noumenon/Rfoot");
            ignition_effect_rfoot.transform.localPosition = Vector3.zero;

            last_burn_p = Owner.transform.position;
            StartCoroutine(AchievementDelay());
        }

        /// <summary>
        /// Grants the achievement three seconds after drinking, only on the owning client and only
        /// if the owner still exists.
        /// </summary>
        System.Collections.IEnumerator AchievementDelay() {
            yield return new WaitForSeconds(3);
            if (Owner != null && Owner.IsOwner) {
                ddSystem.achievementMgr.GainAchievement(AchievementType.Incendiary);
            }
        }

        protected override void Update() {
            base.Update();
            if (!IsUsed || isOver) {
                return;
            }
            if (Owner == null) {
                return;
            }
            if (owner_anim.isMoving()) {
                Vector3 pos = Owner.transform.position;
                // The y step counts twice as heavily: dx = 0.6, dy = 0.5 gives sqrt(0.36 + 0.5) ≈
                // 0.93, which passes the 0.8 threshold, while dx = 0.6 alone would not.
                float d = Mathf.Pow((pos.x - last_burn_p.x)*(pos.x - last_burn_p.x) + (pos.y-last_burn_p.y)*(pos.y - last_burn_p.y)*2, 0.5f);
                if (d > 0.8f) {
                    GameObject effectObj = ddSystem.effectsMgr.getEffectByName("ignition_fire");
                    pos.y -= 0.02f;
                    effectObj.transform.position = pos;

                    DamageInfo damageInfo = effectObj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
                    // Each patch deals the fixed 15 plus the owner's attack as read at the moment
                    // it spawns.
                    damageInfo.damage = ignition_fire_damage + Owner.Attribute.Attack;
                    damageInfo.tag = "mDamage_collider";
                    damageInfo.attacker_team_type = Owner.MyTeamType;

                    float a = Mathf.Atan2(pos.y - last_burn_p.y, pos.x - last_burn_p.x) * Mathf.Rad2Deg;


                    // Folds the heading into -90..90 so that leftward and rightward movement give
                    // the same tilt: moving straight left gives 180, which becomes 0, and -135
                    // becomes 45.
                    if (a > 90) {
                        a = -180 + a;
                    } else if (a < -90) {
                        a = 180 + a;
                    }

                    effectObj.transform.rotation = Quaternion.Euler(new Vector3(0, 0, a));
                    // last_burn_p moves only when a patch is placed, so the distance builds up
                    // over several frames until it passes 0.8.
                    last_burn_p = pos;

                }
            }
            foot_ignition_audio_timer -= Time.deltaTime;
            // The countdown starts at zero, so the sound plays on the first used frame and then
            // every 1.9 seconds while the inherited timer shows more than 2 seconds left.
            if (foot_ignition_audio_timer < 0 && timer > 2) {
                foot_ignition_audio_timer = 1.9f;
                ddSystem.audioMgr.playSoundEffect(ignition_foot_audio);
            }
            // In the final second the foot particles are stopped rather than destroyed, so they
            // can fade out before StopEffect destroys the objects.
            if (timer <= 1 && !toOver) {
                toOver = true;
                if (null != ignition_effect_lfoot) {
                    var ps = ignition_effect_lfoot.GetComponentsInChildren<ParticleSystem>();
                    foreach (var p in ps) {
                        p.Stop();
                    }
                }

                if (null != ignition_effect_rfoot) {
                    var ps = ignition_effect_rfoot.GetComponentsInChildren<ParticleSystem>();
                    foreach (var p in ps) {
                        p.Stop();
                    }
                }

            }
        }

        protected override void StopEffect() {
            base.StopEffect();
            isOver = true;
            if (null != ignition_effect_lfoot) {
                Destroy(ignition_effect_lfoot);
            }
            if (null != ignition_effect_rfoot) {
                Destroy(ignition_effect_rfoot);
            }
        }

        protected override void OnDestroy() {
            base.OnDestroy();
            if (null != ignition_effect_lfoot) {
                Destroy(ignition_effect_lfoot);
            }
            if (null != ignition_effect_rfoot) {
                Destroy(ignition_effect_rfoot);
            }
        }
    }
}
