/*
 * Throws a projectile along a sine-shaped arc from where it spawns to a ground target, then makes
 * it explode there. Each frame the root transform slides straight toward target_pos, and the
 * noumenon child's local height is set from the distance still left, so travel and height stay in
 * step. The target comes from the spawning monster's attack target when ExtraObjGenerator runs
 * before Start; otherwise Start picks a random hero. On arrival BornExplode swaps the particle
 * effects, detaches the object and schedules its destruction, and isBombed stops all further
 * movement.
 */
using UnityEngine;
using DrareRix;

namespace Solvenex
{
    public class Anim_FireBallOfLilith : FlyingObj
    {
        /// <summary>
        /// Not serialized, so its value comes only from ExtraObjGenerator, Start or RestoreState,
        /// never from the inspector.
        /// </summary>
        [System.NonSerialized]
        public Vector3 target_pos;
        public float start_height = 2.65f;
        public float fly_height_factor = 0.2f;

        float move_speed = 5;

        float start_dist;
        bool isBombed;
        /// <summary>
        /// A is the arc's peak height; K is a distance offset that makes the arc's height at the
        /// start equal start_height.
        /// </summary>
        float A, K;
        /// <summary>
        /// Set only when ExtraObjGenerator found an attack target; it tells Start to keep that
        /// target_pos.
        /// </summary>
        bool isInit;
        [SerializeField]
        private float destroy_time = 1f;
        protected override void Start()
        {
            base.Start();
            if (!isInit)
            {
                // With no preset target, pick a random hero within 30 units; if none is found, aim
                // 8 units ahead along the facing direction at the same height.
                Transform target = MyAI.getRandomTransformDiscovered(ddSystem.stageCtrl.cur_stage.hero_layer, transform, 30f);
                if (target != null)
                {
                    target_pos = target.position;
                }
                else
                {
                    target_pos = transform.position + new Vector3(8 * m_ent.getDir(), 0, 0);
                }
            }
            GetComponent<ParticlePlayEvent>().PlayParticleSystem(0);
            this.startPos = transform.localPosition;
            target_pos.y -= 0.15f;
            // start_dist is measured after the 0.15 drop, so the arc math and Update's distance
            // test share the same end point.
            start_dist = MyMath.Distance(startPos, target_pos);

            Vector3 temp_noumenon = noumenon.localPosition;
            temp_noumenon.y = start_height;
            noumenon.localPosition = temp_noumenon;
            // With a = Asin(start_height / A) / PI, the formula K = a * d / (1 - a) makes K / (K +
            // d) equal a, so Update's sine starts at A * sin(a * PI) = start_height and reaches 0
            // at the target. Example: d = 10 with the defaults gives A = 4.65, a ≈ 0.193 and K ≈
            // 2.39, and the peak of 4.65 comes when about 6.2 units remain.
            A = start_dist * fly_height_factor + start_height;
            float angle = Mathf.Asin(start_height / A) / Mathf.PI;
            K = angle * start_dist / (1 - angle);
            // Short throws slow down to move_speed * d / 5; for example, d = 2 gives 2 from the
            // default 5, so any throw under 5 units takes about one second.
            if (start_dist < 5)
            {
                move_speed -= move_speed * (5 - start_dist) / 5;
            }
            // Face the target; an equal x counts as left.
            if (target_pos.x > transform.localPosition.x)
                m_ent.changeDir(1);
            else
            {
                m_ent.changeDir(-1);
            }
        }


        protected override void Update()
        {
            base.Update();
            if (!isBombed)
            {
                // Moves a fixed step of move_speed * deltaTime straight at the target; the
                // distance left then sets the arc height.
                var dir_1 = target_pos - transform.localPosition;
                dir_1 = dir_1.normalized * move_speed * Time.deltaTime;
                transform.localPosition += dir_1;
                var dis = MyMath.Distance(target_pos, transform.localPosition);
                float tmp_height = A * Mathf.Sin(Mathf.PI * ((K + start_dist - dis) / (K + start_dist)));
                Vector3 new_pos = noumenon.localPosition;
                new_pos.y = tmp_height;
                noumenon.localPosition = new_pos;
                // Arrival is a fixed 0.1-unit distance test; BornExplode sets isBombed, so
                // movement and this test stop after the first trigger.
                if (dis < 0.1f)
                {
                    BornExplode(destroy_time);
                }
            }
        }

        /// <summary>
        /// The isBombed guard means the particles, shadow and Destroy are handled once. Particle
        /// slot 0 (started in Start) stops and slot 1 starts. Setting parent to null moves the
        /// object to the scene root with its world position kept, where it stays for the
        /// destroy_time delay.
        /// </summary>
        void BornExplode(float destroy_time)
        {
            if (!isBombed)
            {

                GetComponent<ParticlePlayEvent>().StopParticleSystem(0);
                GetComponent<ParticlePlayEvent>().PlayParticleSystem(1);
                transform.Find("shadow").gameObject.SetActive(false);
                transform.parent = null;
                Destroy(gameObject, destroy_time);
                isBombed = true;
            }
        }

        /// <summary>
        /// Only a generator with a MonsterAI that has an attack target presets target_pos and
        /// isInit; any other generator leaves the choice to Start. The preset is used only if this
        /// runs before Start.
        /// </summary>
        public override void ExtraObjGenerator(Transform generator)
        {
            base.ExtraObjGenerator(generator);
            if (generator == null)
            {
                Debug.Log("fruitBomb obj generator is null");
                return;
            }

            MonsterAI mai = generator.GetComponent<MonsterAI>();
            if (mai != null)
            {
                var target = mai.getAttackTarget();
                if (target != null)
                {
                    target_pos = target.position;
                    isInit = true;
                }
            }
        }
        /// <summary>
        /// Every key written here is read back under the same name in RestoreState, so the two
        /// lists have to change together.
        /// </summary>
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("start_height", start_height);
            saveDict.SetAttribute("move_speed", move_speed);
            saveDict.SetAttribute("target_pos", target_pos);
            saveDict.SetAttribute("destroy_time", destroy_time);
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
            saveDict.TryGetAttribute("destroy_time", out destroy_time);
            saveDict.TryGetAttribute("start_dist", out start_dist);
            saveDict.TryGetAttribute("isBombed", out isBombed);
            saveDict.TryGetAttribute("A", out A);
            saveDict.TryGetAttribute("K", out K);
            saveDict.TryGetAttribute("isInit", out isInit);
        }


    }


}
