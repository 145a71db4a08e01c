/*
 * Flies a mortar shell along an arc to a target point. Start picks the target unless one was
 * supplied, builds a sine arc from the start height down to the ground, and shows a warning marker
 * at the target. Update moves the root straight toward the target and sets the body's height from
 * the distance left. The shell explodes and hides the warning when it is about two frames away.
 * ExtraObjGenerator or SetTargetPos must run before Start for their target to be used.
 */
using UnityEngine;

namespace Solvenex
{
    public class Anim_MortarBomb : FlyingObj
    {
        [System.NonSerialized]
        public Vector3 target_pos;

        public float start_height = 1.33f;

        private float start_dist;

        private float fly_height_factor = 0.2f;

        private float move_speed = 5f;

        private bool isBombed;

        private float A;

        private float K;

        private bool isInit;

        public GameObject bomb_warning_prefab;

        private GameObject bomb_warning_obj;

        protected override void Start()
        {
            base.Start();
            // Without a supplied target a random hero is picked, and if none is found the shell is
            // destroyed.
            if (!isInit)
            {
                Transform target = MyAI.getRandomTransformDiscovered(ddSystem.stageCtrl.cur_stage.hero_layer, transform, 30f);
                if (target != null)
                {
                    target_pos = target.position;
                }
                else
                {
                    Debug.LogWarning("mortar bomb can't find target");
                    transform.parent = null;
                    Destroy(gameObject);
                }
            }

            target_pos.y -= 0.15f;
            start_dist = MyMath.Distance(startPos, target_pos);
            Vector3 local_pos = noumenon.localPosition;
            local_pos.y = start_height;
            noumenon.localPosition = local_pos;

            // The arc is h = A·sin(π(K + travelled)/(K + start_dist)). K makes h equal
            // start_height at the start, h reaches 0 at the target, and the peak is A. For
            // start_dist 10: A = 3.33, K ≈ 1.5, and the peak comes after about 4.25 units.
            A = start_dist * fly_height_factor + start_height;
            float temp_value = Mathf.Asin(start_height / A) / Mathf.PI;
            K = temp_value * start_dist / (1 - temp_value);

            if (start_dist < 5f)
            {
                // Short throws slow down in proportion: start_dist 2 turns a speed of 5 into 2.
                move_speed -= move_speed * (5f - start_dist) / 5f;
            }

            bornBombWarning(target_pos);
        }

        protected override void Update()
        {
            base.Update();
            if (!isBombed)
            {
                // Movement is two-dimensional; the z of the difference is dropped.
                Vector2 move_dir = target_pos - transform.localPosition;
                move_dir = move_dir.normalized * move_speed * Time.deltaTime;
                transform.localPosition = transform.localPosition + (Vector3)move_dir;

                float move_dist = MyMath.Distance(target_pos, transform.localPosition);
                float now_height = A * Mathf.Sin(Mathf.PI * ((K + start_dist - move_dist) / (K + start_dist)));
                Vector3 local_pos = noumenon.localPosition;
                local_pos.y = now_height;
                noumenon.localPosition = local_pos;

                // The threshold is twice the distance covered in a smoothed frame, so the shell
                // stops before it can overshoot. At speed 5 and 60 fps it is about 0.17.
                if (move_dist < 2f * move_speed * Time.smoothDeltaTime)
                {
                    animator.CrossFade("explode", 0.1f);
                    isBombed = true;
                    if (null != bomb_warning_obj)
                    {
                        bomb_warning_obj.SetActive(false);
                    }
                    GameObject boom = ddSystem.effectsMgr.getEffectByName("SE_Boom");
                    Vector3 temp_pos = transform.position;
                    temp_pos.y -= 0.1f;
                    boom.transform.position = temp_pos;
                }
            }
        }

        public override void ExtraObjGenerator(Transform generator)
        {
            base.ExtraObjGenerator(generator);
            if (generator == null)
            {
                Debug.Log("mortarBomb obj generator is null");
                return;
            }
            Mortar tmp = generator.GetComponent<Mortar>();
            // Taking the target here sets isInit, so Start skips the random pick.
            target_pos = tmp.attack_target;
            isInit = true;
        }

        public void SetTargetPos(Vector3 t_p)
        {
            isInit = true;
            target_pos = t_p;
        }

        public void bornBombWarning(Vector3 pos)
        {
            // Each shell keeps at most one warning.
            if (bomb_warning_obj != null)
            {
                return;
            }
            bomb_warning_obj = Instantiate(bomb_warning_prefab);
            bomb_warning_obj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            bomb_warning_obj.transform.localPosition = pos;
            // "(Clone)" is removed from the instance name.
            bomb_warning_obj.transform.name = bomb_warning_obj.transform.name.Replace("(Clone)", "");
            bomb_warning_obj.GetComponent<Animator>().Play("default", 0, 0);
        }

        void OnDestroy()
        {
            if (bomb_warning_obj != null)
            {
                // The warning is unparented and destroyed along with the shell.
                bomb_warning_obj.transform.parent = null;
                Destroy(bomb_warning_obj);
            }
        }

        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("start_height", start_height);
            saveDict.SetAttribute("move_speed", move_speed);
            saveDict.SetAttribute("target_pos", target_pos);
            saveDict.SetAttribute("start_dist", start_dist);
            saveDict.SetAttribute("isBombed", isBombed);
            saveDict.SetAttribute("A", A);
            saveDict.SetAttribute("K", K);
            saveDict.SetAttribute("isInit", isInit);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("start_height", out start_height);
            saveDict.TryGetAttribute("move_speed", out move_speed);
            saveDict.TryGetAttribute("target_pos", out target_pos);
            saveDict.TryGetAttribute("start_dist", out start_dist);
            saveDict.TryGetAttribute("isBombed", out isBombed);
            saveDict.TryGetAttribute("A", out A);
            saveDict.TryGetAttribute("K", out K);
            saveDict.TryGetAttribute("isInit", out isInit);
        }
    }
}
