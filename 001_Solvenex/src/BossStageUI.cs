/*
 * Holds the per-stage boss setup and feeds it to the shared boss UI controller reached through
 * UIMgr. Start activates that controller. On the first Update, Init passes it the painting, the
 * intro sprite for the current language and the boss status data. The remaining public methods
 * forward skip, painting and status commands to it.
 */
using OPS.Obfuscator.Attribute;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
	public class BossStageUI : MonoBehaviour
	{
		private void Start()
		{
			UIMgr.Instance.bossUICtrl.gameObject.SetActive(true);
		}

		private void Update()
		{
			// Init runs once, on the first frame, guarded by isInit.
			if (!this.isInit)
			{
				this.Init();
			}
		}

		private void Init()
		{
			this.isInit = true;
			UIMgr.Instance.bossUICtrl.SetBossPainting(this.boss_painting, this.boss_intro_sprite_dict[GameSettingMgr.singleton.language]);
			UIMgr.Instance.bossUICtrl.SetBossStatus(this.boss_list, this.boss_portrait_list, this.boss_portrait_pos_list);
		}

		public void HideBossUI()
		{
			if (UIMgr.Instance.bossUICtrl == null)
			{
				return;
			}
			// The controller call is repeated once per boss in boss_list.
			for (int i = 0; i < this.boss_list.Count; i++)
			{
				UIMgr.Instance.bossUICtrl.HideBossStatus();
			}
		}

		public void HideBossStatusUI()
		{
			if (UIMgr.Instance.bossUICtrl == null)
			{
				return;
			}
			for (int i = 0; i < this.boss_list.Count; i++)
			{
				UIMgr.Instance.bossUICtrl.HideBossStatusUI();
			}
		}

		[DoNotRename]
		public void ShowTips()
		{
			UIMgr.Instance.bossUICtrl.ShowSkipTips();
		}

		public void ReShowBossStatus()
		{
			// The status is rebuilt and shown only if at least one boss is still alive; otherwise
			// nothing changes.
			bool isAnyBossAlive = false;
			foreach (Monster monster in this.boss_list)
			{
				if (monster.IsAlive)
				{
					isAnyBossAlive = true;
				}
			}
			if (isAnyBossAlive)
			{
				UIMgr.Instance.bossUICtrl.SetBossStatus(this.boss_list, this.boss_portrait_list, this.boss_portrait_pos_list);
				UIMgr.Instance.bossUICtrl.ShowBossStatus();
			}
		}

		public void StartBossPainting()
		{
			UIMgr.Instance.bossUICtrl.StartBossPainting();
		}

		public void StopBossPainting()
		{
			UIMgr.Instance.bossUICtrl.StopPainting();
		}

		public Vector2 boss_portrait_pos_list;

		public Sprite boss_portrait_list;

		public List<Monster> boss_list;

		public Sprite boss_intro;

		public DictionaryOfGameLanguageAndSprite boss_intro_sprite_dict;

		public Sprite boss_painting;

		private bool isInit;
	}
}
