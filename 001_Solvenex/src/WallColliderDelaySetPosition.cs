/*
 * One second after Start, moves this object to targetPos in its parent's local space.
 */
using System.Collections;
using UnityEngine;

namespace Solvenex
{
	public class WallColliderDelaySetPosition : MonoBehaviour
	{
		public Vector3 targetPos;

		private void Start()
		{
			StartCoroutine(DelaySetPosition());
		}

		private IEnumerator DelaySetPosition()
		{
			yield return new WaitForSeconds(1f);
			transform.localPosition = targetPos;
		}
	}
}
