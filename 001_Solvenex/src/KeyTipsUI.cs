/*
 * Shows a hint: a key or button icon through KeySpriteUI beside a localized tip text. ShowInMenu
 * and ShowInGame differ only in which inputMapping lookup supplies the icon for key, joystick or
 * keyboard. With the effect on, Update fades the text and icon together. StopEffect ends the fade
 * and restores full opacity.
 */
using TMPro;
using UnityEngine;

namespace Solvenex
{
	public class KeyTipsUI : MonoBehaviour
	{
		public KeySpriteUI keySpriteUI;
		[System.NonSerialized] public DictionaryOfGameLanguageAndString tips_str;
		private readonly float transparentTime = 1f;
		private readonly float waitTime = 0.8f;
		public InputController.KeyType key;
		private TextMeshProUGUI tips_text;
		private DDSystem ddSystem;
		private float transparentTimer;
		private float waitTimer;
		private bool isWait;
		private bool isShowEffect;

		private void Start()
		{
			ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
			tips_text = transform.Find("tips_text").GetComponent<TextMeshProUGUI>();
		}

		/// <summary>
		/// Finds ddSystem and tips_text itself when Start has not run yet. tips_str is not
		/// serialized, so the caller must set it; it is indexed by the current language.
		/// </summary>
		public void ShowInMenu(bool isUseJoystick, bool isShowEffect)
		{
			if (ddSystem == null)
			{
				ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
			}
			if (tips_text == null)
			{
				tips_text = transform.Find("tips_text").GetComponent<TextMeshProUGUI>();
			}
			if (isUseJoystick)
			{
				keySpriteUI.SetInfo(ddSystem.inputMapping.GetMenuJoystickInfo(key));
			}
			else
			{
				keySpriteUI.SetInfo(ddSystem.inputMapping.GetMenuKeyInfo(key));
			}
			tips_text.text = tips_str[GameSettingMgr.singleton.language];
			this.isShowEffect = isShowEffect;
			if (this.isShowEffect)
			{
				transparentTimer = 0f;
			}
		}

		public void ShowInGame(bool isUseJoystick, bool isShowEffect)
		{
			if (ddSystem == null)
			{
				ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
			}
			if (tips_text == null)
			{
				tips_text = transform.Find("tips_text").GetComponent<TextMeshProUGUI>();
			}
			if (isUseJoystick)
			{
				keySpriteUI.SetInfo(ddSystem.inputMapping.GetJoystickInfo(key));
			}
			else
			{
				keySpriteUI.SetInfo(ddSystem.inputMapping.GetKeyInfo(key));
			}
			tips_text.text = tips_str[GameSettingMgr.singleton.language];
			this.isShowEffect = isShowEffect;
			if (this.isShowEffect)
			{
				transparentTimer = 0f;
			}
		}

		public void StopEffect()
		{
			transparentTimer = 0f;
			isShowEffect = false;
			// tips_text stays null until Start or a Show method has run, and in that case there is
			// nothing to restore.
			if (tips_text != null)
			{
				var color = tips_text.color;
				color.a = 1f;
				tips_text.color = color;
				keySpriteUI.SetAlpha(1f);
			}
		}

		private void Update()
		{
			if (!isShowEffect)
			{
				return;
			}

			if (!isWait)
			{
				// Time.deltaTime is scaled, so the fade halts while Time.timeScale is 0. Alpha is
				// |cos(πt)| over the 1 s cycle: 1 at 0 s, 0 at 0.5 s and 1 again at the wrap, and
				// it stays 1 through the 0.8 s wait.
				transparentTimer += Time.deltaTime;
				if (transparentTimer >= transparentTime)
				{
					transparentTimer = 0f;
					isWait = true;
				}
				var alpha = Mathf.Cos(transparentTimer / transparentTime * Mathf.PI);
				alpha = Mathf.Abs(alpha);
				var color = tips_text.color;
				color.a = alpha;
				tips_text.color = color;
				keySpriteUI.SetAlpha(alpha);
				return;
			}

			waitTimer += Time.deltaTime;
			if (waitTimer >= waitTime)
			{
				isWait = false;
				waitTimer = 0f;
			}
		}
	}
}
