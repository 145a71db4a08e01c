/*
 * Plays a short hit flash on a sprite. Start records the starting scale and color and then hides
 * the object. Show restores both and enables it. While shown, Update grows the scale by 0.05 per
 * frame, fades alpha once x reaches 1.1, and calls Hide after x passes 1.2.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class BeAttackedEffect : MonoBehaviour
{

    Vector3 old_sacle;
    Color old_color;

    SpriteRenderer spriteRender;
    private bool m_isShow;

    // Use this for initialization
    void Start()
    {
        old_sacle = transform.localScale;

        spriteRender = gameObject.GetComponent<SpriteRenderer>();
        old_color = spriteRender.color;

        // Stays hidden until Show, which restores the scale and color captured above on each
        // reuse.
        gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {

        if (m_isShow)
        {
            transform.localScale+= new Vector3(0.05f, 0.05f, 0);

            if (transform.localScale.x > 1.2f)
            {
                Hide();
            }

            if (transform.localScale.x >= 1.1f)
            {
                spriteRender.color = new Color(spriteRender.color.r, spriteRender.color.g, spriteRender.color.b, spriteRender.color.a - 0.1f);
            }

        }

    }

    public void Show()
    {
        gameObject.SetActive(true);

        m_isShow = true;

        transform.localScale = old_sacle;
        spriteRender.color = old_color;
    }

    void Hide()
    {
        gameObject.SetActive(false);
        m_isShow = false;
    }
}
