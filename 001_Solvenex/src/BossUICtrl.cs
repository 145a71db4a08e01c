/*
 * Runs the boss intro sequence and the boss status panel. SetBossPainting hides the game UI and
 * loads the painting sprites. StartBossPainting plays the "actived" animation and blurs the camera
 * after half a second. PaintingEnd, reached directly or through StopPainting on a skip, restores
 * the UI, removes the blur, shows the status and notifies BossStageCtrl. The status panel is a
 * BossStatusUI instantiated from a prefab chosen by boss count, and it is shown or hidden by
 * moving it on or off screen.
 */
using OPS.Obfuscator.Attribute;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex
{
	public class BossUICtrl : MonoBehaviour
	{
		private void Start()
		{
			this.animator = base.GetComponent<Animator>();
			this.ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
			this.animSkip = base.transform.Find("SkipTips").GetComponent<AnimSkip>();
		}

		public void SetBossPainting(Sprite painting, Sprite intro)
		{
			UIMgr.Instance.gameUI.Hide();
			UIMgr.Instance.bloodEdg.Hide();
			Image introImage = this.boss_intro.GetComponent<Image>();
			introImage.sprite = intro;
			introImage.SetNativeSize();
			Image paintingImage = this.boss_painting.GetComponent<Image>();
			paintingImage.sprite = painting;
			paintingImage.SetNativeSize();
		}

		public void SetBossStatus(List<Monster> boss, Sprite portrait, Vector2 portrait_pos)
		{
			GameObject statusPrefab = null;
			// Two bosses use BossStatus_1, three use BossStatus_2, and any other count uses the
			// default BossStatus.
			if (boss.Count == 2)
			{
				statusPrefab = (Resources.Load("UI/Game/BossStatus_1") as GameObject);
			}
			else if (boss.Count == 3)
			{
				statusPrefab = (Resources.Load("UI/Game/BossStatus_2") as GameObject);
			}
			else
			{
				statusPrefab = (Resources.Load("UI/Game/BossStatus") as GameObject);
			}
			// An existing panel is reused only if it was built for the same boss count; otherwise
			// it is destroyed and a new one is created from the chosen prefab.
			if (this.bossStatus != null && this.bossStatus.getBossListCount() != boss.Count)
			{
				UnityEngine.Object.Destroy(this.bossStatus.gameObject);
				this.bossStatus = null;
			}
			if (this.bossStatus == null)
			{
				this.bossStatus = UnityEngine.Object.Instantiate<GameObject>(statusPrefab).GetComponent<BossStatusUI>();
			}
			this.bossStatus.SetBossStatus(boss, portrait, portrait_pos);
			this.bossStatus.transform.SetParent(base.transform);
			this.bossStatus.transform.localScale = new Vector3(0.9f, 0.9f, 1f);
		}

		public void ChangeBoss(List<Monster> boss)
		{
			if (this.bossStatus != null)
			{
				this.bossStatus.ChangeBoss(boss);
			}
			this.ShowBossStatus();
		}

		public void StartBossPainting()
		{
			this.animator.CrossFade("actived", 0.1f);
			// Started by name so that StopPainting can cancel it with StopCoroutine by the same
			// name.
			base.StartCoroutine("BlurCamera");
		}

		private IEnumerator BlurCamera()
		{
			yield return new WaitForSeconds(0.5f);
			this.ddSystem.camCtrl.blurCamera(true);
			yield break;
		}

		[DoNotRename]
		private void PaintingEnd()
		{
			UIMgr.Instance.gameUI.Show();
			UIMgr.Instance.bloodEdg.Show();
			this.ddSystem.camCtrl.blurCamera(false);
			this.ShowBossStatus();
			GameObject.Find("BossStageCtrl").GetComponent<BossStageCtrl>().PaintingEnd();
		}

		public void HideBossStatus()
		{
			base.gameObject.SetActive(false);
			if (this.bossStatus != null)
			{
				// Hidden by moving it far off screen rather than deactivating it; ShowBossStatus
				// moves it back to (-365, 95).
				this.bossStatus.GetComponent<RectTransform>().anchoredPosition = new Vector2(-10000f, -1000f);
			}
		}

		public void HideBossStatusUI()
		{
			if (this.bossStatus != null)
			{
				this.bossStatus.GetComponent<RectTransform>().anchoredPosition = new Vector2(-10000f, -1000f);
			}
		}

		public void ShowBossStatus()
		{
			base.gameObject.SetActive(true);
			if (this.animSkip != null)
			{
				this.animSkip.HideTips();
			}
			if (this.bossStatus != null)
			{
				this.bossStatus.GetComponent<RectTransform>().anchoredPosition = new Vector2(-365f, 95f);
			}
		}

		public void ShowSkipTips()
		{
			this.animSkip.ShowTips();
		}

		public void StateChange()
		{
			if (this.bossStatus != null)
			{
				this.bossStatus.StateChange();
			}
		}

		public void StopPainting()
		{
			AnimatorStateInfo currentAnimatorStateInfo = this.animator.GetCurrentAnimatorStateInfo(0);
			// Jumps to the end of "actived" unless it is already in that state past 90%. It then
			// cancels a pending blur before PaintingEnd turns the blur off, so a late coroutine
			// can't re-blur the camera.
			if (currentAnimatorStateInfo.fullPathHash != Animator.StringToHash("Base Layer.actived") || currentAnimatorStateInfo.normalizedTime < 0.9f)
			{
				this.animator.Play("actived", 0, 1f);
			}
			base.StopCoroutine("BlurCamera");
			this.PaintingEnd();
		}

		public RectTransform boss_intro;

		public RectTransform boss_painting;

		private Animator animator;

		private DDSystem ddSystem;

		private BossStatusUI bossStatus;

		private AnimSkip animSkip;
	}
}
