/*
 * Plays a scripted fall-and-walk in Update as a timed state machine. State 0 sets x scale to 1 and
 * plays "fellDown". State 1 slides left for 0.5 s, state 2 waits 1.5 s, then crossfades to "move"
 * and flips the scale. State 3 walks left for 6 s, state 4 idles for 3 s, and finally NpcMoveAI is
 * enabled and state 5 does nothing.
 */
using UnityEngine;

namespace Solvenex
{
	public class VideoPrisonerFirst : MonoBehaviour
	{
		int state;
		private void Start()
		{
			animator = base.GetComponent<Animator>();
		}

		private void Update()
		{
			if (state == 0)
			{
				Vector3 localScale = base.transform.localScale;
				localScale.x = 1f;
				base.transform.localScale = localScale;
				animator.Play("fellDown", 0, 0f);
				state = 1;
				m_timer = 0.5f;
				return;
			}
			if (state == 1)
			{
				m_timer -= Time.deltaTime;
				Vector3 localPosition = base.transform.localPosition;
				// Speed is 20·sin(π/2·m_timer/0.5), so it falls from 20 at m_timer 0.5 to about
				// 14.1 at 0.25 and 0 at 0. The whole slide moves about 20/π ≈ 6.4 units.
				localPosition.x -= Time.deltaTime * Mathf.Sin(1.5707964f * m_timer / 0.5f) * 20f;
				base.transform.localPosition = localPosition;
				if (m_timer < 0f)
				{
					state = 2;
					m_timer = 1.5f;
					return;
				}
			}
			else if (state == 2)
			{
				m_timer -= Time.deltaTime;
				if (m_timer < 0f)
				{
					animator.CrossFade("move", 0.1f);
					Vector3 flippedScale = base.transform.localScale;
					flippedScale.x = -1f;
					base.transform.localScale = flippedScale;
					state = 3;
					m_timer = 6f;
					return;
				}
			}
			else if (state == 3)
			{
				m_timer -= Time.deltaTime;
				Vector3 walkPos = base.transform.localPosition;
				walkPos.x -= Time.deltaTime * 1f;
				base.transform.localPosition = walkPos;
				if (m_timer < 0f)
				{
					state = 4;
					m_timer = 3f;
					animator.CrossFade("idle", 0.1f);
					return;
				}
			}
			else if (state == 4)
			{
				m_timer -= Time.deltaTime;
				if (m_timer < 0f)
				{
					state = 5;
					base.GetComponent<NpcMoveAI>().enabled = true;
				}
			}
		}

		private Animator animator;

		private float m_timer;
	}
}
