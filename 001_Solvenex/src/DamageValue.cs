using System;
using UnityEngine;
using DrareRix;
using ND;
#if STRIP_STATE_SAVE
using StateSaveAttr=OPS.Obfuscator.Attribute.DoNotRenameAttribute;
#else
using StateSaveAttr=ND.StateSaveCallbackAttribute;
#endif

namespace Solvenex
{
public class DamageValue : MonoBehaviour, IStateSaveable
{
	private string value_str = "";

	Vector3 offset_pos;
    private Vector3 far_pos = new Vector3(10000, 10000, 0);
    private TextMesh textMesh;
    private int _seed;
    [NonSerialized]
    public Transform target;
    
    [NonSerialized]
    public bool isCanReuse = true;
    private int _damage;
    private DamageValueInfo _damageValueInfo;
    private Animator _animator;
    private string initName;

    void Awake()
    {
        textMesh=GetComponentInChildren<TextMesh>();
        initName = name.Replace("(Clone)", "");
    }

    public void UpdateStateObject(TorritroStateObject stateObject)
    {
    }

    private void OnEnable()
    {
        LudeoManager.Instance?.RegisterStateSaveable(this);
    }

    private void OnDisable()
    {
        LudeoManager.Instance?.DeregisterStateSaveable(this);
    }

    public void SetSaveState(TorritroStateObject saveDict)
    {
        if (!target)
        {
            return;
        }
        saveDict.SetAttribute("initName", Utility.ParseToLudeoNull(name));
        saveDict.SetAttribute("position", transform.position);
        saveDict.SetAttribute("siblingIndex", transform.GetSiblingIndex());
        if (transform.parent&&transform.parent.parent)
        {
            saveDict.SetAttribute("parent",Utility.ParseToLudeoNull(transform.parent.parent.name));
        }

        saveDict.SetAttribute("path", Utility.ParseToLudeoNull(Utility.GetGameObjectPath(gameObject, true, false)));
        saveDict.SetAttribute("key", Utility.ParseToLudeoNull(GetKey()));
        saveDict.SetAttribute("_damage", _damage);
        _damageValueInfo.SetSaveState (saveDict);
        saveDict.SetAttribute("_seed", _seed);
        saveDict.SetAttribute("value_str",Utility.ParseToLudeoNull(value_str));
        if (_animator)
        {
            saveDict.SetAttribute("fullPathHash", _animator.GetCurrentAnimatorStateInfo(0).fullPathHash);
            saveDict.SetAttribute("normalizedTime", _animator.GetCurrentAnimatorStateInfo(0).normalizedTime);
        }
    }

    public void PreRestoreState(TorritroStateObjectRestore saveDict)
    {
        _damageValueInfo = new DamageValueInfo();
        _damageValueInfo.PreRestoreState(saveDict);
    }
    
    public void RestoreState(TorritroStateObjectRestore saveDict)
    {
        saveDict.TryGetAttribute("initName", out string tempInitName);
        initName = Utility.ParseToLudeoNull(tempInitName);
        saveDict.TryGetAttribute("_seed", out _seed);
        _damageValueInfo.RestoreState(saveDict);
        saveDict.TryGetAttribute("_damage", out _damage);
        saveDict.TryGetAttribute("value_str", out string tempVSTR);
        value_str = Utility.ParseFromLudeoNull(tempVSTR);
        
        textMesh.text = value_str;
        float normalizedTime = 0;
        saveDict.TryGetAttribute("normalizedTime", out normalizedTime);
        int pathHash = 0;
        saveDict.TryGetAttribute("fullPathHash", out pathHash);
        if (!_animator) _animator = GetComponent<Animator>();
        _animator.Play(pathHash, 0, normalizedTime);
        if (normalizedTime > 1)
        {
            _animator.Play(pathHash, 0, 1);
        }
        else
        {
            _animator.Play(pathHash, 0, normalizedTime);
        }
    }

    void Update()
    {
        if (target != null)
        {
            transform.parent.position = target.position + offset_pos;
        }
    }

