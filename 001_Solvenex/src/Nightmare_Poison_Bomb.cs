/*
 * Throws a projectile that travels in a straight line toward target_pos while lifting its visual
 * child noumenon along a sine arc, then plays the explosion and leaves a poison puddle on arrival.
 * The target comes from ExtraObjGenerator when the generator's AI has an attack target; otherwise
 * Start picks a random discovered hero within 30 units or a point 8 units along m_ent.getDir().
 * Start derives the arc parameters A and K and the speed from the throw length, and Update uses
 * them each frame until isBombed is set. All flight parameters are saved and restored.
 */
using UnityEngine;
using DrareRix;

namespace Solvenex
{
    public class Nightmare_Poison_Bomb:FlyingObj
    {
        public float start_height = 1f;
        private float fly_height_factor = 0.2f;
        private float move_speed=5;
        [SerializeField]
        private GameObject poison_puddle;

        [System.NonSerialized]
        public Vector3 target_pos;
        private float start_dist;
        private bool isBombed = false;

        private float A;
        private float K;

        /// <summary>
        /// Set by ExtraObjGenerator; it only stops Start from choosing its own target if that call
        /// comes before Start.
        /// </summary>
        private bool isInit = false;
        
        protected override void Start(){
            base.Start();
            if (!isInit){
                Transform target = MyAI.getRandomTransformDiscovered(ddSystem.stageCtrl.cur_stage.hero_layer, transform, 30);
                if (target != null){
                    target_pos = target.position;
                }else{
                    target_pos = transform.position + new Vector3(8 * m_ent.getDir(), 0, 0);
                }

            }
            startPos = transform.localPosition;
            target_pos.y = target_pos.y - 0.15f;//调整起点和终点来保持视觉一致性
            start_dist = MyMath.Distance(startPos,target_pos);
            var tmp_localPos = noumenon.localPosition;
            tmp_localPos.y = start_height;
            noumenon.localPosition = tmp_localPos;
            // A is the arc amplitude and K a lead-in distance chosen so the arc starts at
            // start_height: at launch the sine argument is π·K/(K+D) = π·aa, giving
            // A·sin(asin(h/A)) = h. Example D=10, h=1: A=3, aa≈0.108, K≈1.21, with the peak of 3
            // halfway along K+D.
            A = start_dist * fly_height_factor +start_height;
            float aa = Mathf.Asin(start_height / A) / Mathf.PI;
            K = (aa * start_dist) /(1-aa);
            // Throws shorter than 5 units scale speed by D/5, e.g. D=2 gives 5·2/5 = 2, so with
            // the default speed of 5 a short throw lasts one second.
            if(start_dist < 5){
                move_speed -= ((move_speed * (5 - start_dist))/5);
            }
            if(target_pos.x > transform.localPosition.x){
                m_ent.changeDir(1);
            }else{
                m_ent.changeDir(-1);
            }
        }

        protected override void Update(){
            base.Update();
            if (!isBombed){
                Vector3 moveDir = target_pos - transform.localPosition;
                moveDir = moveDir.normalized * move_speed * Time.deltaTime;
                transform.localPosition += moveDir;
                float rest_dist = MyMath.Distance(target_pos,transform.localPosition);
                // Reaches 0 when rest_dist is 0, since the argument becomes π, so the visual lands
                // on the target point.
                float height1 = A * Mathf.Sin(Mathf.PI *((K + start_dist - rest_dist)/(K + start_dist)));
                var tmp_localPos = noumenon.localPosition;
                tmp_localPos.y = height1;
                noumenon.localPosition = tmp_localPos;
                if(rest_dist < 0.1f){
                    animator.CrossFade("explode", 0.1f);
                    // Instantiated under the bomb and then moved to temp_objs_layer, so it no
                    // longer follows the bomb's transform.
                    GameObject a = Instantiate(poison_puddle,transform);
                    a.transform.SetParent(ddSystem.stageCtrl.cur_stage.temp_objs_layer);
                    a.transform.position = transform.position + new Vector3(0, -0.05f, 0);
                    a.GetComponent<Animator>().Play("Base Layer.start");
                    // Stops the movement and arc updates, so the puddle is spawned only once.
                    isBombed = true;
                } 
            }
        }

        public override void ExtraObjGenerator (Transform generator)
        {
            base.ExtraObjGenerator (generator);

            if(generator==null){
                Debug.Log("nightmareBomb obj generator is null");
                return;
            }

            var _g=generator.GetComponent<MonsterAI>();
            if(_g!=null){
                var _t=_g.getAttackTarget();
                if (_t != null)
                {
                    target_pos = _t.position;
                    isInit = true;
                }
            }
        }

        public override void SetSaveState (TorritroStateObject saveDict)
        {
            base.SetSaveState (saveDict);
            saveDict.SetAttribute(nameof(start_height), start_height);
            saveDict.SetAttribute(nameof(move_speed), move_speed);
            saveDict.SetAttribute(nameof(target_pos), target_pos);
            saveDict.SetAttribute(nameof(start_dist), start_dist);
            saveDict.SetAttribute(nameof(isBombed), isBombed);
            saveDict.SetAttribute(nameof(A), A);
            saveDict.SetAttribute(nameof(K), K);
            saveDict.SetAttribute(nameof(isInit), isInit);
        }

        public override void RestoreState (TorritroStateObjectRestore saveDict)
        {
            base.RestoreState (saveDict);
            saveDict.TryGetAttribute(nameof(start_height), out start_height);
            saveDict.TryGetAttribute(nameof(move_speed), out move_speed);
            saveDict.TryGetAttribute(nameof(target_pos), out target_pos);
            saveDict.TryGetAttribute(nameof(start_dist), out start_dist);
            saveDict.TryGetAttribute(nameof(isBombed), out isBombed);
            saveDict.TryGetAttribute(nameof(A), out A);
            saveDict.TryGetAttribute(nameof(K), out K);
            saveDict.TryGetAttribute(nameof(isInit), out isInit);
        }
    }
}
