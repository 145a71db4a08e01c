/*
 * Portal component that holds a summoned NPC and a fire environment object. Its methods start the
 * NPC's summon after a one-second delay, hide the NPC, and apply camera vignettes that differ only
 * in their second argument (0.2 or 0.5). They also turn on the fire object and play a burning
 * sound.
 */
using System.Collections;
using UnityEngine;
using OPS.Obfuscator.Attribute;
using Solvenex;

namespace Solvenex
{
public class ChapterFinal_portal : MonoBehaviour

    {
	public ChapterFinal_DeathNpc monster;

	public GameObject fire_enviroment;

    private void Start()
    {
    }
		[DoNotRenameAttribute]
		private IEnumerator summonMonster()
		{
			yield return new WaitForSeconds(1f);
			this.monster.beginSummon();
			yield break;
		}

		public void HideMonster()
		{
			this.monster.BeginHideMonster();
		}

		[DoNotRenameAttribute]
		private void vignetteCamTiny()
		{
			Camera.main.GetComponent<CameraEffectCtrl>().vignetteCamera(5f, 0.2f, true);
		}

		[DoNotRenameAttribute]
		private void vignetteCam()
		{
			Camera.main.GetComponent<CameraEffectCtrl>().vignetteCamera(5f, 0.5f, true);
		}

		[DoNotRenameAttribute]
		private void bornFire()
		{
			this.fire_enviroment.SetActive(true);
			GameObject.Find("system").GetComponent<DDSystem>().audioMgr.playSoundEffect("fire_environmentBurning", true, false, true);
		}
	}
}
