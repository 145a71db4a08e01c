/*
 * A slash-hit effect. On every init it gives its slashEffect and moreEffect children the same
 * random tilt and the same random x/y scale.
 */
using UnityEngine;

namespace Solvenex { 
public class Effect_BeSlashed : Effect_Animator
{
    public float random_rotation = 30.0f;
    public float random_scale_max = 1.2f;
    public float random_scale_min = 0.7f;
    public override void init()
    {
        base.init();
        // Range(-50, 51) draws an integer from -50 to 50. Divided by 50 and passed through
        // sin(π/2·x), it stays within -1..1 but leans toward the ends, then scales to
        // ±random_rotation.
        float t_value = Mathf.Sin(Mathf.PI / 2 * Random.Range(-50, 51) / 50.0f) * random_rotation;
        int t_dir = 1;
        // Pushes the angle 10 more degrees away from zero on its own side, so with 30 the tilt
        // lies between 10 and 40 degrees either way. Zero counts as positive.
        if (t_value < 0)
        {
            t_dir = -1;
        }
        float t_scale = Random.Range(random_scale_min, random_scale_max);
        // Starts from the root's scale so z is kept; only x and y take the random value.
        Vector3 t_scaleVec = transform.localScale;
        t_scaleVec.x = t_scale;
        t_scaleVec.y = t_scale;

        // Both children must exist, because Find returns null and the lines below use them
        // directly.
        Transform slashEffect = transform.Find("slashEffect");
        Transform moreEffect = transform.Find("moreEffect");

        slashEffect.localRotation = Quaternion.identity;
        slashEffect.Rotate(Vector3.forward, t_value + t_dir * 10.0f);
        moreEffect.localRotation = Quaternion.identity;
        moreEffect.Rotate(Vector3.forward, t_value + t_dir * 10.0f);
        slashEffect.localScale = t_scaleVec;
        moreEffect.localScale = t_scaleVec;

        
    }

}
}
