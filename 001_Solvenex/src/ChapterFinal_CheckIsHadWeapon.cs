/*
 * Component whose Start and Update methods are both empty, so it does nothing at runtime.
 */
using UnityEngine;

namespace Solvenex
{
	public class ChapterFinal_CheckIsHadWeapon : MonoBehaviour
	{
		private void Start()
		{
		}

		private void Update()
		{
		}
	}
}
