/*
 * A breakable altar entity with a boss reference that is not serialized.
 */
using UnityEngine;

namespace Solvenex
{
    public class WoodKnight_Altar : BreakableEntity
    {
        [System.NonSerialized]
        public AI_Boss_WoodKnight boss;
    }
}