    public void Init(int damage, Transform target, DamageValueInfo damageValueInfo, float normalizedTime = 0f,
        int seed = -1)
    {
        if (target == null)
        {
            return;
        }
        _damage = damage;
        _damageValueInfo = damageValueInfo;
        this.target = target;
        Vector3 pos = target.position + damageValueInfo.offset;
        offset_pos = damageValueInfo.offset;
        transform.parent.position = pos;
        _animator = GetComponent<Animator>();
        if (damage > 0)
        {
            if (damageValueInfo.dir > 0)
            {
                _animator.Play("display_add_right", 0, normalizedTime);
            }
            else
            {
                _animator.Play("display_add_left", 0, normalizedTime);
            }

            value_str = "+" + damage.ToString();
        }
        else
        {
            //普通伤害
            if (damageValueInfo.debuffType == Debuff.DebuffType.None)
            {
                int rand = UnityEngine.Random.Range(0, 2);
                if (seed!=-1)
                {
                    rand = seed;
                }
                _seed = rand;
                if (damageValueInfo.isCritial)
                {
                    if (damageValueInfo.dir > 0)
                    {
                        _animator.Play("display_critical_right", 0, normalizedTime);
                    }
                    else
                    {
                        _animator.Play("display_critical_left", 0, normalizedTime);
                    }
                }
                else if (damageValueInfo.dir > 0)
                {
                    _animator.Play("display_right_" + rand.ToString(), 0, normalizedTime);
                }
                else
                {
                    _animator.Play("display_left_" + rand.ToString(), 0, normalizedTime);
                }
            }
            else
            {
                string right_left = damageValueInfo.dir > 0 ? "right" : "left";

                switch (damageValueInfo.debuffType)
                {
                    case Debuff.DebuffType.Burned:
                        _animator.Play("display_fire_" + right_left, 0, normalizedTime);
                        break;
                    case Debuff.DebuffType.Electrical:
                        _animator.Play("display_lightning_" + right_left, 0, normalizedTime);
                        break;
                    case Debuff.DebuffType.Freezing:
                        _animator.Play("display_ice_" + right_left, 0, normalizedTime);
                        break;
                    case Debuff.DebuffType.Poisoned:
                        _animator.Play("display_poison_" + right_left, 0, normalizedTime);
                        break;
                    case Debuff.DebuffType.Confused:
                        _animator.Play("display_chain_" + right_left, 0, normalizedTime);
                        break;
                    case Debuff.DebuffType.Bleeding:
                        _animator.Play("display_fire_" + right_left, 0, normalizedTime);
                        break;
                    default:
                        if (damageValueInfo.dir > 0)
                        {
                            _animator.Play("display_right_" + 0.ToString(), 0,
                                normalizedTime);
                        }
                        else
                        {
                            _animator.Play("display_left_" + 0.ToString(), 0,
                                normalizedTime);
                        }

                        break;
                }
            }

            value_str = (-damage).ToString();
        }

        textMesh.fontStyle = FontStyle.Normal;

        textMesh.text = value_str;
    }

    [StateSaveAttr]
    public void DestroySelf()
    {
        target = null;
        transform.parent.gameObject.transform.localPosition = far_pos;
        isCanReuse = true;
    }

    public GameObject GetRootObject()
    {
        return transform.parent.gameObject;
    }

    public string GetKey()
    {
        return Utility.GetGameObjectPath(gameObject,true);
    }

    public class DamageValueInfo:IStateSaveable
    {
        public Vector3 offset;
        public int dir;
        public bool isCritial=false;
        public Debuff.DebuffType debuffType = Debuff.DebuffType.None;
        public void SetSaveState(TorritroStateObject saveDict)
        {
            saveDict.SetAttribute("damagevalueinfo.offset",offset);
            saveDict.SetAttribute("damagevalueinfo.dir",dir);
            saveDict.SetAttribute("damagevalueinfo.isCritial",isCritial);
            saveDict.SetAttribute("damagevalueinfo.debuffType",(int)debuffType);
        }   
        public void PreRestoreState(TorritroStateObjectRestore saveDict)
        {
            
        }
        public void RestoreState(TorritroStateObjectRestore saveDict)
        {
            saveDict.TryGetAttribute("damagevalueinfo.offset",ref offset);
            saveDict.TryGetAttribute("damagevalueinfo.dir",out dir);
            saveDict.TryGetAttribute("damagevalueinfo.isCritial",out isCritial);
            saveDict.TryGetAttribute("damagevalueinfo.debuffType",out int temp);
            debuffType = (Debuff.DebuffType) temp;
        }

        public GameObject GetRootObject()
        {
            return null;
        }

        public string GetKey()
        {
            return null;
        }
    } 
}
}
