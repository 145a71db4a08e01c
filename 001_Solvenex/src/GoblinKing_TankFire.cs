/*
 * Spawns bomb projectiles at the tank's damage point whenever bornFlyBomb is invoked. Each bomb
 * receives a seed equal to the owning monster's sync seed plus a running counter, so successive
 * bombs get different seeds. The bomb's damage comes from the king AI. The counter is saved and
 * restored through the state-saving interface, with registration on enable and removal on disable,
 * so seeds continue from where they left off after a restore.
 */
using UnityEngine;
using ND;
using DrareRix;
using OPS.Obfuscator.Attribute;
using Photon.Pun;

namespace Solvenex {
	public class GoblinKing_TankFire : MonoBehaviour, IStateSaveable
	{
		public GoblinKing_AI king_ai ;
		public GameObject bomb_prefab ;

		private DDSystem ddSystem;
		private Transform damageObject ;
		private PhotonView pun_ent;

		private int counter;

		void OnEnable()
		{
			LudeoManager.Instance?.RegisterStateSaveable(this);
		}
		
		void OnDisable()
		{
			LudeoManager.Instance?.DeregisterStateSaveable(this);
		}
	
		/// <summary>
		/// Requires an object named "system" with a DDSystem, a "noumenon/damageObject" child and a
		/// PhotonView on the parent; a missing one leaves a null that the spawn methods
		/// dereference.
		/// </summary>
		void Start () {
			ddSystem = GameObject.Find("system").GetComponent<DDSystem> ();
			damageObject = transform.Find ("noumenon/damageObject") ;
			pun_ent = transform.parent.GetComponent<PhotonView>() ;
		}
	
		[DoNotRename]
		void bornFlyBomb() {
            EntityStatePun statePun = pun_ent.GetComponent<Monster>().entity_state;
            // With sync_seed 100, the first three bombs get seeds 100, 101 and 102.
            OnEventBornFlyBomb(statePun.sync_seed + counter);
            counter += 1;
		}

		void OnEventBornFlyBomb(int seed) {
			GameObject bomb = Instantiate (bomb_prefab);
			// Stripping the clone suffix keeps the spawned object's name equal to the prefab's
			// name.
			bomb.name = bomb.name.Replace ("(Clone)", "");
			bomb.GetComponent<FlyingObj>().seed = seed;
			// Parented to the stage's temporary-objects layer. Objects there named with "Bomb"
			// survive the boss-side cleanup in GoblinKing_TileLooping.Update.
			bomb.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
			bomb.transform.position = damageObject.position;

			var info = bomb.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>() ;
			info.damage = king_ai.tank_bomb_damage ;
			// Uses the same hard value as the tank's axe.
			info.hard_value = 1000 ;
		}
		
		public void SetSaveState(TorritroStateObject saveDict)
		{
			// Only the counter is state; path and key identify this object on restore.
			saveDict.SetAttribute("counter", counter);
			saveDict.SetAttribute("path", Utility.ParseToLudeoNull(Utility.GetGameObjectPath(GetRootObject())));
			saveDict.SetAttribute("key", Utility.ParseToLudeoNull(GetKey()));
		}
		
		public void PreRestoreState(TorritroStateObjectRestore saveDict)
		{
		}
		
		public void RestoreState(TorritroStateObjectRestore saveDict)
		{
			saveDict.TryGetAttribute("counter", out counter);
		}
		
		public GameObject GetRootObject()
		{
			return gameObject;
		}
		
		public string GetKey()
		{
			return Utility.GetGameObjectPath(gameObject, true, true);
		}
		
	}
}
