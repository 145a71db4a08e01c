/*
 * Displays boss health bars, a portrait and a shaking stage-change dialog. SetBossStatus stores
 * the boss list and its count. Each frame, Update fills one bar per boss, and while shaking,
 * UpdateShakeDialog jitters the dialog around its saved position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex
{
	public class BossStatusUI : MonoBehaviour
	{
		private void Start()
		{
			this.dialog = base.transform.Find("dialog_bg/dialog").GetComponent<Image>();
			this.dialog_bg = base.transform.Find("dialog_bg");
			// Saved so that shake offsets are applied relative to the resting position.
			this.origin_pos = this.dialog_bg.localPosition;
		}

		private void Update()
		{
			if (this.boss_count > 0)
			{
				for (int i = 0; i < this.boss_count; i++)
				{
					Monster monster = this.boss_list[i];
					// Fill is CurrentHp/maxHp; for example, 300 of 1200 gives 0.25. Bosses beyond
					// the length of hpBar_list are skipped.
					float fillAmount = (float)monster.propertiesInspector.CurrentHp / (float)monster.propertiesInspector.maxHp;
					if (i < this.hpBar_list.Count)
					{
						this.hpBar_list[i].fillAmount = fillAmount;
					}
				}
			}
			if (this.isShake)
			{
				this.UpdateShakeDialog();
			}
		}

		public void SetBossStatus(List<Monster> boss, Sprite portrait, Vector2 portrait_pos)
		{
			this.boss_list = boss;
			this.boss_count = boss.Count;
			this.head_portrait.sprite = portrait;
			this.head_portrait.GetComponent<RectTransform>().anchoredPosition = portrait_pos;
			this.head_portrait.SetNativeSize();
		}

		public void ChangeBoss(List<Monster> boss)
		{
			this.boss_list = boss;
			this.StateChange();
		}

		public void StateChange()
		{
			this.dialog_bg.gameObject.SetActive(true);
			int index = UnityEngine.Random.Range(0, this.change_stage_dialog.Count);
			this.dialog.sprite = this.change_stage_dialog[index];
			// Shows a randomly chosen dialog sprite and shakes it for one second.
			this.shakeTimer = 1f;
			this.isShake = true;
		}

		private void UpdateShakeDialog()
		{
			if (!this.isShake)
			{
				return;
			}
			this.shakeTimer -= Time.deltaTime;
			if (this.shakeTimer > 0f)
			{
				// Offsets of up to 7 units in x and y are applied each frame. Once the timer runs
				// out, the dialog is hidden and put back. isShake stays true, so later frames
				// repeat that branch.
				Vector3 shakeOffset = UnityEngine.Random.insideUnitCircle * 7f;
				this.dialog_bg.localPosition = this.origin_pos + shakeOffset;
			}
			else
			{
				this.dialog_bg.gameObject.SetActive(false);
				this.dialog_bg.localPosition = this.origin_pos;
			}
		}

		public int getBossListCount()
		{
			return this.boss_count;
		}

		public List<Image> hpBar_list;

		public Image head_portrait;

		private List<Monster> boss_list;

		private int boss_count;

		public List<Sprite> change_stage_dialog;

		private Image dialog;

		private Transform dialog_bg;

		private bool isShake;

		private Vector3 origin_pos;

		private float shakeTimer;
	}
}
