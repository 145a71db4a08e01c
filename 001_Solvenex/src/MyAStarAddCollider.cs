/*
 * Registers every BoxCollider2D on this GameObject with the MyAStarPathFind singleton at Start,
 * then removes each one on destroy using the bounds it cached at Start.
 */
using UnityEngine;

namespace Solvenex
{
	public class MyAStarAddCollider : MonoBehaviour {
		private Vector2[] max;
		private Vector2[] min;
		// Use this for initialization
		void Start () {
			BoxCollider2D[] cs = this.GetComponents<BoxCollider2D> ();

			if (null == cs || cs.Length == 0) 
			{
				return;
			}

			max = new Vector2[cs.Length];
			min = new Vector2[cs.Length];

			for (int i = 0; i < cs.Length; ++i) {
				max[i] = cs[i].bounds.max;
				min[i] = cs[i].bounds.min;
				MyAStarPathFind.getSingleton().addMoveCollide(cs[i]);
			}


		}

		private void OnDestroy()
		{
			if (max != null && max.Length > 0)
			{
				for (int i = 0; i < max.Length; ++i)
				{
					// Passes the corners recorded at Start, not the collider's current bounds.
					MyAStarPathFind.getSingleton().removeMoveCollider(min[i], max[i]);
				}
			}

		}
	}
}
