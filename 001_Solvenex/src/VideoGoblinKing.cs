/*
 * Drives a scripted goblin king for a video scene with a timer-based state machine in Update. It
 * waits, walks left, idles, turns excited, idles again and fires, then turns and walks right until
 * the gate plays its close animation. m_timer counts down in every state and the next state begins
 * once it drops below zero, each transition setting the next duration and animation.
 */
using Solvenex;
using UnityEngine;

namespace Solvenex
{
    public class VideoGoblinKing : MonoBehaviour
    {
        /// <summary>
        /// Its Animator plays close once the king has walked right long enough.
        /// </summary>
        public GameObject gate;

        Animator animator;

        float m_timer;

        int state;
        // Start is called before the first frame update
        void Start()
        {
            animator = GetComponent<Animator>();
            // The first second is spent standing still before the walk begins.
            this.m_timer = 1f;
        }

        // Update is called once per frame
        void Update()
        {
            if(this.state == 0)
            {
                this.m_timer -= Time.deltaTime;
                if(this.m_timer < 0f)
                {
                    this.state = 1;
                    // Walking left at 1.5 units per second for 6.7 seconds moves the king about 10
                    // units.
                    this.m_timer = 6.7f;
                    this.animator.Play("move", 0, 0f);
                }
            }
            else if(this.state == 1)
            {
                this.m_timer -= Time.deltaTime;
                Vector3 local_pos = this.transform.localPosition;
                local_pos.x -= Time.deltaTime * 1.5f;
                this.transform.localPosition = local_pos;
                if(this.m_timer < 0f)
                {
                    this.animator.CrossFade("idle", 0.1f);
                    this.state = 2;
                    this.m_timer = 1f;
                }
            }
            else if(this.state == 2)
            {
                this.m_timer -= Time.deltaTime;
                if(this.m_timer < 0f)
                {
                    this.animator.CrossFade("excited", 0.1f);
                    this.state = 3;
                    this.m_timer = 1.3f;
                }
            }
            else if(this.state == 3)
            {
                this.m_timer -= Time.deltaTime;
                if(this.m_timer < 0f)
                {
                    this.animator.CrossFade("idle", 0.1f);
                    this.state = 4;
                    // A zero timer makes state 4 last a single frame, so fire follows idle almost
                    // at once.
                    this.m_timer = 0f;
                }
            }
            else if(this.state == 4)
            {
                this.m_timer -= Time.deltaTime;
                if(this.m_timer < 0f)
                {
                    this.state = 5;
                    this.m_timer = 1f;
                    this.animator.CrossFade("fire", 0.1f);
                }
            }
            else if(this.state == 5)
            {
                this.m_timer -= Time.deltaTime;
                if(this.m_timer < 0f)
                {
                    this.state = 6;
                    this.m_timer = 1f;
                    Vector3 local_scale = this.transform.localScale;
                    local_scale.x = 1f;
                    this.transform.localScale = local_scale;
                    this.animator.CrossFade("move", 0.1f);
                }
            }
            else if(this.state == 6)
            {
                this.m_timer -= Time.deltaTime;
                Vector3 local_pos = this.transform.localPosition;
                local_pos.x += Time.deltaTime * 1.3f;
                this.transform.localPosition = local_pos;

                // The timer starts at 1, so the gate closes 3.5 seconds into the walk, after about
                // 4.55 units. Resetting the timer to int.MaxValue keeps this from repeating while
                // the king goes on walking right.
                if(this.m_timer < -2.5f)
                {
                    this.m_timer = int.MaxValue;
                    this.gate.GetComponent<Animator>().Play("close", 0, 0f);
                }
            }
        }
    }    
}
