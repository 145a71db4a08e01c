/*
 * Tints a screen-edge image red according to the health of locally owned heroes, and flashes it
 * when one of them is hit. It subscribes to CharacterBeAttackedSub in Start and unsubscribes in
 * OnDestroy. onNotify routes hit events to BeAttack, which sets a flag that Update reads. Each
 * frame, Update either derives a steady alpha from the owned hero with the lowest current HP,
 * optionally adding a heartbeat pulse, or plays a short flash on top of the last steady color.
 * Show and Hide move the object on or off screen and start or stop the looping heartbeat sound.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex
{
	public class BloodEdg : MonoBehaviour, Observer
	{
		private void Start()
		{
			CharacterBeAttackedSub.GetInstance().addObserver(this);
			this.ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
			this.edgImage = base.transform.Find("edg").GetComponent<Image>();
			// Gives the edge image this object's size so the tint covers the same area.
			this.edgImage.GetComponent<RectTransform>().sizeDelta = base.GetComponent<RectTransform>().sizeDelta;
		}

		public void onNotify(ObEvent obEvent)
		{
			if (obEvent.type == ObEventType.CharacterBeAttacked)
			{
				AttackInfo attackInfo = (AttackInfo)obEvent.obj;
				// The hero comes from the event's injurer, and BeAttack ignores heroes not owned
				// locally.
				this.BeAttack(attackInfo.injurer.GetComponent<Hero>());
			}
		}

		private void Update()
		{
			bool hasOwnedHero = false;
			foreach (Hero hero in this.ddSystem.heros)
			{
				if (!(hero == null) && hero.IsOwner)
				{
					hasOwnedHero = true;
					break;
				}
			}
			// With no owned hero, the image keeps its last color and no flash advances.
			if (!hasOwnedHero)
			{
				return;
			}
			if (!this.m_isBeAttack)
			{
				Hero lowestHpHero = null;
				foreach (Hero hero in this.ddSystem.heros)
				{
					if (!(hero == null) && hero.IsOwner)
					{
						if (lowestHpHero == null)
						{
							lowestHpHero = hero;
						}
						else if (hero.propertiesInspector.CurrentHp < lowestHpHero.propertiesInspector.CurrentHp)
						{
							lowestHpHero = hero;
						}
					}
				}
				// The hero is chosen by absolute CurrentHp, not by ratio, but the ratio of that
				// hero decides the tint.
				float hpRatio = (float)lowestHpHero.propertiesInspector.CurrentHp / (float)lowestHpHero.propertiesInspector.maxHp;
				if (hpRatio < 0.5f)
				{
					// Alpha grows as HP drops below half: cos(r·π/2)·180/255. Example: r=0.25
					// gives 0.92·0.71 ≈ 0.65, r just under 0.5 gives about 0.5, and r=0 gives
					// about 0.71.
					this.startColor.a = Mathf.Cos(hpRatio * Mathf.PI / 2f) * (float)this.alphaMaxByHp / 255f;
				}
				else
				{
					this.startColor.a = 0f;
				}
				if (this.isPlayHeartbeat)
				{
					this.heartBeatTimer += Time.deltaTime;
					// Adds up to ±0.25 with a period of 1.02 s (twice heartBeatTime).
					// heartBeatTimer is never reset here, so the pulse keeps running across
					// frames.
					this.startColor.a = this.startColor.a + this.heartBeatAddAlpha * Mathf.Sin(Mathf.PI * this.heartBeatTimer / this.heartBeatTime);
				}
				this.edgImage.color = this.startColor;
			}
			else
			{
				this.blinkTimer += Time.deltaTime;
				// The flash adds red equal to half the steady alpha, plus an alpha that peaks at
				// 180/255 midway and returns to zero at blinkTime. startColor keeps its last
				// steady value during the flash.
				Color color = new Color(this.startColor.a / 2f, 0f, 0f, Mathf.Sin(this.blinkTimer / this.blinkTime * Mathf.PI) * (float)this.alphaMax / 255f) + this.startColor;
				this.edgImage.color = color;
				if (this.blinkTimer >= this.blinkTime)
				{
					this.m_isBeAttack = false;
				}
			}
		}

		public void IsPlayHeartBeat(bool isPlay)
		{
			this.isPlayHeartbeat = isPlay;
		}

		private void BeAttack(Hero hero)
		{
			if (!hero.IsOwner)
			{
				return;
			}
			this.m_isBeAttack = true;
			// A new hit restarts the flash from zero even while one is playing.
			this.blinkTimer = 0f;
		}

		private IEnumerator BloodChange()
		{
			float blinkTimer = 0f;
			for (;;)
			{
				blinkTimer += Time.deltaTime;
				Color color = new Color(this.startColor.a / 2f, 0f, 0f, Mathf.Sin(blinkTimer / this.blinkTime * Mathf.PI) * (float)this.alphaMax / 255f) + this.startColor;
				this.edgImage.color = color;
				if (blinkTimer >= this.blinkTime)
				{
					break;
				}
				yield return new WaitForEndOfFrame();
			}
			this.m_isBeAttack = false;
			yield break;
		}

		public void Hide()
		{
			base.transform.localPosition = this.farPos;
			if (this.isPlayHeartbeat)
			{
				this.ddSystem.audioMgr.stopSoundEffect("character_heartbeat");
			}
			this.edgImage.color = Color.clear;
			base.gameObject.SetActive(false);
		}

		public void Show()
		{
			base.transform.localPosition = Vector3.zero;
			if (this.isPlayHeartbeat)
			{
				this.ddSystem.audioMgr.playSoundEffect("character_heartbeat", true, false, true);
			}
			base.gameObject.SetActive(true);
		}

		private void OnDestroy()
		{
			this.ClearSelfFromSub();
		}

		public void ClearSelfFromSub()
		{
			CharacterBeAttackedSub.GetInstance().removeObserver(this);
		}

		private const float maxValue = 255f;

		private Color startColor = new Color(0.50980395f, 0f, 0f, 0f);

		private int alphaMax = 180;

		private int alphaMaxByHp = 180;

		private float heartBeatTime = 0.51f;

		private float heartBeatAddAlpha = 0.25f;

		private float blinkTime = 0.4f;

		private Vector3 farPos = new Vector3(5000f, 5000f, 5000f);

		private DDSystem ddSystem;

		private Image edgImage;

		private float heartBeatTimer;

		private bool isPlayHeartbeat;

		private float blinkTimer;

		private bool m_isBeAttack;
	}
}
