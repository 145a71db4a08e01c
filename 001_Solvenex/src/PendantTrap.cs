/*
 * Hanging trap that drops when a hero shadow enters its trigger. Start sets damage and a
 * hard_value of 100 on the child DamageInfo. The trigger crossfades to "activate" and disables its
 * own collider so it fires once. AttackEnd moves the trap under the current stage's
 * temp_objs_layer, enables the shadow collider, disables the damage collider and breaks the
 * BreakableEntity. The trigger collider's enabled state is saved, so a restored trap that already
 * fired stays spent.
 */
using OPS.Obfuscator.Attribute;
using UnityEngine;
using Solvenex;
using DrareRix;
using ND;
/// <summary>
/// 吊坠陷阱
/// </summary>
public class PendantTrap : MonoBehaviour, IStateSaveable
{
    public int damage;
    DDSystem ddSystem;
    Animator animator;

    void Start()
    {
        ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        animator = transform.GetComponent<Animator>();
        DamageInfo atk = GetComponentInChildren<DamageInfo>();
        atk.damage = damage;
        // hard_value is always overwritten with 100 here, whatever the inspector holds.
        atk.hard_value = 100;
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
    #endregion

    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.CompareTag("hero_shadow"))
        {
            animator.CrossFade("activate", 0.05f);
            // Disabling the trigger collider is what keeps the trap from firing a second time.
            GetComponent<BoxCollider2D>().enabled = false;
        }
    }

    [DoNotRename]
    void AttackEnd()
    {
        // Needs ddSystem.stageCtrl.cur_stage to be set when the attack ends, since the trap is
        // reparented under its temp_objs_layer.
        transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer.transform;

        transform.Find("shadow").GetComponent<BoxCollider2D>().enabled = true;
        transform.Find("noumenon/damageObject").GetComponent<BoxCollider2D>().enabled = false;

        //在动画的最后检查Entity消失
        GetComponent<BreakableEntity>().Break(1, 50);
    }

    public void SetSaveState(TorritroStateObject saveDict)
    {
        saveDict.SetAttribute("colliderEnabled", GetComponent<BoxCollider2D>().enabled);

     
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
        //restore state
        bool colliderEnabled=false;
        saveDict.TryGetAttribute("colliderEnabled", out colliderEnabled);
        GetComponent<BoxCollider2D>().enabled = colliderEnabled;


        //reset animator state if possible
        if (animator)
        {
            int animFullPathHash = 0;
            float normalizedTime = 0;
            saveDict.TryGetAttribute("animFullPathHash", out animFullPathHash);
            saveDict.TryGetAttribute("normalizedTime", out normalizedTime);
            // Only the fraction of the restored time is kept, so 1.4 resumes at 0.4.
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
}
