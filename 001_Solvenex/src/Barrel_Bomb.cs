/*
 * Only stores an explode_damage value; Start and Update are empty.
 */
using UnityEngine;

namespace Solvenex
{
    public class Barrel_Bomb : MonoBehaviour
    {
        public int explode_damage;

        private void Start()
        {

        }


        private void Update()
        {

        }
    }
}
