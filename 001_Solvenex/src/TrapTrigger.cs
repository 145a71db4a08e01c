/*
 * Plays the parent trap's activate animation when a collider tagged hero_shadow enters this
 * trigger. It saves and restores that animator's current base-layer state and time. The object's
 * hierarchy path is saved both as its path and as its key. The Animator is cached in Start, so a
 * restore before then leaves the animation untouched.
 */
using UnityEngine;
using ND;

public class TrapTrigger : MonoBehaviour, IStateSaveable
{
    private Animator animator;

    private void Start()
    {
        animator = transform.parent.GetComponent<Animator>();
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.CompareTag("hero_shadow")) animator.CrossFade("activate", 0.05f);
    }


    public void SetSaveState(DrareRix.TorritroStateObject saveDict)
    {
        if (animator)
        {
            saveDict.SetAttribute("animFullPathHash", animator.GetCurrentAnimatorStateInfo(0).fullPathHash);
            saveDict.SetAttribute("normalizedTime", animator.GetCurrentAnimatorStateInfo(0).normalizedTime);
        }
        saveDict.SetAttribute("path", ND.Utility.ParseToLudeoNull(ND.Utility.GetGameObjectPath(this.GetRootObject(),true,false)));
        saveDict.SetAttribute("key", ND.Utility.ParseToLudeoNull(this.GetKey()));
    }

    public void PreRestoreState(DrareRix.TorritroStateObjectRestore saveDict)
    {

    }

    public void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
    {
        if (animator)
        {
            int animFullPathHash = 0;
            float normalizedTime = 0;
            saveDict.TryGetAttribute("animFullPathHash", out animFullPathHash);
            saveDict.TryGetAttribute("normalizedTime", out normalizedTime);
            // Only the fraction is kept, so a state saved at 2.3 cycles restores at 0.3.
            normalizedTime = normalizedTime % 1;

            animator.Play(animFullPathHash, 0, normalizedTime);
        }
    }
    public GameObject GetRootObject()
    {
        return gameObject;
    }
    public string GetKey()
    {
        return ND.Utility.GetGameObjectPath(gameObject, true, true);
    }
}
