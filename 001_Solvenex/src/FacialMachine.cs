/*
 * A paid interaction that rerolls a hero's appearance. The interacting side checks the hero's bag,
 * takes the price and sends a random seed to every client. Each client stores the seed, freezes
 * that hero's input, shows an effect and, after a timer, rebuilds the appearance from that seed,
 * so all clients get the same face. It then refreshes the portrait and restores input.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using System.Collections;
using Photon.Realtime;

namespace Solvenex
{
	public class FacialMachine : SceneItem
	{
		/// <summary>
		/// Puts price into the intro text for the current language.
		/// </summary>
		public override string GetItemIntro(string player_name)
		{
			return String.Format(itemIntro[GameSettingMgr.singleton.language], price);
		}
		// 此接口被动调用。
		public override void Interaction(int playerId)
		{
			base.Interaction(playerId);

			Hero hero = PhotonView.Find(playerId).GetComponent<Hero>();
			BagSystem bag = ddSystem.bagMgr.GetBagSystem(hero.NetId);
			// A hero without enough money only gets a complaint line; nothing is charged and no
			// RPC is sent.
			if (bag.GetMoney() >= price)
			{
				bag.AddMoneyOnServer(-price, true);
				base.Interaction(playerId);
				photonView.RPC("OnEventChangeFacialSeeded", RpcTarget.All, playerId, UnityEngine.Random.Range(int.MinValue, int.MaxValue));
			}
			else
			{
				hero.NotEnoughMoneyTalk();
			}

		}

		[PunRPC]
		private void OnEventChangeFacialSeeded(int playerId, int seed)
		{
			facialSeed = seed;
			OnEventChangeFacial(playerId);
		}

		// 直接调用 OnEvent 接口。
		[PunRPC]
		protected void OnEventChangeFacial(int playerId)
		{
			PhotonView component = PhotonView.Find(playerId);
			Hero player = component.GetComponent<Hero>();
			// 禁止角色行动
			player.IgnoreInput(true);
			// 出特效
			GameObject ef = ddSystem.effectsMgr.getEffectByName("colorExplodeEffect");
			ef.transform.parent = ddSystem.stageCtrl.cur_stage.effect_layer;
			Vector3 pos = player.transform.position;
			pos.y -= 0.1f;
			ef.transform.position = pos;

			StartCoroutine(ChangeFacialTimer(component.GetComponent<Hero>()));
		}

		// 延时函数
		private IEnumerator ChangeFacialTimer(Hero hero)
		{
			// The seed is copied before waiting, so a seed arriving later from another use does
			// not change this result.
			int seed = facialSeed;
			yield return new WaitForSeconds(0.5f);
			// The seed is chosen once by the caller and shared with all clients.
			hero.GetComponent<HumanAppearance>().ResetAppearent(seed);
			yield return new WaitForSeconds(0.5f);
			hero.SendMessage("ChangeheadPortrait", SendMessageOptions.DontRequireReceiver);
			// 恢复角色操作
			hero.IgnoreInput(false);

			yield break;
		}

		public int price = 1;

		private int facialSeed;
	}
}
