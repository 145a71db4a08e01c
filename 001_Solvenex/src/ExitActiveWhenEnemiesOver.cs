/*
 * Turns the attached box collider on when the current stage's monster layer has no children and
 * off otherwise, checking again every frame.
 */
using UnityEngine;

namespace Solvenex
{
public class ExitActiveWhenEnemiesOver : MonoBehaviour
{
	private DDSystem ddSystem;

	private BoxCollider2D exit_collider;

	private void Start()
	{
		this.exit_collider = base.GetComponent<BoxCollider2D>();
		this.ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
	}

	private void Update()
	{
		// The object is found by the name "system" in Start, so the exit depends on that object
		// carrying a DDSystem.
		if (this.ddSystem.stageCtrl.cur_stage.monster_layer.childCount == 0)
		{
			this.exit_collider.enabled = true;
		}
		else
		{
			this.exit_collider.enabled = false;
		}
	}
}
}
