/*
 * Drops a poison glob from start_height onto a randomly chosen point, reaching it in fall_time
 * seconds. Start attaches a debuff of debuffType to the child DamageInfo, picks to_pos either
 * around the spider on one side or the other or in a cone ahead of it, and derives both speeds so
 * ground travel and descent finish together. While in the born or flying state, Update moves the
 * root toward to_pos and lowers the noumenon child, switching to hit below 0.2. Attack hits also
 * switch to hit, and blocking walls switch to fall.
 */
using UnityEngine;
using static Solvenex.Debuff;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
    public class Anim_SpiderPoisonBullet_DevilSpider : FlyingObj
    {
        public float start_height;
        public float fall_time = 1f;
        private Vector3 to_pos;

        private float fall_speed;//下落的高度速度
        private float move_speed;//移动的速度


        public Debuff.DebuffType debuffType;//想要的负面状态类型

        //需要计算随机的属性值
        public Vector2 center_offset;
        public float radius;
        public float degree;
        public bool isAroundSelf;

        // Use this for initialization
        protected override void Start()
        {
            base.Start();
            Vector3 tmp_pos = this.noumenon.localPosition;
            tmp_pos.y = this.start_height;
            this.noumenon.localPosition = tmp_pos;

            DamageInfo peDmg = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            // Debuff strength grows with damage by integer division, e.g. damage 23 gives 23/5 + 1
            // = 5; debuff_obj is left unset when the lookup returns null.
            DebuffInfo meltingInfo = DebuffInfo.GetDebuffInfoByType(this.debuffType, peDmg.damage / 5 + 1, -1, -1);
            if (meltingInfo != null)
            {
                peDmg.debuff_obj = meltingInfo;
            }
            //根据我能列出一个 目标落地点
            if (isAroundSelf)
            {
                Vector3 tmp_pos3 = transform.position;
                float tmp_ang2 = UnityEngine.Random.Range(-degree, degree);
                // A coin flip mirrors the angle to the other side, so the point lands left or
                // right within ±degree of horizontal.
                if (UnityEngine.Random.Range(0, 10) < 5)
                {
                    tmp_ang2 += 180;
                }
                // Distance is at least a third of radius, and the vertical spread is squeezed to
                // 20%, flattening the circle into an ellipse.
                float rad3 = UnityEngine.Random.Range(radius / 3, radius);
                tmp_pos3.x += Mathf.Cos(Mathf.Deg2Rad * tmp_ang2) * rad3;
                tmp_pos3.y += Mathf.Sin(Mathf.Deg2Rad * tmp_ang2) * rad3 * 0.2f;
                this.to_pos = tmp_pos3;
            }
            else
            {
                int dir = this.GetComponent<Entity>().getDir();
                Vector3 tmp_pos2 = transform.position;
                // The cone's center is pushed forward by center_offset.x in the facing direction;
                // an angle within ±degree and a distance from 0 to radius then pick the point
                // around it.
                tmp_pos2.x += dir * center_offset.x;
                tmp_pos2.y += center_offset.y;

                float tmp_ang = UnityEngine.Random.Range(-degree, degree);
                if (dir < 0)
                {
                    tmp_ang += 180;
                }
                tmp_ang = Mathf.Deg2Rad * tmp_ang;
                float rad = UnityEngine.Random.Range(0, radius);
                tmp_pos2.x += Mathf.Cos(tmp_ang) * rad;
                tmp_pos2.y += Mathf.Sin(tmp_ang) * rad;
                this.to_pos = tmp_pos2;
            }

            // e.g. target 3 units away, start_height 2, fall_time 1: 3 units/s sideways and 2
            // units/s down, both finishing after one second.
            move_speed = MyMath.Distance(this.to_pos, this.transform.position) / fall_time;
            fall_speed = this.start_height / fall_time;
        }

        // Update is called once per frame
        protected override void Update()
        {
            base.Update();
            AnimatorStateInfo info = this.animator.GetCurrentAnimatorStateInfo(0);
            if (info.fullPathHash == Animator.StringToHash(("Base Layer.flying")) || info.fullPathHash == Animator.StringToHash(("Base Layer.born")))
            {
                //上升下降
                Vector2 moveDir = this.to_pos - this.transform.position;//移动的方向
                // Normalizing keeps each step at move_speed × deltaTime whatever distance remains.
                moveDir = moveDir.normalized * move_speed * Time.deltaTime;

                Vector3 tmp_pos = this.transform.localPosition;
                tmp_pos.x += moveDir.x;
                tmp_pos.y += moveDir.y;
                this.transform.localPosition = tmp_pos;

                float fall_height = fall_speed * Time.deltaTime;
                Vector3 tmp_pos2 = noumenon.localPosition;
                tmp_pos2.y -= fall_height;
                this.noumenon.localPosition = tmp_pos2;
                // Below 0.2 local height the glob has landed and plays hit.
                if (tmp_pos2.y < 0.2)
                {
                    animator.Play("hit");
                }
            }
        }

        protected override void attackCollided()
        {
            base.attackCollided();
            if (null != this.animator)
            {
                animator.CrossFade("hit", 0.1f);
            }
        }

        protected override void collideWall(DIR collide_dir)
        {
            base.collideWall(collide_dir);
            if (null != this.animator)
            {
                // Side walls always count; top or bottom only when vertical speed moves into them,
                // otherwise isHit is cleared.
                if (collide_dir == DIR.LEFT || DIR.RIGHT == collide_dir ||
                        (DIR.UP == collide_dir && this.speed_vec.y > 0) ||
                        (DIR.DOWN == collide_dir && this.speed_vec.y < 0))
                {
                    animator.CrossFade("fall", 0.1f);
                }
                else
                {
                    isHit = false;
                }
            }
            else
            {
                isHit = false;
            }
        }

        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            // Saves the random target and the speeds Start derived from it.
            saveDict.SetAttribute("start_height", start_height);
            saveDict.SetAttribute("fall_speed", fall_speed);
            saveDict.SetAttribute("to_pos", to_pos);
            saveDict.SetAttribute("move_speed", move_speed);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("start_height", out start_height);
            saveDict.TryGetAttribute("fall_speed", out fall_speed);
            saveDict.TryGetAttribute("to_pos", out to_pos);
            saveDict.TryGetAttribute("move_speed", out move_speed);
        }
    }
}
