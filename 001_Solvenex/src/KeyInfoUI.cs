/*
 * Shows one action row: an action label beside an optional key or button icon with a caption.
 * SetInfo fills the icon from either a KeyBoardInfo or a bare sprite, and hides both icon and
 * caption when the sprite is null. BeSelected turns the label yellow and starts an alpha pulse
 * that Update runs. HideSelected stops the pulse and sets the label back to white.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex
{
	public class KeyInfoUI : MonoBehaviour
	{
		private TextMeshProUGUI action_text;
		private Image key_image;
		private TextMeshProUGUI key_text;
		private float transparentTimer;
		private float waitTimer;
		private bool isWait;
		private bool isShowEffect;
		private int spriteSize = 75;
		private float transparentTime = 2f;
		private float waitTime = 0.5f;

		private void Start()
		{
			Init();
		}

		/// <summary>
		/// Looks up each child by path only when it is not cached yet, so the public methods can
		/// call this first and still work if they run before Start.
		/// </summary>
		private void Init()
		{
			if (action_text == null)
			{
				action_text = transform.Find("action_name").GetComponent<TextMeshProUGUI>();
			}
			if (key_image == null)
			{
				key_image = transform.Find("key_image").GetComponent<Image>();
			}
			if (key_text == null)
			{
				key_text = transform.Find("key_image/key_name").GetComponent<TextMeshProUGUI>();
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
				transparentTimer += RealTime.deltaTime;
				if (transparentTimer >= transparentTime)
				{
					transparentTimer = 0f;
					isWait = true;
				}
				// Alpha is |cos(πt/T)| + 0.2 with T = 2 s, so it goes from 1.2 at t = 0 down to
				// 0.2 at t = 1 s and back up. At the wrap t is reset to 0, so the label holds 1.2
				// through the 0.5 s wait.
				var alpha = 1f * Mathf.Abs(Mathf.Cos(transparentTimer / transparentTime * Mathf.PI)) + 0.2f;
				var color = action_text.color;
				color.a = alpha;
				action_text.color = color;
			}
			else
			{
				waitTimer += RealTime.deltaTime;
				if (waitTimer >= waitTime)
				{
					isWait = false;
					waitTimer = 0f;
				}
			}
		}

		public void SetInfo(KeyBoardInfo keyBoardInfo)
		{
			Init();
			if (keyBoardInfo.sprite == null)
			{
				key_image.enabled = false;
				key_text.enabled = false;
				return;
			}
			key_image.enabled = true;
			key_text.enabled = true;
			key_image.sprite = keyBoardInfo.sprite;
			key_text.text = keyBoardInfo.name;
			UIMgr.SpriteScale(key_image, keyBoardInfo.sprite, spriteSize);
		}

		public void SetInfo(Sprite sprite)
		{
			Init();
			if (sprite == null)
			{
				key_image.enabled = false;
				key_text.enabled = false;
				return;
			}
			key_image.enabled = true;
			key_text.enabled = true;
			key_image.sprite = sprite;
			key_text.text = "";
			UIMgr.SpriteScale(key_image, sprite, spriteSize);
		}

		public void HideSelected()
		{
			Init();
			action_text.color = Color.white;
			transparentTimer = 0f;
			isShowEffect = false;
		}

		public void BeSelected()
		{
			Init();
			isShowEffect = true;
			action_text.color = Color.yellow;
			transparentTimer = 0f;
		}
	}
}
