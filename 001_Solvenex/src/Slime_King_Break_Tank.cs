/*
 * Runs a scripted boss scene: on start the slime king is held in its "unactivated" state, and a
 * coroutine waits until every client has finished loading the scene. It then starts the goblin
 * boss animation, brings the slime king out under the boss, bursts the tank into fragments and
 * knocks the goblins down. Finally it destroys the boss object. StopAnim cuts the sequence short:
 * it plays "born" only if the slime king is still unactivated, then destroys the boss.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
	public class Slime_King_Break_Tank : MonoBehaviour
	{
		/// <summary>
		/// Seconds between starting the boss's animation and playing the slime king's "born" state.
		/// </summary>
		public float slimeKing_born_delay_timer;
		public GameObject goblinBoss_object;
		public GameObject tank_obj;
		public Animator goblin_king_anim;
		public Animator goblin_drudgery_1_anim;
		public Animator goblin_drudgery_2_anim;
		public Animator goblin_drudgery_3_anim;
		public Animator slime_king_anim;
		public List<GameObject> m_breakFragmentList;

		private DDSystem ddSystem;

		private ParticleSystem[] particle_system_arr;

        // Start is called before the first frame update
        void Start()
        {
			ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
			particle_system_arr = GetComponentsInChildren<ParticleSystem>();
			slime_king_anim.Play("unactivated");
			breakTank();
        }

        // Update is called once per frame
        void Update()
        {
        }

		public void breakTank()
		{
			// Started by name so that StopAnim can stop it with the same string.
			StartCoroutine("BreakTankProcess");
		}

		public void StopAnim()
		{
			StopCoroutine("BreakTankProcess");

			// Checks layer 0 only; a slime king already past "unactivated" keeps its current
			// state.
			if(slime_king_anim.GetCurrentAnimatorStateInfo(0).fullPathHash == Animator.StringToHash("Base Layer.unactivated"))
			{
				slime_king_anim.Play("born");
			}

			// Unparented first so it leaves the hierarchy at once, because Destroy only takes
			// effect later in the frame.
			goblinBoss_object.transform.parent = null;
			GameObject.Destroy(goblinBoss_object);
		}

		IEnumerator BreakTankProcess()
		{
			// Polls every 0.1 s with no timeout, so the scene never starts if loading never
			// completes.
			while(true)
			{
				if(ddSystem.stageCtrl.isEveryClientsLoadSceneOver){
					break;
				}
				yield return new WaitForSeconds(0.1f);
			}

			slime_king_anim.Play("unactivated");
			yield return new WaitForSeconds(0.1f);
			slime_king_anim.Play("unactivated");
			goblinBoss_object.GetComponent<GoblinKing_AI>().StartAnim();

			yield return new WaitForSeconds(slimeKing_born_delay_timer);
			slime_king_anim.Play("born");

			Vector3 new_pos = goblinBoss_object.transform.position;
			new_pos.y -= 0.01f;
			// Places the slime king at the boss's position, 0.01 lower on y.
			slime_king_anim.transform.position = new_pos;

			slime_king_anim.GetComponent<Entity>().changeDir(-1);
			yield return new WaitForSeconds(0.3f);

			goblinBoss_object.GetComponent<GoblinKing_AI>().StopAllCoroutines();

			// Two explosion sounds are requested per particle system, so three systems give six
			// calls.
			for(int i=0; i<particle_system_arr.Length; i++)
			{
				particle_system_arr[i].Play();
				ddSystem.audioMgr.playSoundEffect(AudioCategory.explode.ToString(), false, false, true);
				ddSystem.audioMgr.playSoundEffect(AudioCategory.explode.ToString(), false, false, true);
			}

			Vector3 player_pos = tank_obj.transform.position;
			//碎片初始化
			foreach(GameObject go in m_breakFragmentList)
			{
				float positionX = UnityEngine.Random.Range(-3f, 3f);
				float speedY = UnityEngine.Random.Range(2f, 3f);
				float positionY = UnityEngine.Random.Range(-1f, 1f);
				// Fragments start within ±3 on x and ±1 on y around the tank. A negative x offset
				// flips the sideways push: for example, positionX = -1.5 gives speedX in [-7, -3].
				// speedY is at least 2, so the last Init argument is false.
				Vector3 position = player_pos + new Vector3(positionX, positionY, 0);
				Vector3 initianVelocity = new Vector3(0, speedY, 0);
				int xDir = 1;
				if(positionX < 0)
				{
					xDir = -1;
				}
				float speedZ = UnityEngine.Random.Range(-2f, 2f);
				float speedX = UnityEngine.Random.Range(3f, 7f)*xDir;
				Vector3 acceleration = new Vector3(speedX, speedY, speedZ);
				GameObject newGameObject = GameObject.Instantiate(go) as GameObject;
				newGameObject.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
				newGameObject.transform.position = position;
				newGameObject.GetComponent<PhysicalSimulate>().Init(initianVelocity, acceleration, speedY < 0);
			}

			// After 0.2 s the tank is hidden. The drudgeries die 1 s later, and the boss is
			// removed 3 s after that.
			yield return new WaitForSeconds(0.2f);

			tank_obj.gameObject.SetActive(false);

			goblin_king_anim.Play("die");
			goblin_drudgery_1_anim.Play("beKnockedDown");
			goblin_drudgery_2_anim.Play("beKnockedDown");
			goblin_drudgery_3_anim.Play("beKnockedDown");

			yield return new WaitForSeconds(1.0f);

			goblin_drudgery_1_anim.Play("die");
			goblin_drudgery_2_anim.Play("die");
			goblin_drudgery_3_anim.Play("die");

			yield return new WaitForSeconds(3f);
			goblinBoss_object.transform.parent = null;
			GameObject.Destroy(goblinBoss_object);
		}

		private const float col_speed = 2f;

		private const float row_speed = 6f;
	}
}
