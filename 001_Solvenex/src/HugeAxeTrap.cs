/*
 * Falling axe trap that fires once. A hero shadow entering its trigger, once all clients have
 * loaded, calls triggerTrap. triggerTrap crossfades to "activate", disables the trigger collider
 * and, unless the object name contains "quick", broadcasts the trigger position through DDSystem's
 * RPC. AttackEnd re-enables the shadow collider, disables the damage collider and breaks the
 * BreakableEntity. isFall blocks retriggering and is saved with the position and animator state.
 * On re-enable, a fallen trap is forced near the end of its attack and sends ResetStartHeight
 * after 0.4 seconds.
 */
using OPS.Obfuscator.Attribute;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Solvenex;
using DrareRix;

using ND;
using Photon.Pun;

/// <summary>
/// 陷阱 - 巨型陷阱（会扣血）
/// </summary>
public class HugeAxeTrap : MonoBehaviour, IStateSaveable
{
    public int damage;
    Animator animator;
    bool isFall = false;
    DDSystem ddSystem;

    void Start()
    {
        animator = transform.GetComponent<Animator>();
        // Only the first DamageInfo found under the trap receives the damage value.
        transform.GetComponentInChildren<DamageInfo>().damage = damage;

        ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (ddSystem == null)
        {
            return;
        }

        // With no stageCtrl the trap may fire at once. With one, it must report that every client
        // has loaded the scene.
        if (ddSystem.stageCtrl!=null&& (!ddSystem.stageCtrl.isEveryClientsLoadSceneOver))
        {
            return;
        }

        if (!isFall)
        {
            if (other.gameObject.CompareTag("hero_shadow"))
            {
                triggerTrap();
            }
        }
    }

    public void triggerTrap()
    {
        if (!isFall)
        {
            // triggerTrap is public, so it fetches ddSystem and the animator itself in case Start
            // has not yet set them.
            if (ddSystem == null)
            {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }

            // isFall is set before the animation and the RPC, so a second contact or call does
            // nothing.
            isFall = true;

            if (animator == null)
            {
                animator = transform.GetComponent<Animator>();
            }

            animator.CrossFade("activate", 0.05f);
            GetComponent<BoxCollider2D>().enabled = false;

            //向外部广播消息
            if (!transform.name.Contains("quick") && ddSystem!=null)
            {
                ddSystem.photonView.RPC("RpcTriggerHugeTrap", RpcTarget.All, transform.position);
            }
        }
    }

    [DoNotRename]
    void AttackEnd()
    {
        //打开阴影的碰撞
        transform.Find("shadow").GetComponent<BoxCollider2D>().enabled = true;
        transform.Find("noumenon/damageObject").GetComponent<BoxCollider2D>().enabled = false;

        //在动画的最后检查Entity消失
        BreakableEntity _ent = GetComponent<BreakableEntity>();
        if (null != _ent)
        {
            _ent.Break(1, 50);
        }


    }

    #region State Save/Restore

    void OnEnable()
    {
        LudeoManager.Instance?.RegisterStateSaveable(this);

        // isFall is already true on enable when the trap fell earlier, for example after
        // RestoreState. Playing "activate" at 0.9 and setting the colliders as AttackEnd does puts
        // it in its spent state without breaking the entity.
        if (isFall)
        {
            //强制播放到攻击后，保证阴影的消失
            animator.Play("activate", 0, 0.9f);

            transform.Find("shadow").GetComponent<BoxCollider2D>().enabled = true;
            transform.Find("noumenon/damageObject").GetComponent<BoxCollider2D>().enabled = false;

            StartCoroutine(ResetHeightDelay());
        }
    }

    void OnDisable()
    {
        LudeoManager.Instance?.DeregisterStateSaveable(this);
    }

    IEnumerator ResetHeightDelay()
    {
        // ResetStartHeight goes to this object and its children after 0.4 s, and no receiver is
        // required.
        yield return new WaitForSeconds(0.4f);
        transform.BroadcastMessage("ResetStartHeight", SendMessageOptions.DontRequireReceiver);
    }

    public void SetSaveState(TorritroStateObject saveDict)
    {
        saveDict.SetAttribute("position", transform.position);
        saveDict.SetAttribute("isFall", isFall);

   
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
        Vector3 position = Vector3.zero;
        saveDict.TryGetAttribute("position", ref position);
        transform.position = position;
        saveDict.TryGetAttribute("isFall", out isFall);

        //reset animator state if possible
        if (animator)
        {
            //restore state

            int animFullPathHash = 0;
            float normalizedTime = 0;

            saveDict.TryGetAttribute("animFullPathHash", out animFullPathHash);
            saveDict.TryGetAttribute("normalizedTime", out normalizedTime);

            // A time beyond one full pass pins the state at its end instead of wrapping, e.g. 1.3
            // plays at 1.0.
            if (normalizedTime > 1.0f)
            {

                animator.Play(animFullPathHash, 0, 1.0f);
            }
            else
            {

                normalizedTime %= 1;
                animator.Play(animFullPathHash, 0, normalizedTime);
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
