using UnityEngine;

namespace Trailer
{
    /// <summary>
    /// Scene object of the first trailer; its middle_monster_target is where the monsters that
    /// aim at the middle run to.
    /// </summary>
    public class Trailer1Ctrl : MonoBehaviour
    {
        public Transform middle_monster_target;
    }
}
