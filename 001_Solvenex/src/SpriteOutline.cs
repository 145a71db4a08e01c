using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// Draws an outline of outlineColor around the sprites under this object; SetOutline applies
    /// the color to their materials.
    /// </summary>
    public class SpriteOutline : MonoBehaviour
    {
        public Color outlineColor = Color.white;

        public void SetOutline()
        {
            foreach (SpriteRenderer r in GetComponentsInChildren<SpriteRenderer>(true))
            {
                r.material.SetColor("_OutlineColor", outlineColor);
            }
        }
    }
}
