/*
 * Moves the object at a constant velocity while isMove is set, timed by the real clock, and snaps
 * it back to its start point when isMove is cleared; it also runs in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TestParticleMove : MonoBehaviour
{
    public Vector3 veloci;
    public bool isMove;

    Vector3 origin_pos;
    bool lastFrame_isMove;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    float realTimeSinceStartup;

    // Update is called once per frame
    void Update()
    {
        // The first Update only records the clock, so the first step has a real interval to
        // measure.
        if (realTimeSinceStartup == 0f)
        {
            realTimeSinceStartup = Time.realtimeSinceStartup;
            return;
        }
        if (isMove && !lastFrame_isMove)
        {
            origin_pos = transform.localPosition;
        }
        if (!isMove && lastFrame_isMove)
        {
            transform.localPosition = origin_pos;
        }
        if (isMove)
        {
            Vector3 target = transform.localPosition;
            // With veloci (2,0,0) and 0.5 s since the last frame, x grows by 1.
            target = target + veloci * (Time.realtimeSinceStartup - realTimeSinceStartup);
            transform.localPosition = target;
        }

        lastFrame_isMove = isMove;
        realTimeSinceStartup = Time.realtimeSinceStartup;
    }
}
