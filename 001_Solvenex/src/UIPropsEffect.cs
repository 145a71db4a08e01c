/*
 * Plays an activation effect by crossfading the Animator to its "actived" state and starting the
 * particle system on the child named "GameObject".
 */
using UnityEngine;

public class UIPropsEffect : MonoBehaviour
{
    private ParticleSystem shinystart_ps;
    private Animator anim;

    void Start()
    {
        anim = this.GetComponent<Animator>();
        shinystart_ps = transform.Find("GameObject").GetComponent<ParticleSystem>();
    }

    public void Actived()
    {
        // Actived can run before Start, so both references are fetched here if still null.
        if(null == anim)
        {
            anim = this.GetComponent<Animator>();
        }
        if(null == shinystart_ps)
        {
            shinystart_ps = transform.Find("GameObject").GetComponent<ParticleSystem>();
        }

        anim.CrossFade("actived", 0.01f);
        shinystart_ps.Play();
    }
}
