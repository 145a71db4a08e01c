/*
 * Makes a monster drop a bomb prop when it dies. On `Start` it switches the sibling
 * `AI_Goblin_Bomber` into its bomb-attack state and finds the `DDSystem` on the object named
 * "system". On the master client, `Update` watches the monster. Once it is no longer alive,
 * `DropBomb` waits half a second and then, 80 times in 100, asks the props drop system for an
 * active bomb. `isHadDropped` is saved and restored, so a reload after the death does not roll
 * again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ND;
using Photon.Pun;
using DrareRix;

namespace Solvenex
{
	public class AI_Boss_GoblinFortress_BomberFighter : MonoBehaviour, IStateSaveable
	{
		#region private
		private Monster monster;
        private DDSystem ddSystem;
        private bool isHadDropped;
        #endregion
				
		void OnEnable()
        {
            LudeoManager.Instance?.RegisterStateSaveable(this);
        }

        void OnDisable()
        {
            LudeoManager.Instance?.DeregisterStateSaveable(this);
        }

        private void Start()
		{
            monster = GetComponent<Monster>();
            // This requires a scene object named exactly "system" that carries a `DDSystem`.
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            GetComponent<AI_Goblin_Bomber>().SetStateToBombAtk();
        }
		
		private void Update()
		{
			if (!PhotonNetwork.IsMasterClient)
			{
				return;
			}
            if (isHadDropped)
            {
                return;
            }
			if(!monster.photonView.isActived)
			{
				return;
			}
            if (!monster.IsAlive)
            {
                // The flag is set before the coroutine starts, so the drop is attempted once per
                // death.
                isHadDropped = true;
                StartCoroutine(DropBomb());
            }
        }

        private IEnumerator DropBomb()
        {
            yield return new WaitForSeconds(0.5f);
            // `Random.Range` with ints excludes the upper bound, giving 0–99. Values 0–79 pass,
            // which is 80 of the 100.
            if (Random.Range(0, 100) < 80)
            {
                // `localPosition` is passed rather than the world position.
                ddSystem.itemDropSys.props_dropSys.GetActivePropsByType(transform.localPosition, Props.ActiveCategory.Bomb);
            }
        }

        public void SetSaveState(TorritroStateObject saveDict)
        {
			saveDict.SetAttribute("isHadDropped", isHadDropped);

			saveDict.SetAttribute("path", Utility.ParseToLudeoNull(Utility.GetGameObjectPath(GetRootObject(), true, false)));
            saveDict.SetAttribute("key", Utility.ParseToLudeoNull(GetKey()));
        }

        public void PreRestoreState(TorritroStateObjectRestore saveDict)
        {
        }

        public void RestoreState(TorritroStateObjectRestore saveDict)
        {
			saveDict.TryGetAttribute("isHadDropped", out isHadDropped);
        }

        public GameObject GetRootObject()
        {
            return this.gameObject;
        }

        public string GetKey()
        {
            return Utility.GetGameObjectPath(this.gameObject, true, true);
        }
    }
}
