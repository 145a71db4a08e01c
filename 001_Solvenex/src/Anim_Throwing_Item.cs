/*
 * Throws an item in an arc and turns it into either a bomb or a random drop. This happens on
 * landing, on hitting a target, or on some side walls. Start sets the starting height and upward
 * speed. While the base layer is in born or flying, Update applies gravity to the noumenon's
 * height and moves the transform along move_dir or flyDir. GeneratePresent runs at most once per
 * object: it hides the listed objects, reseeds UnityEngine.Random with seed, then picks
 * BornBombing with bombRate percent chance, or BornSomething otherwise. With isBornDirectly, that
 * choice happens in Start and the object destroys itself.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using DrareRix;
using InControl;

namespace Solvenex
{
    public class Anim_Throwing_Item : FlyingObj
    {
        public float init_height = 1f;
        public float y_speed_factor = 0.5f;
        public float gravity_a = 10f;
        public float fallDown_height = 0.3f;
        /// <summary>
        /// Percent chance of a bomb; 70 means rolls 0 to 69 make one.
        /// </summary>
        [Range(0, 100)]
        public int bombRate = 70;
        [Range(0, 100)]
        public int supplyRate = 50;
        public GameObject[] hitGroundHideObj;
        public GameObject bomb;
        public bool isNeedBorn;
        public bool isBornDirectly;
        public bool isNeedMove = true;
        [NonSerialized]
        public Vector2 move_dir = Vector2.zero;
        private float y_speed;
        private bool isHitGround;
        /// <summary>
        /// Set by the first GeneratePresent, so later calls from landing, hits or walls return at
        /// once.
        /// </summary>
        private bool _is_generated;

        protected override void Start()
        {
            base.Start();
            _is_generated = false;
            // Speed 6 with factor 0.5 gives 3 upward; gravity 10 stops that after 0.3 s, 0.45
            // above init_height.
            y_speed = y_speed_factor * Mathf.Abs(speed);
            Vector3 pos = noumenon.localPosition;
            pos.y = init_height;
            noumenon.localPosition = pos;
            if (isNeedBorn)
            {
                animator.Play("born");
            }
            if (isBornDirectly)
            {
                GeneratePresent();
            }
        }


        protected override void Update()
        {
            base.Update();
            // Direct births were handled in Start, and landed items stop all motion.
            if (isBornDirectly) return;
            if (isHitGround) return;
            AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
            if (stateInfo.fullPathHash == Animator.StringToHash("Base Layer.flying") || stateInfo.fullPathHash == Animator.StringToHash("Base Layer.born"))
            {
                y_speed -= gravity_a * Time.deltaTime;
                Vector3 pos = noumenon.localPosition;
                pos.y += y_speed * Time.deltaTime;
                noumenon.localPosition = pos;
                // Landing waits for any animator transition to end, so the height can sink below
                // fallDown_height for some frames first.
                if (pos.y <= fallDown_height && !animator.IsInTransition(0))
                {
                    isHitGround = true;
                    animator.CrossFade("hit", 0.1f);
                    GeneratePresent();
                }
                // Ground movement still applies in the frame that lands.
                Vector3 trans_pos = transform.position;
                if (isNeedMove)
                {
                    if (move_dir != Vector2.zero)
                    {
                        trans_pos.x += move_dir.x * speed * Time.deltaTime;
                        trans_pos.y += move_dir.y * speed * Time.deltaTime;
                    }
                    else
                    {
                        trans_pos.x += flyDir.x * speed * Time.deltaTime;
                        trans_pos.y += flyDir.y * speed * Time.deltaTime;
                    }
                }
                transform.position = trans_pos;
            }

        }

        private void GeneratePresent()
        {
            if (_is_generated) return;
            foreach (GameObject go in hitGroundHideObj)
            {
                if (go != null) go.SetActive(false);
            }
            Vector3 generate_pos = noumenon.position;
            generate_pos.y -= 0.2f;
            // Reseeding the shared UnityEngine.Random makes this roll and BornSomething's roll
            // repeat for the same seed.
            UnityEngine.Random.InitState(seed);
            if (UnityEngine.Random.Range(0, 100) < bombRate)
            {
                BornBombing(generate_pos);
            }
            else
            {
                BornSomething(generate_pos);
            }
            _is_generated = true;
            // Detaching takes effect at once, while Destroy only completes at the end of the
            // frame.
            if (isBornDirectly)
            {
                transform.parent = null;
                Destroy(gameObject);
            }
        }

        private void BornSomething(Vector3 pos)
        {
            // Rolls 0 to 24 give a boomerang, 25 to 49 a dagger and 50 to 74 two apples. Rolls 75
            // to 92 give six magic items, three values each. Rolls 93 to 96 give a summon skull
            // and 97 to 99 weird blood.
            int some = UnityEngine.Random.Range(0, 100);
            if (some < 25)
            {
                DDSystem.Instance.itemDropSys.props_dropSys.GetActivePropsByType(pos, Props.ActiveCategory.Boomerang);
            }
            else if (some < 50)
            {
                DDSystem.Instance.itemDropSys.props_dropSys.GetActivePropsByType(pos, Props.ActiveCategory.Dagger);
            }
            else if (some < 75)
            {
                DDSystem.Instance.itemDropSys.supply_dropSys.GetSupplyApple(pos);
                DDSystem.Instance.itemDropSys.supply_dropSys.GetSupplyApple(pos);
            }
            else
            {
                if (some < 78)
                {
                    DDSystem.Instance.itemDropSys.props_dropSys.GetActivePropsByType(pos, Props.ActiveCategory.MagicOrb);
                }
                else if (some < 81)
                {
                    DDSystem.Instance.itemDropSys.props_dropSys.GetActivePropsByType(pos, Props.ActiveCategory.MagicPendantTypeA);
                }
                else if (some < 84)
                {
                    DDSystem.Instance.itemDropSys.props_dropSys.GetActivePropsByType(pos, Props.ActiveCategory.MagicPendantTypeB);
                }
                else if (some < 87)
                {
                    DDSystem.Instance.itemDropSys.props_dropSys.GetActivePropsByType(pos, Props.ActiveCategory.ScareCrowDoll);
                }
                else if (some < 90)
                {
                    DDSystem.Instance.itemDropSys.props_dropSys.GetActivePropsByType(pos, Props.ActiveCategory.SlimeBomb);
                }
                else if (some < 93)
                {
                    DDSystem.Instance.itemDropSys.props_dropSys.GetActivePropsByType(pos, Props.ActiveCategory.SpellBook);
                }
                else if (some < 97)
                {
                    DDSystem.Instance.itemDropSys.props_dropSys.GetActivePropsByType(pos, Props.ActiveCategory.SummonSkull);
                }
                else
                {
                    DDSystem.Instance.itemDropSys.props_dropSys.GetActivePropsByType(pos, Props.ActiveCategory.WeirdBlood);
                }
            }
        }


        private void BornBombing(Vector3 pos)
        {
            GameObject go = UnityEngine.Object.Instantiate(bomb);
            go.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            go.transform.localPosition = pos;
            // Faces right when flyDir.x is positive and left otherwise, including 0.
            go.GetComponent<Entity>().changeDir(flyDir.x > 0 ? 1 : -1);
        }

        protected override void attackCollided()
        {
            base.attackCollided();
            // Looks up the Animator if none is set yet, so the crossfade has one to use.
            if (animator == null)
            {
                animator = GetComponent<Animator>();
            }
            animator.CrossFade("hit", 0.1f);
            GeneratePresent();
        }

        protected override void collideWall(DIR collide_dir)
        {
            base.collideWall(collide_dir);
            // The negated pair is true whenever move_dir.y is not zero. Only side walls, met with
            // some vertical movement, trigger the present; move_dir (1, 0) meeting a side wall
            // does not.
            if (collide_dir != DIR.DOWN && collide_dir != DIR.UP && (!(move_dir.y >= 0) || !(move_dir.y <= 0)))
            {
                animator.CrossFade("hit", 0.1f);
                GeneratePresent();
            }
        }


        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            // The Vector2 is widened to Vector3 for storage; RestoreState narrows it back,
            // dropping z.
            saveDict.SetAttribute("move_dir", (Vector3)move_dir);
            saveDict.SetAttribute("y_speed", y_speed);
            saveDict.SetAttribute("isHitGround", isHitGround);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            Vector3 saved_move_dir = Vector3.zero;
            saveDict.TryGetAttribute("move_dir", out saved_move_dir);
            move_dir = saved_move_dir;
            saveDict.TryGetAttribute("y_speed", out y_speed);
            saveDict.TryGetAttribute("isHitGround", out isHitGround);
        }
    }
}
