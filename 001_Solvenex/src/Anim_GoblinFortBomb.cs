/*
 * Lobs a bomb along a sine arc, but only once a target arrives through attack_pos, and marks the
 * landing spot with a warning object. Update waits while attack_pos is zero, then copies it to
 * target_pos, sets isInit and runs Init, which works out the arc and spawns the warning. On
 * arrival the bomb cross-fades to explode, hides the warning and places the boom effect just below
 * itself. OnDestroy removes the warning along with the bomb.
 */
using UnityEngine;
using DrareRix;

namespace Solvenex
{
    public class Anim_GoblinFortBomb : FlyingObj
    {
        [System.NonSerialized]
        public Vector3 target_pos;

        public GameObject bomb_warning_prefab;
        GameObject bomb_warning_obj;
        public float start_height = 1.33f;
        float fly_height_factor = 0.2f;

        float move_speed = 5;

        float start_dist;
        bool isBombed;
        float A, K;
        /// <summary>
        /// True once the arc is set up; it is saved, so a restored bomb does not wait for
        /// attack_pos again.
        /// </summary>
        bool isInit;
        protected override void Start()
        {
            base.Start();
            // Vector3.zero means no target yet, so a target exactly at the origin is never used.
            // Start copies the target without setting isInit, so setup still waits for Update.
            if (!isInit && attack_pos != Vector3.zero)
            {
                target_pos = attack_pos;
            }
        }

        void Init()
        {
            // Init does nothing unless isInit is already set, so the caller must set the flag
            // first, as Update does.
            if (!isInit)
            {
                return;
            }
            target_pos.y -= 0.15f;
            start_dist = MyMath.Distance(startPos, target_pos);

            Vector3 temp_noumenon = noumenon.localPosition;
            temp_noumenon.y = start_height;
            noumenon.localPosition = temp_noumenon;
            // The sine in Update starts at start_height and reaches zero at target_pos; with the
            // default start_height 1.33 and d = 10, A = 3.33.
            A = start_dist * fly_height_factor + start_height;
            float angle = Mathf.Asin(start_height / A) / Mathf.PI;
            K = angle * start_dist / (1 - angle);
            if (start_dist < 5)
            {
                // Throws shorter than 5 units use move_speed * d / 5, so d = 3 gives 3.
                move_speed -= move_speed * (5 - start_dist) / 5;
            }
            bornBombWarning(target_pos);
        }


        protected override void Update()
        {
            base.Update();
            if (!isInit)
            {
                if (attack_pos != Vector3.zero)
                {
                    target_pos = attack_pos;
                    isInit = true;
                    Init();
                }
                else
                {
                    return;
                }
            }
            if (!isBombed)
            {

                // Casting to Vector2 drops z, so the bomb moves only in x and y.
                Vector2 dir_1 = target_pos - transform.localPosition;
                dir_1 = dir_1.normalized * move_speed * Time.deltaTime;
                transform.localPosition += (Vector3)dir_1;
                var dis = MyMath.Distance(target_pos, transform.localPosition);
                float tmp_height = A * Mathf.Sin(Mathf.PI * ((K + start_dist - dis) / (K + start_dist)));
                Vector3 new_pos = noumenon.localPosition;
                new_pos.y = tmp_height;
                noumenon.localPosition = new_pos;
                // The arrival radius is two frames of travel, about 2 * 5 * 0.0167 ≈ 0.17 at 60
                // fps, so it scales with the step size instead of being fixed.
                if (dis < 2 * move_speed * Time.smoothDeltaTime)
                {
                    animator.CrossFade("explode", normaltransitfade);
                    isBombed = true;
                    if (null != bomb_warning_obj)
                    {
                        bomb_warning_obj.SetActive(false);
                    }
                    // The SE_Boom effect is only moved here, to 0.1 below the bomb;
                    // getEffectByName has to return an object.
                    var boom_effect = ddSystem.effectsMgr.getEffectByName("SE_Boom");
                    var efc_pos = transform.position;
                    efc_pos.y -= 0.1f;
                    boom_effect.transform.position = efc_pos;
                }
            }
        }
        /// <summary>
        /// The target goes through attack_pos, so the next Update runs the arc setup whether this
        /// is called before or after Start.
        /// </summary>
        public void SetTargetPos(Vector3 t_p)
        {
            attack_pos = t_p;
        }
        /// <summary>
        /// Creates at most one warning, under the stage's temp_objs_layer at the target's local
        /// position, and restarts its default animation.
        /// </summary>
        public void bornBombWarning(Vector3 pos)
        {
            if (null != bomb_warning_obj)
            {
                return;
            }
            bomb_warning_obj = Instantiate(bomb_warning_prefab);
            bomb_warning_obj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            bomb_warning_obj.transform.localPosition = pos;
            bomb_warning_obj.GetComponent<Animator>().Play("default", 0, 0);
        }
        private void OnDestroy()
        {
            if (bomb_warning_obj != null)
            {

                // The warning is unparented first so it leaves its layer at once, since Destroy
                // only takes effect at the end of the frame.
                bomb_warning_obj.transform.parent = null;
                Destroy(bomb_warning_obj);
            }
        }
        /// <summary>
        /// The keys here and in RestoreState match one to one; the warning object is not saved.
        /// </summary>
        public override void SetSaveState(TorritroStateObject saveDict)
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
        public override void RestoreState(TorritroStateObjectRestore saveDict)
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
