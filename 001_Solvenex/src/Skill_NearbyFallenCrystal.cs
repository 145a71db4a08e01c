/*
 * Spawns projectiles from holyArrow_prefab at random points around the spot where the owner stood
 * when the skill began, until duration runs out. InitExtraObj captures the owner's facing,
 * position and scaled damage once, so later movement by the owner has no effect. Update runs a
 * count-up timer for the lifetime and a count-down timer for the gaps between casts.
 * OnEventCastCrystal instantiates each projectile locally and copies the damage, tag and team onto
 * its damage object. Before every draw the random generator is seeded from m_seed, which is then
 * incremented. Each cast's positions therefore depend only on the seed and the cast count.
 */
using JoyBravers.Connect;
using DrareRix;
using UnityEngine;
using Photon.Pun;

namespace Solvenex
{
    public class Skill_NearbyFallenCrystal : ExtraObjInNet
    {
        public float duration;

        public float atk_damage_factor;

        public GameObject holyArrow_prefab;

        /// <summary>
        /// Offset rectangle from the owner's position used when the owner faces right. A
        /// left-facing owner uses a different x range, built in Update.
        /// </summary>
        public Vector2 lb_corner;

        public Vector2 rt_corner;

        /// <summary>
        /// Counts up towards duration.
        /// </summary>
        private float duration_timer;

        /// <summary>
        /// Counts down to the next cast.
        /// </summary>
        private float cast_timer;

        private int atk_damage;

        private bool isOver;

        private Vector3 skill_hero_pos;

        private int hero_dir;

        protected override void Start()
        {
            base.Start();
        }

        protected override void InitExtraObj()
        {
            base.InitExtraObj();
            // The first projectile appears 0.2 s after initialization.
            cast_timer = 0.2f;
            Creature component = owner_net.GetComponent<Creature>();
            hero_dir = component.getDir();
            // For example, attack 100 with factor 1.5 gives 150; the cast to int truncates any
            // fraction.
            atk_damage = (int)((float)component.propertiesInspector.attack * atk_damage_factor);
            // The spawn centre stays fixed at this snapshot, even if the owner moves later.
            skill_hero_pos = owner_net.transform.position;
        }

        protected override void Update()
        {
            base.Update();
            if (!IsInitOver)
            {
                return;
            }

            // Casting stops once the skill is over or the owner object is gone.
            if ((!isOver) && !(owner_net == null))
            {
                duration_timer += Time.deltaTime;
                if (duration_timer > duration)
                {
                    isOver = true;
                    destroy_timer = 1f;
                }

                // The cast check still runs in the frame where isOver is set, so one last
                // projectile can appear in that frame.
                cast_timer -= Time.deltaTime;
                if (cast_timer < 0f)
                {
                    // Seeding here and bumping m_seed keeps each cast's draws independent of any
                    // other use of Random.
                    UnityEngine.Random.InitState(m_seed);
                    m_seed++;
                    // Each later gap is 0.3 to 0.8 s.
                    cast_timer = UnityEngine.Random.Range(0.3f, 0.8f);
                    Vector3 crystalPos = skill_hero_pos;
                    if (hero_dir > 0)
                    {
                        crystalPos.x += UnityEngine.Random.Range(lb_corner.x, rt_corner.x);
                        crystalPos.y += UnityEngine.Random.Range(lb_corner.y, rt_corner.y);
                    }
                    else
                    {
                        // For example, with lb (-1, 0) and rt (4, 2), a right-facing owner gets an
                        // x offset of -1 to 4 and a left-facing one -4 to -1. The y range is the
                        // same for both.
                        crystalPos.x += UnityEngine.Random.Range(0f - rt_corner.x, lb_corner.x);
                        crystalPos.y += UnityEngine.Random.Range(lb_corner.y, rt_corner.y);
                    }

                    // Each projectile faces away from the cast spot horizontally. A point exactly
                    // level with it gets -1.
                    if (crystalPos.x > skill_hero_pos.x)
                    {
                        OnEventCastCrystal(crystalPos, 1);
                    }
                    else
                    {
                        OnEventCastCrystal(crystalPos, -1);
                    }
                }
            }
        }

        private void OnEventCastCrystal(Vector3 born_pos, int dir)
        {
            // Plain Instantiate, so the projectile exists only on the client that runs this
            // Update.
            GameObject crystal = Instantiate(holyArrow_prefab);
            crystal.transform.position = born_pos;
            crystal.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            crystal.GetComponent<Entity>().changeDir(dir);
            DamageInfo componentInChildren = crystal.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            componentInChildren.damage = atk_damage;
            // The projectile inherits the tag of this skill's own damage object, so its hits are
            // classed the same way.
            componentInChildren.tag = transform.Find("noumenon/damageObject").tag;
            componentInChildren.attacker_team_type = team_type;
        }

        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("duration", duration);
            saveDict.SetAttribute("atk_damage_factor", atk_damage_factor);
            saveDict.SetAttribute("duration_timer", duration_timer);
            saveDict.SetAttribute("cast_timer", cast_timer);
            saveDict.SetAttribute("atk_damage", atk_damage);
            saveDict.SetAttribute("isOver", isOver);
            saveDict.SetAttribute("skill_hero_pos", skill_hero_pos);
            saveDict.SetAttribute("hero_dir", hero_dir);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("duration", out duration);
            saveDict.TryGetAttribute("atk_damage_factor", out atk_damage_factor);
            saveDict.TryGetAttribute("duration_timer", out duration_timer);
            saveDict.TryGetAttribute("cast_timer", out cast_timer);
            saveDict.TryGetAttribute("atk_damage", out atk_damage);
            saveDict.TryGetAttribute("isOver", out isOver);
            saveDict.TryGetAttribute("skill_hero_pos", ref skill_hero_pos);
            saveDict.TryGetAttribute("hero_dir", out hero_dir);
        }
    }
}
