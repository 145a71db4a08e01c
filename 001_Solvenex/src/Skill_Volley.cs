/*
 * A networked skill that rains falling arrows onto an elliptical area in front of the object.
 * InitExtraObj seeds Random with m_seed, precomputes up to arrow_num landing points, sets a
 * 0.5-second first delay and fixes the per-arrow damage from the owner's attack. After IsInitOver,
 * each time cast_timer runs out, Update reseeds, increments m_seed, picks a short random next
 * delay and spawns the arrow for the first point in the list. When the list is empty, isOver stops
 * casting and destroy_timer is set to 1 second. The save state holds the settings, timer, flag and
 * damage, but not the list of points.
 */
using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class Skill_Volley : ExtraObjInNet
    {
        public GameObject fall_arrow_prefab;

        /// <summary>
        /// Compared against the list count, so a fractional value rounds up in effect. Example: 4.5
        /// stops at 5 points.
        /// </summary>
        public float arrow_num;
        /// <summary>
        /// Minimum distance between any two landing points, enforced in setupArrowPosList.
        /// </summary>
        private float arrow_min_dist = 0.4f;
        public float center_x;
        public float radius;
        public float damage_factor;

        List<Vector3> arrow_pos_list;

        float cast_timer;

        bool isOver;

        private int atk_damage;

        protected override void Start()
        {
            base.Start();
        }

        protected override void InitExtraObj()
        {
            base.InitExtraObj();
            // Seeding just before the point search makes the points depend only on m_seed and the
            // configured values.
            Random.InitState(m_seed);
            setupArrowPosList();
            cast_timer = 0.5f;
            atk_damage = (int)(this.owner_net.GetComponent<Creature>().propertiesInspector.attack * damage_factor);
        }

        protected override void Update()
        {
            base.Update();
            if (!IsInitOver)
            {
                return;
            }
            if (isOver)
            {
                return;
            }
            cast_timer -= Time.deltaTime;
            if (cast_timer < 0)
            {
                // Reseeding with a seed that increases on each cast makes the delay sequence
                // repeat for the same starting seed.
                Random.InitState(m_seed);
                m_seed++;
                cast_timer = Random.Range(0.01f, 0.1f);
                // Covers a list that was empty from the start, for example when every candidate
                // point was rejected.
                if (arrow_pos_list.Count == 0)
                {
                    isOver = true;
                    // The remaining second lets the arrows that have already spawned play out
                    // before destruction.
                    destroy_timer = 1.0f;
                    return;
                }
                Vector3 pos = arrow_pos_list[0];

                OnEventCastArrow(pos);

                arrow_pos_list.Remove(pos);
                if (arrow_pos_list.Count == 0)
                {
                    isOver = true;
                    destroy_timer = 1.0f;
                    return;
                }
            }
        }

        void OnEventCastArrow(Vector3 pos)
        {
            // The arrow is instantiated directly and placed on the stage's temporary-object layer.
            GameObject temp = Instantiate(fall_arrow_prefab);
            temp.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            temp.transform.position = pos;
            Entity temp_entity = temp.GetComponent<Entity>();
            temp_entity.changeDir(this.getDir());
            DamageInfo temp_dinfo = temp.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            // The arrow copies this skill's damage tag, team and fixed damage, so its hits count
            // like the skill's own.
            temp_dinfo.tag = this.damageInfo.tag;
            temp_dinfo.damage = (int)(atk_damage);
            temp_dinfo.attacker_team_type = this.team_type;
        }

        private void setupArrowPosList()
        {
            arrow_pos_list = new List<Vector3>();
            int dir = getDir();
            int pos_x_dir = 1;
            int temp = Random.Range(0, 2);
            if (temp == 0)
            {
                pos_x_dir = -1;
            }
            //尝试寻址50次，如果失败则则终止
            int count = 0;
            Vector3 circle_center_pos = this.transform.position;
            // The ellipse centre is shifted by center_x in the facing direction.
            circle_center_pos.x += center_x * dir;
            do
            {
                Vector2 dist = Random.insideUnitCircle;
                dist *= radius;
                // Halving y turns the circle into an ellipse. Example: radius 2 gives points up to
                // 2 across and 1 up or down.
                dist.y *= 0.5f;
                Vector3 _pos = circle_center_pos + (Vector3)dist;
                bool isFindOk = true;
                // Points more than 0.5 above the stage's up_ground_y are rejected.
                if (_pos.y > ddSystem.stageCtrl.cur_stage.up_ground_y + 0.5f)
                {
                    isFindOk = false;
                }
                else
                {
                    foreach (var item in arrow_pos_list)
                    {
                        float dist_value = MyMath.Distance(_pos, item);
                        if (dist_value < arrow_min_dist)
                        {
                            isFindOk = false;
                            break;
                        }
                    }
                }

                if (isFindOk)
                {
                    pos_x_dir *= -1;
                    arrow_pos_list.Add(_pos);
                    if (arrow_pos_list.Count >= arrow_num)
                    {
                        break;
                    }
                }
                count++;
            } while (count <= 50);
        }

        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("arrow_num", this.arrow_num);
            saveDict.SetAttribute("center_x", this.center_x);
            saveDict.SetAttribute("radius", this.radius);
            saveDict.SetAttribute("damage_factor", this.damage_factor);
            saveDict.SetAttribute("arrow_min_dist", this.arrow_min_dist);
            saveDict.SetAttribute("cast_timer", this.cast_timer);
            saveDict.SetAttribute("isOver", this.isOver);
            saveDict.SetAttribute("atk_damage", this.atk_damage);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("arrow_num",out arrow_num);
            saveDict.TryGetAttribute("center_x", out center_x);
            saveDict.TryGetAttribute("radius", out radius);
            saveDict.TryGetAttribute("damage_factor", out damage_factor);
            saveDict.TryGetAttribute("arrow_min_dist", out arrow_min_dist);
            saveDict.TryGetAttribute("cast_timer", out cast_timer);
            saveDict.TryGetAttribute("isOver", out isOver);
            saveDict.TryGetAttribute("atk_damage", out atk_damage);
        }
    }
}
