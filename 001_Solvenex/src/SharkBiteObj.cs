/*
 * Pins itself to bait_obj every frame, 0.15 above it and shifted in x by the bait's getDir(),
 * until StopUpdatePos clears isUpdatePos. Every frame it also passes the viewport y of
 * noumenon/hole/sign_clip as _Down_y to the material of body and all of its descendants.
 * DestroyBait destroys the bait's GameObject and needs bait_obj to be set.
 */
using System;
using UnityEngine;
using OPS.Obfuscator.Attribute;
namespace Solvenex
{
	
	public class SharkBiteObj : MonoBehaviour {
		[NonSerialized]
		public Entity bait_obj;
		private bool isUpdatePos = true;
		private Transform body;
		private Transform hide_sign;
		void Start () {
			body = transform.Find("noumenon/body");
			hide_sign = transform.Find("noumenon/hole/sign_clip");
		}
		
		void Update () {
			if (isUpdatePos && bait_obj != null) {
				Vector3 pos = bait_obj.transform.position;
				pos.y += 0.15f;
				pos.x += bait_obj.getDir();
				transform.position = pos;
			}

			UpdateClipSprite();
		}

		[DoNotRename]
		private void StopUpdatePos()
		{
			isUpdatePos = false;
		}

		[DoNotRename]
		private void DestroyBait()
		{
			Destroy(bait_obj.gameObject);
		}
		
		private void UpdateClipSprite()
		{
			var standardY = Camera.main.WorldToViewportPoint(hide_sign.position).y;
			SetClipY(body, standardY);
		}

		
		private void SetClipY(Transform entity, float y)
		{
			SpriteRenderer spriteRenderer = entity.GetComponent<SpriteRenderer>();
			if (spriteRenderer != null)
			{
				// Reading .material gives each renderer its own material instance.
				spriteRenderer.material.SetFloat("_Down_y", y);
			}
			
			for (int i = 0; i < entity.childCount; i++)
			{
				var child = entity.GetChild(i);
				SetClipY(child, y);
			}
		}
	}
}
