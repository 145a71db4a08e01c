/*
 * Spear trap that thrusts on a fixed period. Start writes damage and a hard_value of 0 into the
 * child DamageInfo. On the master client only, it also starts DoAttack, which every
 * m_interval_time seconds crossfades the Animator to "activate". Other clients start no loop here.
 * The animator state hash and normalized time are saved, and restore wraps the time into the range
 * 0 to 1.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Solvenex;
using DrareRix;

using ND;
using Photon.Pun;

/// <summary>
/// 周期性陷阱
/// </summary>
public class SpearTrap : MonoBehaviour, IStateSaveable
{
    public int damage = 30;
    public float m_interval_time = 3.0f;

    Animator animator;

    void Start()
    {
        animator = GetComponent<Animator>();
        var atk = GetComponentInChildren<DamageInfo>();
        atk.damage = damage;
        atk.hard_value = 0;

        // The timing loop runs only on the master client.
        if (PhotonNetwork.IsMasterClient)
        {
            StartCoroutine(DoAttack());
        }
    }

    #region State Save/Restore

    void OnEnable()
    {
        LudeoManager.Instance?.RegisterStateSaveable(this);
    }

    void OnDisable()
    {
        LudeoManager.Instance?.DeregisterStateSaveable(this);
    }

    IEnumerator DoAttack()
    {
        while (true)
        {    
            // The wait comes first, so with the default 3.0 the first thrust happens 3 s after
            // Start.
            yield return new WaitForSeconds(m_interval_time);
            animator.CrossFade("activate", 0.03f);
        }
    }

    public void SetSaveState(TorritroStateObject saveDict)
    {
        if (animator)
        {
            saveDict.SetAttribute("animFullPathHash", animator.GetCurrentAnimatorStateInfo(0).fullPathHash);
            saveDict.SetAttribute("normalizedTime", animator.GetCurrentAnimatorStateInfo(0).normalizedTime);
        }

        saveDict.SetAttribute("path", Utility.ParseToLudeoNull(Utility.GetGameObjectPath(GetRootObject(), true, false)));
        saveDict.SetAttribute("key", Utility.ParseToLudeoNull(GetKey()));
    }

    public void PreRestoreState(TorritroStateObjectRestore saveDict)
    {
        
    }

    public void RestoreState(TorritroStateObjectRestore saveDict)
    {
        //reset animator state if possible
        if (animator)
        {
            //restore state
            int animFullPathHash = 0;
            float normalizedTime = 0;
            saveDict.TryGetAttribute("animFullPathHash", out animFullPathHash);
            saveDict.TryGetAttribute("normalizedTime", out normalizedTime);
            // Only the fraction of the restored time is kept, so 2.6 resumes at 0.6.
            normalizedTime %= 1;
            animator.Play(animFullPathHash, 0, normalizedTime);
        }
    }

    public GameObject GetRootObject()
    {
        return gameObject;
    }

    public string GetKey()
    {
        return Utility.GetGameObjectPath(gameObject, true, true);
    }

    #endregion
}
