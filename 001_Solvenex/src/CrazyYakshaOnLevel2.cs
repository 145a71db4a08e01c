/*
 * One second after Start, lowers the sibling Monster's attack by 10, defence by 8 and max HP by
 * 1000, refills HP to the new max, and sets isOnStageLevel2 on the sibling AI_Boss_Crazy_Yaksha.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class CrazyYakshaOnLevel2 : MonoBehaviour
    {
        void Start()
        {
            StartCoroutine(RectifyProperties());
        }
        IEnumerator RectifyProperties()
        {
            yield return new WaitForSeconds(1f);
            Monster yaksha = GetComponent<Monster>();
            yaksha.propertiesInspector.attack -= 10;
            yaksha.propertiesInspector.defence -= 8;
            yaksha.propertiesInspector.maxHp -= 1000;
            yaksha.propertiesInspector.CurrentHp = yaksha.propertiesInspector.maxHp;
            GetComponent<AI_Boss_Crazy_Yaksha>().isOnStageLevel2 = true;
        }
    }
}
