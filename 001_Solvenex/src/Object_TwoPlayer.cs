/*
 * Removes this object at start when fewer than two heroes are present, in Normal mode on any level
 * or in Nightmare mode on the hidden level only.
 */
using UnityEngine;

namespace Solvenex
{
public class Object_TwoPlayer : MonoBehaviour
{
	private DDSystem ddSystem;

	private void Start()
	{
		this.ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
		if (GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Normal)
		{
			if (this.ddSystem.heros.Count < 2)
			{
				// An Entity removes itself through DestorySelf; a plain object is destroyed
				// directly.
				Entity entity = base.GetComponent<Entity>();
				if (entity != null)
				{
					entity.DestorySelf();
				}
				else
				{
					UnityEngine.Object.Destroy(base.gameObject);
				}
			}
		}
		else if (GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare && this.ddSystem.stageCtrl.level == StageLevel.level_hidden && this.ddSystem.heros.Count < 2)
		{
			Entity entity = base.GetComponent<Entity>();
			if (entity != null)
			{
				entity.DestorySelf();
			}
			else
			{
				UnityEngine.Object.Destroy(base.gameObject);
			}
		}
	}
}
}
