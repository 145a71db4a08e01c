/*
 * A skill object drops cast_count summoned hazards at jittered intervals. Each lands near the spot
 * and facing the owner had when the skill began, and carries damage scaled from the owner's attack
 * plus poison, after which the skill ends. InitExtraObj captures damage, position and direction;
 * Update counts casts; OnEventCastRockFall builds each hazard; SetSaveState/RestoreState persist
 * the counters.
 */
using UnityEngine;
using DrareRix;
using static Solvenex.Debuff;

namespace Solvenex
{
    public class Skill_ManureSummon : ExtraObjInNet
    {
        /// <summary>
        /// Stored as a float; Update compares cast_counter against it.
        /// </summary>
        public float cast_count;
        float cast_counter;
        public float atk_damage_factor;
        public float cast_interval;
        float cast_timer;
        public Vector3 cast_offset;
        public float cast_range;
        public GameObject summon_prefab;
        int atk_damage;
        bool isOver = false;
        Vector3 raw_born_pos;
        int born_dir;


        protected override void InitExtraObj()
        {
            base.InitExtraObj();

            // The first drop comes after one full cast_interval.
            cast_timer = cast_interval;
            Creature cr = owner_net.GetComponent<Creature>();
            // Damage is truncated to an integer: attack 45 with factor 1.5 gives 67.
            atk_damage = (int)(cr.propertiesInspector.attack * atk_damage_factor);

            raw_born_pos = owner_net.transform.position;
            born_dir = getDir();
        }

        protected override void Update()
        {
            base.Update();
            if (!IsInitOver) return;
            if (isOver) return;

            // The check runs before the timer, so the skill finishes on the frame after the last
            // drop and is destroyed 1 s later.
            if (cast_counter >= cast_count)
            {
                isOver = true;
                destroy_timer = 1.0f;
            }

            cast_timer -= Time.deltaTime;
            if (cast_timer < 0)
            {
                // Each drop reseeds Random from m_seed and then advances it, so every interval and
                // offset follows from the seed sequence.
                Random.InitState(m_seed);
                m_seed++;

                // Jitter of ±20%: cast_interval 2 gives 1.6–2.4 s.
                cast_timer = Random.Range(0.8f, 1.2f) * cast_interval;

                Vector3 born_pos = raw_born_pos;
                // Multiplying by born_dir mirrors cast_offset to the facing captured at start.
                born_pos += born_dir * cast_offset;
                // Each random component lies in [0, 1], so the scatter points into the positive x,
                // y and z directions, cast_range units long.
                born_pos += cast_range * new Vector3(Random.value, Random.value, Random.value).normalized;
                cast_counter++;
                OnEventCastRockFall(born_pos, born_dir);
            }
        }

        void OnEventCastRockFall(Vector3 pos, int dir)
        {
            // 让同一 x 的物体显示在最前
            pos.y -= 0.01f;
            GameObject summoned = Instantiate(summon_prefab);
            summoned.transform.position = pos;
            summoned.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            summoned.GetComponent<Entity>().changeDir(dir);

            DamageInfo dm = summoned.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            dm.damage = atk_damage;
            dm.attacker_team_type = team_type;
            // Poison strength uses integer division, so 67 damage gives 13; the second argument is
            // 2.
            DebuffInfo dbInfo = DebuffInfo.GetDebuffInfoByType(DebuffType.Poisoned, atk_damage / 5, 2);
            dm.debuff_obj = dbInfo;
            if(damageSourceInfo != null)
            {
                dm.creature = damageSourceInfo.owner;
            }

            // The hazard starts acting only once triggerTrap is called.
            HugeAxeTrap ht = summoned.GetComponent<HugeAxeTrap>();
            ht.triggerTrap();
        }

        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);

            saveDict.SetAttribute("cast_count", cast_count);
            saveDict.SetAttribute("atk_damage_factor", atk_damage_factor);
            saveDict.SetAttribute("cast_interval", cast_interval);
            saveDict.SetAttribute("cast_offset", cast_offset);
            saveDict.SetAttribute("cast_range", cast_range);
            saveDict.SetAttribute("cast_counter", cast_counter);
            saveDict.SetAttribute("cast_timer", cast_timer);
            saveDict.SetAttribute("atk_damage", atk_damage);
            saveDict.SetAttribute("isOver", isOver);
            saveDict.SetAttribute("raw_born_pos", raw_born_pos);
            saveDict.SetAttribute("born_dir", born_dir);
        }
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);

            saveDict.TryGetAttribute("cast_count", out cast_count);
            saveDict.TryGetAttribute("atk_damage_factor", out atk_damage_factor);
            saveDict.TryGetAttribute("cast_interval", out cast_interval);
            saveDict.TryGetAttribute("cast_offset", ref cast_offset);
            saveDict.TryGetAttribute("cast_range", out cast_range);
            saveDict.TryGetAttribute("cast_counter", out cast_counter);
            saveDict.TryGetAttribute("cast_timer", out cast_timer);
            saveDict.TryGetAttribute("atk_damage", out atk_damage);
            saveDict.TryGetAttribute("isOver", out isOver);
            saveDict.TryGetAttribute("raw_born_pos", ref raw_born_pos);
            saveDict.TryGetAttribute("born_dir", out born_dir);
        }
    }
}
