/*
 * Base hook that lets a dismissed parent group hide nested random objects.
 */
using UnityEngine;

namespace Solvenex
{
    public class PossibleObjectBase : MonoBehaviour
    {
        public virtual void DisableAllObject()
        {

        }
    }
}
