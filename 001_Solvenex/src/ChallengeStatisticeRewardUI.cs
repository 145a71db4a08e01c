/*
 * Fills one reward entry with its localized description and an icon sized to fit a 60-unit box.
 * Weapon rewards hide the Image and instead instantiate the reward's prefab under the Icon
 * transform on the UI layer, stripped of its behaviours so it only renders. Other rewards show the
 * sprite in the Image, scaled down with its aspect ratio kept when either side exceeds the limit.
 */
using Photon.Pun;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex
{
	public class ChallengeStatisticeRewardUI : MonoBehaviour
	{
		private void Awake()
		{
			this.intro_text = base.transform.Find("reward_intro").GetComponent<TextMeshProUGUI>();
			this.icon_image = base.transform.Find("icon_image").GetComponent<Image>();
			this.icon_transform = base.transform.Find("Icon");
		}

		public void SetInfo(DailyTaskRewardsMgr.RewardInfo reward)
		{
			this.intro_text.text = reward.description[GameSettingMgr.singleton.language];
			if (reward.rewardType == DailyTaskRewardsMgr.DailyTaskRewardType.Weapon)
			{
				this.icon_image.enabled = false;
				Rect rect = reward.icon.rect;
				float iconScale = 1f;
				// Scales down by the longer side so the item fits in 60 units. Example: a 120×90
				// rect gives iconScale = 0.5.
				if (rect.width > (float)this.iconMaxSize && rect.height > (float)this.iconMaxSize)
				{
					if (rect.width > rect.height)
					{
						iconScale = (float)this.iconMaxSize / rect.width;
					}
					else
					{
						iconScale = (float)this.iconMaxSize / rect.height;
					}
				}
				else if (rect.width > (float)this.iconMaxSize)
				{
					iconScale = (float)this.iconMaxSize / rect.width;
				}
				else if (rect.height > (float)this.iconMaxSize)
				{
					iconScale = (float)this.iconMaxSize / rect.height;
				}
				GameObject itemObject = UnityEngine.Object.Instantiate<GameObject>(Resources.Load(reward.item_name) as GameObject);
				GameObjectProcessor.ChangeObjectLayer(itemObject, "UI", "UI", this.material, 9);
				itemObject.transform.parent = this.icon_transform;
				itemObject.transform.localPosition = new Vector3(0f, 0f, -1f);
				// The base scale of 80 is multiplied by iconScale, so an oversized rect ends up at most
				// 80 × 60 / longer side.
				itemObject.transform.localScale = new Vector3(iconScale * 80f, iconScale * 80f, 1f);
				// Network behaviours go first, then every MonoBehaviour. GetComponentsInChildren
				// includes the root itself, so the copy keeps no game logic.
				MonoBehaviourPun[] components = itemObject.GetComponents<MonoBehaviourPun>();
				for (int i = 0; i < components.Length; i++)
				{
					UnityEngine.Object.Destroy(components[i]);
				}
				MonoBehaviour[] componentsInChildren = itemObject.GetComponentsInChildren<MonoBehaviour>();
				for (int i = 0; i < componentsInChildren.Length; i++)
				{
					UnityEngine.Object.Destroy(componentsInChildren[i]);
				}
			}
			else
			{
				this.icon_image.enabled = true;
				Rect rect = reward.icon.rect;
				if (rect.width > (float)this.iconMaxSize && rect.height > (float)this.iconMaxSize)
				{
					if (rect.width > rect.height)
					{
						// Wider than tall: width is clamped to 60 and height scaled by the same
						// ratio, so 120×90 becomes 60×45.
						this.icon_image.rectTransform.sizeDelta = new Vector2((float)this.iconMaxSize, rect.height * (float)this.iconMaxSize / rect.width);
					}
					else
					{
						// Taller or square: height is clamped to 60, so 90×120 becomes 45×60.
						this.icon_image.rectTransform.sizeDelta = new Vector2(rect.width * (float)this.iconMaxSize / rect.height, (float)this.iconMaxSize);
					}
				}
				else if (rect.width > (float)this.iconMaxSize)
				{
					// Only the width is too large: 100×40 becomes 60×24.
					this.icon_image.rectTransform.sizeDelta = new Vector2((float)this.iconMaxSize, rect.height * (float)this.iconMaxSize / rect.width);
				}
				else if (rect.height > (float)this.iconMaxSize)
				{
					// Only the height is too large: 40×100 becomes 24×60.
					this.icon_image.rectTransform.sizeDelta = new Vector2(rect.width * (float)this.iconMaxSize / rect.height, (float)this.iconMaxSize);
				}
				else
				{
					// The new sprite is assigned first, so the image takes that sprite's native size.
					this.icon_image.sprite = reward.icon;
					this.icon_image.SetNativeSize();
				}
				// In the oversized branches, sizeDelta is set before this, and assigning a sprite
				// does not change it.
				this.icon_image.sprite = reward.icon;
			}
		}

		private Transform icon_transform;

		private Image icon_image;

		private TextMeshProUGUI intro_text;

		public Material material;

		private int iconMaxSize = 60;
	}
}
