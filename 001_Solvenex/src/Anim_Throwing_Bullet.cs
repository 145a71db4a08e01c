/*
 * Moves a thrown bullet along a fixed parabola: the noumenon child rises from init_height under
 * gravity_a while the root travels along move_dir, or along flyDir when move_dir is zero. Movement
 * runs only in the born or flying animation states, and once the height reaches fallDown_height
 * outside a transition it switches to hit and stops moving for good. Attack hits also switch to
 * hit, and EvtExplode forwards to the optional onExplode callback.
 */
using UnityEngine;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
    public class Anim_Throwing_Bullet : FlyingObj
    {
        public float init_height = 1;
        public float y_speed_factor = 0.5f;
        public float gravity_a = 10;
        /// <summary>
        /// Not serialized, so it stays zero unless code sets it, as Anim_SlimeBall_Character does
        /// for its shards.
        /// </summary>
        [System.NonSerialized]
        public Vector2 move_dir = Vector2.zero;

        /// <summary>
        /// When set, Start plays the born clip, which Update moves the same way as flying.
        /// </summary>
        public bool isNeedBorn;//不需要 需要自己产生出来

        public System.Action onExplode;

        //单纯的抛物线 流程不更改
        // Use this for initialization

        float y_speed;
        public float fallDown_height = 0.3f;
        bool isHitGround;

        protected override void Start()
        {
            base.Start();
            // Launch speed follows horizontal speed, e.g. speed 2 and factor 0.5 give 1 upward;
            // with gravity 10 it peaks after 0.1 s, 0.05 above init_height.
            y_speed = y_speed_factor * Mathf.Abs(speed);
            Vector3 tmp_pos = this.noumenon.localPosition;
            tmp_pos.y = init_height;
            noumenon.localPosition = tmp_pos;

            if (isNeedBorn)
            {
                this.animator.Play("born");
            }
        }

        // Update is called once per frame
        protected override void Update()
        {
            base.Update();

            if (isHitGround)
                return;

            AnimatorStateInfo info = this.animator.GetCurrentAnimatorStateInfo(0);
            if (info.fullPathHash == Animator.StringToHash(("Base Layer.flying")) || info.fullPathHash == Animator.StringToHash(("Base Layer.born")))
            {
                //上升下降
                y_speed -= gravity_a * Time.deltaTime;
                Vector3 tmp_pos = noumenon.localPosition;
                tmp_pos.y += y_speed * Time.deltaTime;
                this.noumenon.localPosition = tmp_pos;
                // Landing is not checked while layer 0 is in a transition, so it is caught on a
                // later frame.
                if (tmp_pos.y <= fallDown_height && !animator.IsInTransition(0))//小炸弹降落为0.4   烟雾弹降落为0.3
                {
                    isHitGround = true;
                    animator.CrossFade("hit", 0.1f);
                }
                //前进
                Vector3 tmp_pos2 = this.transform.position;
                if (move_dir != Vector2.zero)
                {
                    tmp_pos2.x += this.move_dir.x * speed * Time.deltaTime;
                    tmp_pos2.y += this.move_dir.y * speed * Time.deltaTime;
                }
                else
                {
                    tmp_pos2.x += this.flyDir.x * speed * Time.deltaTime;
                    tmp_pos2.y += this.flyDir.y * speed * Time.deltaTime;
                }
                transform.position = tmp_pos2;
            }
        }

        protected override void attackCollided()
        {
            base.attackCollided();
            if (this.animator == null)
            {
                this.animator = GetComponent<Animator>();
            }
            animator.CrossFade("hit", 0.1f);
        }

        protected override void collideWall(DIR collide_dir)
        {
            base.collideWall(collide_dir);
            if (DIR.DOWN != collide_dir && !(move_dir.y >= 0) && DIR.UP != collide_dir && !(move_dir.y <= 0))
            {
                animator.CrossFade("hit", 0.1f);
            }
        }

        void EvtExplode()
        {
            // Does nothing when no callback is attached.
            if (this.onExplode != null)
            {
                this.onExplode();
            }
        }

        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            // Tuning values are saved along with the runtime state, so a restored bullet keeps any
            // changed height, factor or gravity.
            saveDict.SetAttribute("init_height", init_height);
            saveDict.SetAttribute("y_speed_factor", y_speed_factor);
            saveDict.SetAttribute("gravity_a", gravity_a);
            saveDict.SetAttribute("move_dir", (Vector3)move_dir);
            saveDict.SetAttribute("y_speed", y_speed);
            saveDict.SetAttribute("isHitGround", isHitGround);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("init_height", out init_height);
            saveDict.TryGetAttribute("y_speed_factor", out y_speed_factor);
            saveDict.TryGetAttribute("gravity_a", out gravity_a);
            Vector3 vec3;
            saveDict.TryGetAttribute("move_dir", out vec3);
            move_dir = vec3;
            saveDict.TryGetAttribute("y_speed", out y_speed);
            saveDict.TryGetAttribute("isHitGround", out isHitGround);
        }
    }
}
