/*
 * Each frame reads the viewport height of hide_sign and writes it to the _Down_y material property
 * of every SpriteRenderer under hide_body.
 */
using UnityEngine;

namespace Solvenex
{
public class GateHide : MonoBehaviour
{
	public Transform hide_sign;

	public Transform hide_body;

	private void Start()
	{
	}

	private void Update()
	{
		if (!(hide_sign == null) && !(hide_body == null))
		{
			float y = Camera.main.WorldToViewportPoint(hide_sign.position).y;
			SetClipY(hide_body, y);
		}
	}

	/// <summary>
	/// Recurses depth-first through all children, so nested sprites receive the same y value.
	/// </summary>
	private void SetClipY(Transform t, float y)
	{
		SpriteRenderer component = t.GetComponent<SpriteRenderer>();
		if (component != null)
		{
			component.material.SetFloat("_Down_y", y);
		}
		for (int i = 0; i < t.childCount; i++)
		{
			Transform child = t.GetChild(i);
			SetClipY(child, y);
		}
	}
}
}
