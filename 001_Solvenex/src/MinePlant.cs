/*
 * Landmine entity that explodes when a hero shadow touches it while the hero is not jumping. Start
 * copies damage into the DamageInfo on "noumenon/damageObject". Both trigger enter and trigger
 * stay call OnEventExpload, so a hero who lands while still overlapping the mine also sets it off.
 * Saves add the animator state to the base Entity save.
 */
using UnityEngine;
using Solvenex;
using DrareRix;
using ND;

/// <summary>
/// 触发陷阱 - 地雷
/// </summary>
public class MinePlant : Entity
{
    public int damage = 20;
   
    Animator animator;

    protected override void Start()
    {
        base.Start();

       
        animator = GetComponent<Animator>();
        transform.Find("noumenon/damageObject").GetComponent<DamageInfo>().damage = damage;
      
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.CompareTag("hero_shadow"))
        {
            // Expects the shadow collider to belong to a Rigidbody2D whose object carries a Hero
            // component.
            if (!other.attachedRigidbody.GetComponent<Hero>().IsJumping)
            {
                OnEventExpload();
            }
        }
    }

    void OnTriggerStay2D(Collider2D other)
    {
        if (other.gameObject.CompareTag("hero_shadow"))
        {
            if (!other.attachedRigidbody.GetComponent<Hero>().IsJumping)
            {
                OnEventExpload();
            }
        }
    }


    void OnEventExpload()
    {
        animator.Play("explode");
    }

    #region State Save/Restore

    public override void SetSaveState(TorritroStateObject saveDict)
    {
        base.SetSaveState(saveDict);

        saveDict.SetAttribute("animFullPathHash", animator.GetCurrentAnimatorStateInfo(0).fullPathHash);
        saveDict.SetAttribute("normalizedTime", animator.GetCurrentAnimatorStateInfo(0).normalizedTime);
    }

    public override void RestoreState(TorritroStateObjectRestore saveDict)
    {
        base.RestoreState(saveDict);

        //reset animator state if possible
        if (animator)
        {
            //restore state

            int animFullPathHash = 0;
            float normalizedTime = 0;

            saveDict.TryGetAttribute("animFullPathHash", out animFullPathHash);
            saveDict.TryGetAttribute("normalizedTime", out normalizedTime);

            // Only the fraction of the restored time is kept, so 1.4 resumes at 0.4.
            normalizedTime %= 1;
            animator.Play(animFullPathHash, 0, normalizedTime);
        }
    }

    #endregion
}
