/*
 * Tints sprite hierarchies when they are hit and fades them back to their recorded colors.
 * ctrlBeAttackedColor hands a target to a pooled BeAttackedColorBean, which records the target's
 * renderers and original colors and applies the tint at once. Each LateUpdate advances every
 * active bean, blends toward the originals and, once the timer reaches duration, restores the
 * colors and frees the bean. A target held by an active bean cannot be tinted again until that
 * bean finishes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
	public class BeAttackedColorSystem : MonoBehaviour
	{
		/// <summary>
		/// One pooled tint job: the root, its chosen renderers with original colors at matching
		/// indices, and the timer driving the fade.
		/// </summary>
		public class BeAttackedColorBean
		{
			/// <summary>
			/// Set once the job has finished, so the bean can go to a new target.
			/// </summary>
			public bool can_reuse;

			public Transform obj;

			public float timer;

			public float duration;

			public Color to_color;

			public List<SpriteRenderer> renderer_list;

			public List<Color> original_color_list;

			/// <summary>
			/// Reuses the existing lists instead of allocating. With timer at zero, the final call
			/// sets every renderer to exactly to_color.
			/// </summary>
			public void init(Transform root, Color color, float duration)
			{
				if (renderer_list == null)
				{
					renderer_list = new List<SpriteRenderer>();
				}
				if (original_color_list == null)
				{
					original_color_list = new List<Color>();
				}
				can_reuse = false;
				renderer_list.Clear();
				original_color_list.Clear();
				timer = 0f;
				obj = root;
				to_color = color;
				this.duration = duration;
				getSpriteRendererAndColor(obj);
				setSpriteRendererColor(to_color);
			}

			/// <summary>
			/// Used for a hero's own bean. It allocates fresh lists and records renderers with a
			/// narrower exclusion set than init.
			/// </summary>
			public void Init(Transform root)
			{
				obj = root;
				renderer_list = new List<SpriteRenderer>();
				original_color_list = new List<Color>();
				GetSpriteRenderAndColor_Hero(obj);
			}

			/// <summary>
			/// If any renderer named body has alpha below 0.3, nothing is recorded and later
			/// restores do nothing. Otherwise hair, faceFeature and halo are kept, unlike init.
			/// </summary>
			public void GetSpriteRenderAndColor_Hero(Transform root)
			{
				SpriteRenderer[] childRenderers = root.GetComponentsInChildren<SpriteRenderer>();
				foreach (SpriteRenderer spriteRenderer in childRenderers)
				{
					if (spriteRenderer.transform.name.Equals("body") && (double)spriteRenderer.color.a < 0.3)
					{
						return;
					}
				}
				for (int j = 0; j < childRenderers.Length; j++)
				{
					SpriteRenderer childRenderer = childRenderers[j];
					if (!childRenderer.transform.name.Contains("effect") && !childRenderer.transform.name.Contains("Effect") && !childRenderer.transform.name.Contains("shadow") && !childRenderer.transform.name.Contains("dialog") && !childRenderer.transform.name.Contains("UI"))
					{
						renderer_list.Add(childRenderer);
						original_color_list.Add(childRenderer.color);
					}
				}
			}

			private void getSpriteRendererAndColor(Transform root)
			{
				foreach (SpriteRenderer spriteRenderer in root.GetComponentsInChildren<SpriteRenderer>())
				{
					if (!spriteRenderer.transform.name.Contains("effect") && !spriteRenderer.transform.name.Contains("Effect") && !spriteRenderer.transform.name.Contains("shadow") && !spriteRenderer.transform.name.Contains("dialog") && !spriteRenderer.transform.name.Equals("hair") && !spriteRenderer.transform.name.Equals("faceFeature") && !spriteRenderer.transform.name.Contains("UI") && !spriteRenderer.transform.name.Contains("halo"))
					{
						renderer_list.Add(spriteRenderer);
						original_color_list.Add(spriteRenderer.color);
					}
				}
			}

			public void setSpriteRendererColor(Color color)
			{
				for (int i = 0; i < renderer_list.Count; i++)
				{
					SpriteRenderer spriteRenderer = renderer_list[i];
					// Linear blend from to_color at timer zero to the original at timer equal to
					// duration. For example, tint (1,0,0,1) over an original white at half
					// duration gives (1,0.5,0.5,1).
					Color blendedColor = (original_color_list[i] - to_color) * (timer / duration) + to_color;
					if (null != spriteRenderer)
					{
						spriteRenderer.color = blendedColor;
					}
				}
			}

			public void SetSpriteRendererAlpha_Hero(float alpha)
			{
				for (int i = 0; i < renderer_list.Count; i++)
				{
					SpriteRenderer spriteRenderer = renderer_list[i];
					Color color = original_color_list[i];
					color.a = alpha;
					if (null != spriteRenderer)
					{
						spriteRenderer.color = color;
					}
				}
			}

			public void recoverSpriteRendererColor()
			{
				if (renderer_list == null)
				{
					return;
				}
				for (int i = 0; i < renderer_list.Count; i++)
				{
					SpriteRenderer spriteRenderer = renderer_list[i];
					Color color = original_color_list[i];
					if (null != spriteRenderer)
					{
						spriteRenderer.color = color;
					}
				}
				if (obj != null)
				{
					// Lets components under the root restore colors they manage themselves; no
					// receiver is required.
					obj.BroadcastMessage("RecoverAllSpriteRendererColor", SendMessageOptions.DontRequireReceiver);
				}
			}

			public void RecoverSpriteRendererColor_Hero()
			{
				if (renderer_list == null)
				{
					return;
				}
				for (int i = 0; i < renderer_list.Count; i++)
				{
					SpriteRenderer spriteRenderer = renderer_list[i];
					Color color = original_color_list[i];
					if (null != spriteRenderer)
					{
						spriteRenderer.color = color;
					}
				}
			}
		}

		public Color beAttackedColor;

		public Color poinsonedColor;

		public Color burnedColor;

		public Color freezingColor;

		public float beAttackedColor_duration = 0.1f;

		public float poinsonedColor_duration = 0.15f;

		public float burnedColor_duration = 0.15f;

		public float freezingColor_duration = 0.15f;

		/// <summary>
		/// Finished beans stay in the pool for reuse, so it never shrinks. The list is created in
		/// Start, so the public methods need Start to have run.
		/// </summary>
		private List<BeAttackedColorBean> bean_list;

		private void Start()
		{
			bean_list = new List<BeAttackedColorBean>();
		}

		private void LateUpdate()
		{
			UpdateBeAttackedColor();
			if (bean_list.Count > 100)
			{
				Debug.LogError("BeAttackedColorSystem :  too much obj!!! May be there is a Bug!");
			}
		}

		/// <summary>
		/// Finished beans have obj cleared, so only targets with an active tint count.
		/// </summary>
		public bool IsHadBeenAttacked(Transform beAtk_t)
		{
			for (int i = 0; i < bean_list.Count; i++)
			{
				BeAttackedColorBean beAttackedColorBean = bean_list[i];
				if (beAttackedColorBean != null && beAttackedColorBean.obj == beAtk_t)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Restores colors at once but leaves the bean active, so the next LateUpdate tints again
		/// until its timer runs out.
		/// </summary>
		public void RecoverTargetBeans(Transform beAtk_t)
		{
			for (int i = 0; i < bean_list.Count; i++)
			{
				BeAttackedColorBean beAttackedColorBean = bean_list[i];
				if (beAttackedColorBean != null && beAttackedColorBean.obj == beAtk_t)
				{
					beAttackedColorBean.recoverSpriteRendererColor();
				}
			}
		}

		public void ctrlBeAttackedColor(Transform transform, Color to_color, float duration)
		{
			if (transform == null)
			{
				return;
			}
			BeAttackedColorBean beAttackedColorBean = null;
			// A target already being tinted is ignored; its timer is neither restarted nor given
			// the new color.
			for (int i = 0; i < bean_list.Count; i++)
			{
				if (bean_list[i].obj == transform)
				{
					return;
				}
			}
			for (int j = 0; j < bean_list.Count; j++)
			{
				BeAttackedColorBean candidate = bean_list[j];
				if (candidate.can_reuse)
				{
					beAttackedColorBean = candidate;
					break;
				}
			}
			if (beAttackedColorBean == null)
			{
				beAttackedColorBean = new BeAttackedColorBean();
				bean_list.Add(beAttackedColorBean);
			}
			// Restoring the hero's own bean first makes init record those restored colors as the
			// originals.
			if (transform.name.Contains("character"))
			{
				HeroBase heroBase = transform.GetComponent<HeroBase>();
				if (heroBase != null && heroBase.ColorBean != null)
				{
					heroBase.ColorBean.RecoverSpriteRendererColor_Hero();
				}
			}
			beAttackedColorBean.init(transform, to_color, duration);
		}

		private void UpdateBeAttackedColor()
		{
			for (int i = 0; i < bean_list.Count; i++)
			{
				BeAttackedColorBean beAttackedColorBean = bean_list[i];
				if (!beAttackedColorBean.can_reuse)
				{
					if (beAttackedColorBean.obj != null)
					{
						Color color = (Color.white - beAttackedColorBean.to_color) * (beAttackedColorBean.timer / beAttackedColorBean.duration) + beAttackedColorBean.to_color;
						beAttackedColorBean.setSpriteRendererColor(color);
					}
					// A destroyed target compares equal to null in Unity; pushing timer to
					// duration ends the job this frame.
					if (beAttackedColorBean.obj == null)
					{
						beAttackedColorBean.timer = beAttackedColorBean.duration;
					}
					// The frame's blend used the timer before this increment, so the first
					// LateUpdate still shows the full tint. With duration 0.1 at 60 frames per
					// second, the job ends after about six frames.
					beAttackedColorBean.timer += Time.deltaTime;
					if (beAttackedColorBean.timer >= beAttackedColorBean.duration)
					{
						beAttackedColorBean.recoverSpriteRendererColor();
						// Emptying the lists and obj means a reused bean starts clean and
						// IsHadBeenAttacked no longer matches this target.
						beAttackedColorBean.renderer_list.Clear();
						beAttackedColorBean.original_color_list.Clear();
						beAttackedColorBean.obj = null;
						beAttackedColorBean.can_reuse = true;
					}
				}
			}
		}
	}
}
