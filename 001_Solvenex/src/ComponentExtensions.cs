using UnityEngine;

namespace Solvenex
{
    public static class ComponentExtensions
    {
        /// <summary>
        /// Sets only the x of the object's local scale, e.g. -1 to mirror an effect.
        /// </summary>
        public static void SetLocalScaleX(this Component component, float x)
        {
            Vector3 scale = component.transform.localScale;
            scale.x = x;
            component.transform.localScale = scale;
        }
    }
}
