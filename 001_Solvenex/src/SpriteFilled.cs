using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// A sprite shown only up to fillAmount (0 to 1) of its width, through the "_Fill" value of its
    /// material; used for bars drawn in the world.
    /// </summary>
    public class SpriteFilled : MonoBehaviour
    {
        private float m_fillAmount = 1f;
        private SpriteRenderer spriteRenderer;

        public float fillAmount
        {
            get { return m_fillAmount; }
            set
            {
                m_fillAmount = Mathf.Clamp01(value);
                if (spriteRenderer == null)
                {
                    spriteRenderer = GetComponent<SpriteRenderer>();
                }
                if (spriteRenderer != null)
                {
                    spriteRenderer.material.SetFloat("_Fill", m_fillAmount);
                }
            }
        }
    }
}
