/*
 * Sets isHit to true whenever a trigger tagged monster_shadow enters or stays in this object's 2D
 * trigger. Nothing in this class ever sets it back to false.
 */
using UnityEngine;

namespace Solvenex
{
    public class Skill_Phatom_Atk_Collider : MonoBehaviour
    {
        /// <summary>
        /// 用来测试是否命中
        /// </summary>
        [HideInInspector]
        public bool isHit = false;

        void Start()
        {

        }

        void Update()
        {

        }

        void OnTriggerEnter2D(Collider2D other)
        {
            if (other.CompareTag("monster_shadow"))
            {
                isHit = true;
            }
        }

        void OnTriggerStay2D(Collider2D other)
        {
            if (other.CompareTag("monster_shadow"))
            {
                isHit = true;
            }
        }
    }
}
