/*
 * Once at Start, replaces the hat's SpriteRenderer sprite with hat_sprite if the local date falls
 * in a fixed day range; otherwise nothing changes.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Solvenex
{
	public class MonsterChristmasHat : MonoBehaviour
	{
		public Sprite hat_sprite;
		public GameObject hat_obj;

		public void Start()
		{
			//圣诞节期间显示怪物帽子
			int day = System.DateTime.Now.Day;
			if(System.DateTime.Now.Month == 12 && day >= 19 && day <= 30)
            {
				hat_obj.GetComponent<SpriteRenderer>().sprite = hat_sprite;
			}
		}
	}
}
