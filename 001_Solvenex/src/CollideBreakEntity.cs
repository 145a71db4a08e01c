/*
 * Breaks any breakable, non-creature body whose rigidbody enters this trigger, detonating bomb
 * barrels first.
 */
using UnityEngine;

namespace Solvenex
{
	public class CollideBreakEntity : MonoBehaviour {
		public int hard_value = 2;
	    void OnTriggerEnter2D(Collider2D other)
	    {
			// 检查碰撞到的对象是否可破坏
			if(other.attachedRigidbody == null)
				return;
			if(other.attachedRigidbody.GetComponent<BreakableEntity>() == null)
				return;

			int dir = 1;
			// dir is −1 when the other body lies left of this object, otherwise 1.
			if(other.attachedRigidbody.transform.position.x < this.transform.position.x)
			{
				// 从右侧撞到
				dir = -1;
			}
			BreakableEntity entity = other.attachedRigidbody.GetComponent<BreakableEntity>();
			if(entity.m_isCanBreaken && !entity.m_isCreature)
			{
				if(entity.GetComponent<BombBarrel>() != null)
				{
					entity.GetComponent<BombBarrel>().Bomb();
				}
				// hard_value defaults to 2.
				entity.Break(dir, hard_value);
			}
		}
	}
}
