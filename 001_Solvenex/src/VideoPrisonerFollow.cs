/*
 * Plays a scripted walk in Update as a timed state machine. It flips x scale to -1, plays "move"
 * and walks left at 1.3 units/s for 8.5 s, about 11 units. It then crossfades to "idle" for 3 s,
 * enables NpcMoveAI and stays in state 3, which does nothing.
 */
using UnityEngine;

namespace Solvenex
{
	public class VideoPrisonerFollow : MonoBehaviour
	{
		private void Start()
		{
			animator = base.GetComponent<Animator>();
		}

		private void Update()
		{
			if (state == 0)
			{
				state = 1;
				timer = 8.5f;
				Vector3 localScale = base.transform.localScale;
				localScale.x = -1f;
				base.transform.localScale = localScale;
				animator.Play("move", 0, 0f);
				return;
			}
			if (state == 1)
			{
				timer -= Time.deltaTime;
				Vector3 localPosition = base.transform.localPosition;
				localPosition.x -= Time.deltaTime * 1.3f;
				base.transform.localPosition = localPosition;
				if (timer < 0f)
				{
					state = 2;
					timer = 3f;
					animator.CrossFade("idle", 0.1f);
					return;
				}
			}
			else if (state == 2)
			{
				timer -= Time.deltaTime;
				if (timer < 0f)
				{
					state = 3;
					base.GetComponent<NpcMoveAI>().enabled = true;
				}
			}
		}

		private Animator animator;

		private int state;

		private float timer;
	}
}
