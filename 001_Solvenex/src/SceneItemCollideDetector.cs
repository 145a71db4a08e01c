/*
 * Lets the local player's hero focus this scene item. While a live, owned hero's shadow stays in
 * the trigger, the parent SceneItem becomes that hero's FocusSceneItem unless it already focuses
 * another item. Leaving the trigger clears the focus.
 */
using UnityEngine;

namespace Solvenex
{
	public class SceneItemCollideDetector : MonoBehaviour
	{
		private SceneItem item;

		private void Start()
		{
			item = base.transform.parent.GetComponent<SceneItem>();
		}

		private void OnTriggerEnter2D(Collider2D other)
		{
		}

		private void OnTriggerStay2D(Collider2D other)
		{
			if (item == null)
			{
				return;
			}
			if (item.isHasPun && !item.photonView.isActived)
			{
				return;
			}
			if (!item.IsCanInteraction())
			{
				return;
			}
			if (!other.gameObject.CompareTag("hero_shadow") || other.attachedRigidbody == null)
			{
				return;
			}
			Hero component = other.attachedRigidbody.GetComponent<Hero>();
			if (component == null)
			{
				return;
			}
			if (!component.IsAlive)
			{
				return;
			}
			if (!component.IsOwner)
			{
				return;
			}
			// The first item wins: another item cannot take the focus until it is cleared.
			if (component.FocusSceneItem != null && component.FocusSceneItem != item)
			{
				return;
			}
			component.FocusSceneItem = item;
		}

		private void OnTriggerExit2D(Collider2D other)
		{
			if (item == null)
			{
				return;
			}
			if (item.isHasPun && !item.photonView.isActived)
			{
				return;
			}
			if (!other.gameObject.CompareTag("hero_shadow") || other.attachedRigidbody == null)
			{
				return;
			}
			Hero component = other.attachedRigidbody.GetComponent<Hero>();
			if (component == null)
			{
				return;
			}
			if (!component.IsOwner)
			{
				return;
			}
			// Exit checks neither IsCanInteraction nor IsAlive, so the focus is cleared even if
			// the item stopped being interactable or the hero died.
			if (component.FocusSceneItem == null || component.FocusSceneItem == item)
			{
				component.FocusSceneItem = null;
			}
		}
	}
}
