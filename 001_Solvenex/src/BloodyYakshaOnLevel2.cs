/*
 * Weakens the boss on this object once, a second after it starts. Attack drops by 10, defence by 5
 * and max HP by 1000, HP is refilled to the new maximum, and its Bloody Yaksha AI is flagged as
 * being on stage level 2.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class BloodyYakshaOnLevel2 : MonoBehaviour
    {

        // Start is called before the first frame update
        void Start()
        {
            StartCoroutine(RectifyProperties());
        }

        IEnumerator RectifyProperties()  {
            yield return new WaitForSeconds(1);
            Monster monster = GetComponent<Monster>();
            monster.propertiesInspector.attack = monster.propertiesInspector.attack - 10;
            monster.propertiesInspector.defence = monster.propertiesInspector.defence - 5;
            monster.propertiesInspector.maxHp = monster.propertiesInspector.maxHp - 1000;
            // HP is refilled after maxHp is lowered, so a boss with 5000 max ends at exactly 4000
            // HP.
            monster.propertiesInspector.CurrentHp = monster.propertiesInspector.maxHp;
            GetComponent<AI_Boss_Bloody_Yaksha>().isOnStageLevel2 = true;
        }
    }
}
