/*
 * Shows a skip prompt with localized text and a key icon that matches the current input device,
 * then pulses both between opaque and transparent. ShowTips fills in the text and key info and
 * starts the effect. Update then alternates a fade phase lasting transparentTime with a hold phase
 * lasting waitTime. HideTips deactivates the object and stops the effect.
 */
using InControl;
using OPS.Obfuscator.Attribute;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex
{
	public class AnimSkip : MonoBehaviour
	{
		private void Start()
		{
			// Only looked up when unset, because ShowTips can run before Start and assign it
			// itself.
			if (this.ddSystem == null)
			{
				this.ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
			}
		}

		private void Update()
		{
			if (!this.isShowEffect)
			{
				return;
			}
			if (!this.isWait)
			{
				this.transparentTimer += Time.deltaTime;
				if (this.transparentTimer >= this.transparentTime)
				{
					this.transparentTimer = 0f;
					this.isWait = true;
				}
				// alpha = |cos(t/T·π)| goes from 1 at t=0 to 0 at half the phase and back to 1.
				// Example: t=0.25 with T=1 gives about 0.71. On the frame the phase ends, the
				// timer is zeroed first, so alpha is 1 and the hold phase keeps full opacity.
				float alpha = Mathf.Cos(this.transparentTimer / this.transparentTime * Mathf.PI);
				alpha = Mathf.Abs(alpha);
				Color color = this.tips_text.color;
				color.a = alpha;
				this.tips_text.color = color;
				this.key_obj.GetComponent<KeySpriteUI>().SetAlpha(alpha);
			}
			else
			{
				this.waitTimer += Time.deltaTime;
				if (this.waitTimer >= this.waitTime)
				{
					this.isWait = false;
					this.waitTimer = 0f;
				}
			}
		}

		[DoNotRename]
		public void ShowTips()
		{
			if (this.ddSystem == null)
			{
				this.ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
			}
			if (this.tips_text == null)
			{
				this.tips_text = base.transform.Find("tips_text").GetComponent<TextMeshProUGUI>();
			}
			// Any connected InControl device counts as a joystick, so the icon shows the
			// controller binding for EXIT rather than the keyboard one.
			if (InputManager.Devices.Count > 0)
			{
				this.isUseJoystick = true;
			}
			else
			{
				this.isUseJoystick = false;
			}
			base.gameObject.SetActive(true);
			this.tips_text.text = UITextCtrl.Instance.skip_str[GameSettingMgr.singleton.language];
			if (this.isUseJoystick)
			{
				this.key_obj.GetComponent<KeySpriteUI>().SetInfo(this.ddSystem.inputMapping.GetJoystickInfo(InputController.KeyType.EXIT));
			}
			else
			{
				this.key_obj.GetComponent<KeySpriteUI>().SetInfo(this.ddSystem.inputMapping.GetKeyInfo(InputController.KeyType.EXIT));
			}
			// The timer is reset only when the effect was not already running, so repeated calls
			// don't restart the pulse mid-phase.
			if (!this.isShowEffect)
			{
				this.isShowEffect = true;
				this.transparentTimer = 0f;
			}
		}

		public void HideTips()
		{
			base.gameObject.SetActive(false);
			this.isShowEffect = false;
			this.transparentTimer = 0f;
		}

		private float transparentTime = 1f;

		private float waitTime = 0.8f;

		private DictionaryOfGameLanguageAndString skip_tips;

		private TextMeshProUGUI tips_text;

		public Transform key_obj;

		private bool isUseJoystick;

		private DDSystem ddSystem;

		private float transparentTimer;

		private float waitTimer;

		private bool isWait;

		private bool isShowEffect;
	}
}
