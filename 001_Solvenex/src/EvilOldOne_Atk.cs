/*
 * An empty behaviour whose Start and Update do nothing.
 */
using UnityEngine;

namespace Solvenex;

public class EvilOldOne_Atk : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}
}
