/*
 * Plays a moving-tank sequence for a video scene. Update first plays the tank's fire animation for
 * one second, then switches the tank to move, the king to excited and the three other animators to
 * pushHeavily. From then on it slides this transform left at 3.5 units per second and the camera
 * left at 0.8, spawning three running effects every 0.15 to 0.3 seconds. Every frame, in any
 * state, it also places character_transform near the tank with random jitter and removes temporary
 * stage objects the tank has reached, except those whose names contain Bomb.
 */
using Solvenex;
using UnityEngine;

namespace Solvenex
{
    public class VideoGoblinTank : MonoBehaviour
    {
        public Animator tank_animator;
        public Animator king_animator;

        public Animator d1_animator;
        public Animator d2_animator;
        public Animator d3_animator;

        public Transform character_transform;

        public Transform main_camera;
        int state;
        float m_timer;

        DDSystem ddSystem;

        // Start is called before the first frame update
        void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        }

        // Update is called once per frame
        void Update()
        {
            if(state == 0)
            {
                state = 1;
                // One second of fire animation runs before the tank starts moving.
                m_timer = 1f;
                tank_animator.Play("fire", 0, 0f);
            }
            else if(state == 1)
            {
                m_timer -= Time.deltaTime;
                if(m_timer < 0f)
                {
                    state = 2;
                    tank_animator.Play("move", 0, 0f);
                    king_animator.Play("excited", 0, 0f);
                    d1_animator.Play("pushHeavily", 0, 0f);
                    d2_animator.Play("pushHeavily", 0, 0f);
                    d3_animator.Play("pushHeavily", 0, 0f);
                }
            }
            else if(state == 2)
            {
                Vector3 bg_local_position = this.transform.localPosition;
                bg_local_position.x -= Time.deltaTime * 3.5f;
                this.transform.localPosition = bg_local_position;

                Vector3 camera_local_position = main_camera.localPosition;
                camera_local_position.x -= Time.deltaTime * 0.8f;
                main_camera.localPosition = camera_local_position;

                m_timer -= Time.deltaTime;
                if(m_timer < 0f)
                {
                    // The timer is already negative on entering state 2, so the first three
                    // effects spawn on the first moving frame.
                    m_timer = Random.Range(0.15f, 0.3f);
                    GameObject effect_obj_1 = ddSystem.effectsMgr.getEffectByName("runningEffect", this.transform.localPosition, 5);
                    GameObject effect_obj_2 = ddSystem.effectsMgr.getEffectByName("runningEffect", this.transform.localPosition, 5);
                    GameObject effect_obj_3 = ddSystem.effectsMgr.getEffectByName("runningEffect", this.transform.localPosition, 5);
                    // The three puffs spawn 1.5 to 1.8 units below the tank: one 1.5 to 3 units to
                    // its left, one within 1.5 units of its centre and one 1.5 to 3 units to its
                    // right.
                    effect_obj_1.transform.localPosition = new Vector3(bg_local_position.x - Random.Range(1.5f, 3f), bg_local_position.y - Random.Range(1.5f, 1.8f));
                    effect_obj_2.transform.localPosition = new Vector3(bg_local_position.x + Random.Range(-1.5f, 1.5f), bg_local_position.y - Random.Range(1.5f, 1.8f));
                    effect_obj_3.transform.localPosition = new Vector3(bg_local_position.x + Random.Range(1.5f, 3f), bg_local_position.y - Random.Range(1.5f, 1.8f));
                }
            }
            Vector3 character_transform_local_position = character_transform.localPosition;
            // New random offsets each frame put the character 15 to 20.5 units left of the tank
            // and up to 1.5 units above or below it, so it jitters rather than following smoothly.
            character_transform_local_position.x = this.transform.localPosition.x - Random.Range(15f, 20.5f);
            character_transform_local_position.y = this.transform.localPosition.y + Random.Range(-1.5f, 1.5f);
            character_transform.localPosition = character_transform_local_position;

            // A child of the stage's temporary layer is destroyed when its x is greater than the
            // tank's x minus 3.2, unless its name contains Bomb; with the tank at x 10, a child at
            // x 7 goes and one at x 6 stays. Destroy takes effect at the end of the frame, so
            // childCount and the indices stay valid through the loop.
            int temp_obj_count = ddSystem.stageCtrl.cur_stage.temp_objs_layer.childCount;
            for(int index = 0; index < temp_obj_count; index++)
            {
                Transform layerChild = ddSystem.stageCtrl.cur_stage.temp_objs_layer.GetChild(index);
                if(layerChild.name.Contains("Bomb"))
                {
                    continue;
                }
                if(layerChild.localPosition.x > (this.transform.localPosition.x - 3.2f))
                {
                    Destroy(layerChild.gameObject);
                }
            }

        }
    }    
}
