/*
 * Throws a bait that arcs through the air and then spawns a shark bite object at its spot. Start
 * lifts the noumenon child to init_height and derives the launch speed from speed; Update applies
 * gravity to the height and moves the root along move_dir, which defaults to the facing direction.
 * After over_timer seconds FlyOver instantiates shark_obj_prefab once, scaling its damage by
 * damage_factor and linking it back to this entity. Side walls turn the horizontal direction away
 * and cut speed by 30%.
 */
using UnityEngine;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
    public class Anim_SharkBait : FlyingObj
    {
        public float init_height = 1;
        public float y_speed_factor = 0.5f;
        public float gravity_a = 10;
        public float over_timer = 0.3f;//空中抛出存在的时间

        public float damage_factor;//我咬你的伤害是诱饵的多少

        [System.NonSerialized]
        public Vector2 move_dir = Vector2.zero;

        public GameObject shark_obj_prefab;

        float y_speed;

        bool isOver;
        // Use this for initialization
        protected override void Start()
        {
            base.Start();
            // Launch speed follows horizontal speed, e.g. speed -4 and factor 0.5 give an upward
            // speed of 2.
            y_speed = y_speed_factor * Mathf.Abs(speed);
            Vector3 tmp_pos = this.noumenon.localPosition;
            tmp_pos.y = init_height;
            noumenon.localPosition = tmp_pos;
            // A caller may set move_dir before Start; zero means the entity's facing direction
            // with no vertical part.
            if (move_dir == Vector2.zero)
            {
                move_dir = new Vector2(m_ent.getDir(), 0);
            }
        }

        // Update is called once per frame
        protected override void Update()
        {
            base.Update();

            y_speed -= gravity_a * Time.deltaTime;
            Vector3 tmp_pos = this.noumenon.localPosition;
            tmp_pos.y += y_speed * Time.deltaTime;
            this.noumenon.localPosition = tmp_pos;

            //前进
            Vector3 tmp_pos2 = this.transform.position;
            tmp_pos2.x += this.move_dir.x * speed * Time.deltaTime;
            tmp_pos2.y += this.move_dir.y * speed * Time.deltaTime;
            this.transform.position = tmp_pos2;

            // Motion continues after isOver; only the countdown stops, so FlyOver runs a single
            // time.
            if (isOver)
                return;
            over_timer -= Time.deltaTime;
            if (over_timer < 0)
            {
                isOver = true;
                FlyOver();
            }
        }

        void FlyOver()
        {
            GameObject tmp_obj = GameObject.Instantiate(this.shark_obj_prefab);
            tmp_obj.transform.position = transform.position;
            tmp_obj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            // Scales the bait's damage for the bite, e.g. 40 with damage_factor 1.5 gives 60,
            // truncated to int.
            tmp_obj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>().damage = (int)(transform.Find("noumenon/damageObject").GetComponent<DamageInfo>().damage * this.damage_factor);
            tmp_obj.GetComponent<SharkBiteObj>().bait_obj = this.m_ent;
        }

        protected override void collideWall(DIR collide_dir)
        {
            base.collideWall(collide_dir);
            // The left wall bounces only while moving left; the right wall always forces leftward
            // motion and always cuts speed.
            if (collide_dir == DIR.LEFT && move_dir.x < 0)
            {
                move_dir.x = Mathf.Abs(move_dir.x);
                speed *= 0.7f;
            }
            else if (DIR.RIGHT == collide_dir)
            {
                move_dir.x = -Mathf.Abs(move_dir.x);
                speed *= 0.7f;
            }
        }

        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("isOver", isOver);
            saveDict.SetAttribute("speed", speed);
            saveDict.SetAttribute("over_timer", this.over_timer);
            // The Vector2 is widened to Vector3 for saving and narrowed back on restore.
            saveDict.SetAttribute("move_dir", (Vector3)move_dir);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("isOver", out isOver);
            saveDict.TryGetAttribute("speed", out speed);
            saveDict.TryGetAttribute("over_timer", out over_timer);
            Vector3 vec3;
            saveDict.TryGetAttribute("move_dir", out vec3);
            move_dir = vec3;
        }
    }
}
