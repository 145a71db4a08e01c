/*
 * Fire trap whose Animator is frozen on enable and started after a delay. Start pushes the trap's
 * damage into every DamageInfo below it. OnEnable sets the animator speed to zero and launches
 * StartTrapDelay. That coroutine waits until DDSystem reports every client has loaded the scene,
 * then waits either start_delay or a seeded random delay before setting the speed back to 1. Saves
 * store the current animator state hash, normalized time and loop flag so RestoreState can resume
 * the cycle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Solvenex;
using DrareRix;

using ND;
using Photon.Pun;

/// <summary>
/// 火焰陷阱
/// </summary>
public class FireTrap : MonoBehaviour, IStateSaveable
{
    public int damage;
    public float start_delay;

    public bool is_random_delay = false;

    Animator m_animator;
    DDSystem ddSystem;

    void Start()
    {
        var atks = GetComponentsInChildren<DamageInfo>();
        foreach (DamageInfo atk in atks)
        {
            atk.damage = damage;
        }

        ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
    }

    IEnumerator StartTrapDelay()
    {
        // OnEnable runs before Start, so waiting to the end of the frame lets Start assign
        // ddSystem before it is read below.
        yield return new WaitForEndOfFrame();
        //当联机的时候
        while (true)
        {
            if (ddSystem.stageCtrl.isEveryClientsLoadSceneOver)
            {
                break;
            }

            yield return new WaitForSeconds(0.1f);
        }
        if (is_random_delay)
        {
            //每次得到的情况一样
            int seed = ddSystem.GetSyncSeed(ddSystem.stageCtrl.level.ToString() + "-" + ddSystem.stageCtrl.stageIndex.ToString() + "-" + transform.parent.name + "-" +name);
            // The global Random state is saved here and put back once the wait ends, so the
            // seeding is undone afterwards for other users of UnityEngine.Random.
            Random.State old_state = Random.state;
            Random.InitState(seed);

            // With float bounds, Random.Range returns a delay anywhere from 0 to 6 seconds
            // inclusive.
            yield return new WaitForSeconds(Random.Range(0, 6.0f));

            Random.state = old_state;
        }
        else
        {

            yield return new WaitForSeconds(start_delay);
        }

        m_animator.speed = 1;
    }

    #region State Save/Restore

    void OnEnable()
    {
        LudeoManager.Instance?.RegisterStateSaveable(this);

        m_animator = GetComponent<Animator>();
        m_animator.speed = 0;
        StartCoroutine(StartTrapDelay());
    }

    void OnDisable()
    {
        LudeoManager.Instance?.DeregisterStateSaveable(this);
    }

    public void SetSaveState(TorritroStateObject saveDict)
    {
        saveDict.SetAttribute("animFullPathHash", m_animator.GetCurrentAnimatorStateInfo(0).fullPathHash);
        saveDict.SetAttribute("normalizedTime", m_animator.GetCurrentAnimatorStateInfo(0).normalizedTime);
        saveDict.SetAttribute("loop", m_animator.GetCurrentAnimatorStateInfo(0).loop);


        saveDict.SetAttribute("path", Utility.ParseToLudeoNull(Utility.GetGameObjectPath(GetRootObject(), true, false)));
        saveDict.SetAttribute("key", Utility.ParseToLudeoNull(GetKey()));
    }

    public void PreRestoreState(TorritroStateObjectRestore saveDict)
    {
        
    }

    public void RestoreState(TorritroStateObjectRestore saveDict)
    {

        //reset animator state if possible
        if (m_animator)
        {
            //restore state

            int animFullPathHash = 0;
            float normalizedTime = 0;
            bool loop = false;
            saveDict.TryGetAttribute("animFullPathHash", out animFullPathHash);
            saveDict.TryGetAttribute("normalizedTime", out normalizedTime);
            saveDict.TryGetAttribute("loop", out loop);

            // A non-looping state past its end (time over 1) is pinned at its last frame. A
            // looping state keeps only the fraction, so 2.25 resumes at 0.25.
            if (normalizedTime > 1.0f && !loop)
            {
                m_animator.Play(animFullPathHash, 0, 1.0f);
            }
            else
            {
                if (loop)
                {
                    normalizedTime %= 1;
                }
                m_animator.Play(animFullPathHash, 0, normalizedTime);
            }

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
