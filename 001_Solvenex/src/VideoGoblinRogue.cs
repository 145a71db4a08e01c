/*
 * Moves a goblin in a video scene through timed states in Update. On the first frame it sets scale
 * x to -1 and starts walking left for 6.7 seconds, then idles 4.2 seconds and may fire. Afterwards
 * it sets scale x to 1 and walks right at 1.3 units per second with no end.
 */
using Solvenex;
using UnityEngine;

namespace Solvenex
{
    public class VideoGoblinRogue : MonoBehaviour
    {
        Animator animator;

        int state;

        float m_timer;

        /// <summary>
        /// Set in the inspector; when false the goblin skips the fire animation and waits 0.5
        /// seconds instead of 1.5 before turning.
        /// </summary>
        public bool willFire;
        // Start is called before the first frame update
        void Start()
        {
            animator = GetComponent<Animator>();
        }

        // Update is called once per frame
        void Update()
        {
            if(this.state == 0)
            {
                // State 0 lasts one frame and only sets up the walk: move animation, scale x -1
                // and a 6.7 second timer.
                this.state = 1;
                this.m_timer = 6.7f;
                this.animator.Play("move", 0, 0f);
                Vector3 local_scale = this.transform.localScale;
                local_scale.x = -1f;
                this.transform.localScale = local_scale;
            }
            else if(this.state == 1)
            {
                this.m_timer -= Time.deltaTime;
                Vector3 local_pos = this.transform.localPosition;
                // At 1.5 units per second the walk covers about 10 units.
                local_pos.x -= Time.deltaTime * 1.5f;
                this.transform.localPosition = local_pos;
                if(this.m_timer < 0f)
                {
                    this.state = 2;
                    this.m_timer = 4.2f;
                    this.animator.CrossFade("idle", 0.1f);
                }
            }
            else if(this.state == 2)
            {
                this.m_timer -= Time.deltaTime;
                if(this.m_timer < 0f)
                {
                    this.state = 3;
                    this.m_timer = 1.5f;
                    if(this.willFire)
                    {
                        this.animator.CrossFade("fire", 0.1f);
                    }
                    else
                    {
                        this.m_timer = 0.5f;
                    }
                }
            }
            else if(this.state == 3)
            {
                this.m_timer -= Time.deltaTime;
                if(this.m_timer < 0f)
                {
                    this.state = 4;
                    this.m_timer = 2f;
                    Vector3 local_scale = this.transform.localScale;
                    local_scale.x = 1f;
                    this.transform.localScale = local_scale;
                    this.animator.CrossFade("move", 0.1f);
                }
            }
            else if(this.state == 4)
            {
                // The final state has no exit, so the goblin keeps walking right for as long as
                // the component runs.
                Vector3 local_pos = this.transform.localPosition;
                local_pos.x += Time.deltaTime * 1.3f;
                this.transform.localPosition = local_pos;
            }


        }
    }    
}
