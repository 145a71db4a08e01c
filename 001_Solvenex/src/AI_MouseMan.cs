/*
 * A standalone MonoBehaviour AI that runs only on the master client, after every client has loaded
 * and a 0.5 s delay has passed. It wanders in alternating idle and move spells and flees once a
 * hero is within 5. Fleeing 8 units, staying blocked over 2 s, or falling down switches it to
 * digging. A successful dig stops the AI until the next fall, which requests another dig.
 */
using System;
using Photon.Pun;
using UnityEngine;
namespace Solvenex
{
	public class AI_MouseMan : MonoBehaviour
	{
		private void Start()
		{
			this._ddSystem = DDSystem.Instance;
			this._monsterAnim = base.GetComponent<MonsterAnim>();
			this._monster = base.GetComponent<Monster>();
			// These values replace the field initialisers: a 0.5 s delay, no idle, and 2 s of
			// moving first.
			this._delayStartAITimer = 0.5f;
			this._normalIdleTime = 0f;
			this._normalMoveTime = 2f;
		}

		private void Update()
		{
			if (!PhotonNetwork.IsMasterClient)
			{
				return;
			}
			if (!this._ddSystem.stageCtrl.isEveryClientsLoadSceneOver)
			{
				return;
			}
			if (this._delayStartAITimer > 0f)
			{
				this._delayStartAITimer -= Time.deltaTime;
				return;
			}
			// A fall clears the stop flag and requests a dig, so even a mouse that has already dug
			// reacts. The dig itself runs on a tick where it is no longer fallen.
			if (this._monster.IsFellDown)
			{
				Debug.Log("FellDown");
				this._isStopAi = false;
				this._isNeedDig = true;
				return;
			}
			if (this._isStopAi)
			{
				return;
			}
			if (this._isNeedDig)
			{
				this.Dig();
				return;
			}
			if (!this._isFrightened)
			{
				this.NormalMove();
			}
			else
			{
				this.FrightenedMove();
			}
		}

		private void NormalMove()
		{
			this._target = MyAI.getNearestTransform(this._ddSystem.stageCtrl.cur_stage.hero_layer, base.transform, 5f);
			if (this._target != null)
			{
				// Spotting a hero within 5 only sets the frightened flag this tick, and fleeing
				// starts next tick.
				this._isFrightened = true;
				this._monsterAnim.discover();
			}
			else
			{
				if (this._normalIdleTime > 0f)
				{
					this._normalIdleTime -= Time.deltaTime;
					this._monsterAnim.idle();
					return;
				}
				if (this._normalMoveTime > 0f)
				{
					this._normalMoveTime -= Time.deltaTime;
					if (this._monsterAnim.move())
					{
						// Walks at MoveSpeed along the angle _normalMoveDir in radians. For
						// example, 1.57 moves almost straight along +y.
						this._monster.moveHandler.offset_x = this._monster.MoveSpeed * Mathf.Cos(this._normalMoveDir);
						this._monster.moveHandler.offset_y = this._monster.MoveSpeed * Mathf.Sin(this._normalMoveDir);
						if (this._monster.moveHandler.offset_x * this._monster.getDir() < 0f)
						{
							this._monster.moveHandler.needTurn = true;
							return;
						}
					}
				}
				else
				{
					// When both timers run out, a new cycle is drawn with int ranges whose max is
					// excluded. That gives 3–5 s idle, 1–3 s moving, and an angle from -3.13 to
					// 3.13 in steps of 0.01.
					this._normalIdleTime = (float)UnityEngine.Random.Range(3, 6);
					this._normalMoveTime = (float)UnityEngine.Random.Range(1, 4);
					this._normalMoveDir = (float)UnityEngine.Random.Range(0, 314) / 100f;
					if (UnityEngine.Random.Range(0, 2) == 0)
					{
						this._normalMoveDir *= -1f;
					}
				}
			}
		}

		private void FrightenedMove()
		{
			if (this._target == null)
			{
				this._target = MyAI.getNearestTransform(this._ddSystem.stageCtrl.cur_stage.hero_layer, base.transform, 5f);
			}
			if (this._target == null)
			{
				this._isFrightened = false;
				return;
			}
			if (this._monster.moveHandler.isBlock())
			{
				// Only continuous blocking counts, because any unblocked tick resets the timer.
				this._blockTimer += Time.deltaTime;
				if (this._blockTimer > this._maxBlockTime)
				{
					Debug.Log("Block enough");
					this._isNeedDig = true;
					return;
				}
			}
			else
			{
				this._blockTimer = 0f;
			}
			if (this._frightenedMoveDis > this._maxFrightenedMoveDis)
			{
				Debug.Log("Move enough");
				this._isNeedDig = true;
				return;
			}
			if (this._monsterAnim.run())
			{
				// It flees along the line from the target to itself at three times MoveSpeed, and
				// the distance covered counts toward the limit of 8. For example, MoveSpeed 2
				// covers 6 per second, which is about 1.3 s of running.
				Vector2 normalized = (base.transform.position - this._target.position).normalized;
				Vector2 fleeVelocity = this._monster.MoveSpeed * normalized * 3f;
				this._frightenedMoveDis += fleeVelocity.magnitude * Time.deltaTime;
				this._monster.moveHandler.offset_x = fleeVelocity.x;
				this._monster.moveHandler.offset_y = fleeVelocity.y;
				if (this._monster.moveHandler.offset_x * this._monster.getDir() < 0f)
				{
					this._monster.moveHandler.needTurn = true;
				}
			}
		}

		private void Dig()
		{
			Debug.Log("Dig");
			// If the dig animation starts, the base hardness takes the fell-down value and the AI
			// stops. Otherwise it idles and retries next tick.
			if (this._monsterAnim.skill())
			{
				this._monster.m_beAttackedHardValueBase = this._monster.m_fellDownHadValueBase;
				this._isStopAi = true;
				return;
			}
			this._monsterAnim.idle();
		}

		private DDSystem _ddSystem;

		private MonsterAnim _monsterAnim;

		private Monster _monster;

		private Transform _target;

		private bool _isFrightened;

		private bool _isNeedDig;

		private bool _isStopAi;

		private float _delayStartAITimer = 1f;

		private float _normalIdleTime;

		private float _normalMoveTime = 2f;

		private float _normalMoveDir;

		private float _maxFrightenedMoveDis = 8f;

		private float _frightenedMoveDis;

		private float _maxBlockTime = 2f;

		private float _blockTimer;
	}
}
