/*
 * Freezes the Animator at Start, then resumes it at normal speed after delay_time plus a random
 * extra of up to delay_random_time seconds.
 */
using System.Collections;
using UnityEngine;

namespace Solvenex
{
	public class DelayStartAnimation : MonoBehaviour
	{
		public float delay_time;
		public float delay_random_time;

		private void Start()
		{
			GetComponent<Animator>().speed = 0f;
			StartCoroutine(DelayAnimation());
		}

		private IEnumerator DelayAnimation()
		{
			yield return new WaitForSeconds(Random.Range(0f, delay_random_time) + delay_time);
			GetComponent<Animator>().speed = 1f;
		}
	}
}
