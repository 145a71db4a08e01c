/*
 * Animates a goblin in a video scene through timed states in Update. It walks down and right for
 * 2.5 seconds, idles 1.7 seconds, turns and walks left for 1 second, then plays die while knocked
 * back left over 0.4 seconds. It stops in state 4, which has no branch.
 */
using Solvenex;
using UnityEngine;

namespace Solvenex
{
    public class VideoGoblinKingDefier : MonoBehaviour
    {
        Animator animator;

        float m_timer;

        int state;

        // Start is called before the first frame update
        void Start()
        {
            animator = GetComponent<Animator>();
            this.m_timer = 2.5f;
            this.animator.CrossFade("move", 0.1f);
        }

        // Update is called once per frame
        void Update()
        {
            if(this.state == 0)
            {
                this.m_timer -= Time.deltaTime;
                Vector3 local_pos = this.transform.localPosition;
                local_pos.x += Time.deltaTime * 1.3f;
                // In 2.5 seconds this covers about 3.25 units right and 1.25 units down.
                local_pos.y -= Time.deltaTime * 0.5f;
                this.transform.localPosition = local_pos;
                if(this.m_timer < 0f)
                {
                    this.state = 1;
                    this.m_timer = 1.7f;
                    this.animator.CrossFade("idle", 0.1f);
                }
            }
            else if(this.state == 1)
            {
                this.m_timer -= Time.deltaTime;
                if(this.m_timer < 0f)
                {
                    this.state = 2;
                    this.m_timer = 1f;
                    Vector3 local_scale = this.transform.localScale;
                    // Negative scale x mirrors the sprite for the leftward walk; the next state
                    // sets it back to 1 for the death animation.
                    local_scale.x = -1f;
                    this.transform.localScale = local_scale;
                    this.animator.CrossFade("move", 0.1f);
                }
            }
            else if(this.state == 2)
            {
                this.m_timer -= Time.deltaTime;
                Vector3 local_pos = this.transform.localPosition;
                local_pos.x -= Time.deltaTime * 1.3f;
                this.transform.localPosition = local_pos;

                if(this.m_timer < 0f)
                {
                    this.state = 3;
                    this.m_timer = 0.4f;
                    Vector3 local_scale = this.transform.localScale;
                    local_scale.x = 1f;
                    this.transform.localScale = local_scale;
                    this.animator.CrossFade("die", 0.1f);
                }
            }
            else if(this.state == 3)
            {
                this.m_timer -= Time.deltaTime;
                Vector3 local_pos = this.transform.localPosition;
                // Knockback speed is 10 * sin(pi/2 * m_timer / 0.4). With m_timer counting down
                // from 0.4 it starts at 10 units per second and eases to 0, pushing the goblin
                // about 8/pi, roughly 2.5 units, left.
                local_pos.x -= Time.deltaTime * Mathf.Sin(Mathf.PI / 2f * (this.m_timer / 0.4f)) * 10f;
                this.transform.localPosition = local_pos;

                if(this.m_timer < 0f)
                {
                    this.state = 4;
                }
            }
        }
    }    
}
