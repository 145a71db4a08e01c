/*
 * Strengthens this object's Monster one second after start by raising its attack and maximum HP.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
	public class Slime_King_Level_2 : MonoBehaviour
	{
		void Start()
		{
			StartCoroutine(makeSlimeStronger());
		}

		private IEnumerator makeSlimeStronger()
		{
			yield return new WaitForSeconds(1);
			Monster mon = GetComponent<Monster>();
			mon.propertiesInspector.attack += 5;
			mon.propertiesInspector.maxHp += 250;
			// Current HP is set to the new maximum, so the monster starts at full health.
			mon.propertiesInspector.CurrentHp = mon.propertiesInspector.maxHp;
		}
	}
}
