/*
 * Draws a single key or button icon with an optional caption, scaled by UIMgr.SpriteScale to
 * spriteSize. A null sprite hides both image and caption, and a bare sprite shows the icon with an
 * empty caption. SetAlpha lets a caller fade the two together.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex
{
	public class KeySpriteUI : MonoBehaviour
	{
		public Image key_image;
		public int spriteSize = 100;
		private TextMeshProUGUI key_text;
		private string key_name_str;

		private void Start()
		{
			if (key_text == null)
			{
				key_text = transform.Find("key_name").GetComponent<TextMeshProUGUI>();
			}
		}

		public void SetInfo(KeyBoardInfo keyBoardInfo)
		{
			if (key_text == null)
			{
				key_text = transform.Find("key_name").GetComponent<TextMeshProUGUI>();
			}
			if (keyBoardInfo.sprite == null)
			{
				key_image.enabled = false;
				key_text.enabled = false;
				return;
			}
			key_name_str = keyBoardInfo.name;
			key_image.enabled = true;
			key_text.enabled = true;
			key_image.sprite = keyBoardInfo.sprite;
			key_text.text = key_name_str;
			UIMgr.SpriteScale(key_image, keyBoardInfo.sprite, spriteSize);
		}

		public void SetInfo(Sprite sprite)
		{
			if (key_text == null)
			{
				key_text = transform.Find("key_name").GetComponent<TextMeshProUGUI>();
			}
			if (sprite == null)
			{
				key_image.enabled = false;
				key_text.enabled = false;
				return;
			}
			key_name_str = "";
			key_image.enabled = true;
			key_text.enabled = true;
			key_image.sprite = sprite;
			key_text.text = "";
			UIMgr.SpriteScale(key_image, sprite, spriteSize);
		}

		/// <summary>
		/// Replaces the tint on both image and caption with white at the given alpha, so any
		/// earlier colour is lost. key_text must already have been found by Start or SetInfo.
		/// </summary>
		public void SetAlpha(float alpha)
		{
			key_image.color = new Color(1f, 1f, 1f, alpha);
			key_text.color = new Color(1f, 1f, 1f, alpha);
		}
	}
}
