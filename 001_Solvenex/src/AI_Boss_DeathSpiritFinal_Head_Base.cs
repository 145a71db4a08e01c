/*
 * Drives one head of a multi-head boss. Each frame it works only after the main body has started
 * its AI, and stops once the boss dies or this head is over. UpdateCheckForAttack uses the
 * animator state and a cooldown to set isCanAtk when any living target in the main body's list is
 * inside the attack-range rectangle. Attack, called from outside, restarts the cooldown, plays
 * attack0 and picks the nearest target. UpdateAtkingMove and the MoveAgainProcess coroutine then
 * step the head toward that target inside the move box, and the head drifts back to its start once
 * attack0 ends. Event methods toggle the hittable collider; timers, flags and the seed go through
 * the state-save interface.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using OPS.Obfuscator.Attribute;
using ND;
using DrareRix;
using UnityEngine;

namespace Solvenex
{
public class AI_Boss_DeathSpiritFinal_Head_Base : MonoBehaviour, IStateSaveable
{
    public enum HeadType
    {
        Main,
        A,
        B,
        C,
        D,
        E,
        F,
        G
    }
    public AI_Boss_DeathSpiritFinal_MainBody main_body;
    public HeadType head_type;
    [NonSerialized]
    public bool isAtking;
    /// <summary>
    /// Grace period set by Attack: while it runs the animator is not read, so isAtking is not
    /// cleared before the cross-fade into attack0 has started.
    /// </summary>
    private float checkAtking_timer;
    [NonSerialized]
    public bool isCanAtk;
    /// <summary>
    /// Cooldown length in seconds; atk_timer counts up to it before the range check can set
    /// isCanAtk.
    /// </summary>
    public float atk_interval;
    protected float atk_timer;

    public int atk_damage;

    protected DDSystem ddSystem;
    protected Monster mainBody_monster;
    protected Animator m_animator;
    protected DamageInfo m_damageInfo;
    protected bool isOver;

    public Transform beAtked_collider;
    /// <summary>
    /// Start position of the hittable collider; the head's offset from origin_pos is added to it
    /// when the collider is switched on.
    /// </summary>
    protected Vector2 beAtked_collider_origin_pos;
    protected BoxCollider2D beAtked_box;

	public Transform move_LB;
	public Transform move_RT;
	public float move_speed;
	/// <summary>
	/// Fraction of attack0's normalized time during which UpdateAtkingMove still steps toward the
	/// target.
	/// </summary>
	public float move_normalized_time;
	public Transform origin_hit_point;
    public Transform atk_range_LB;
    public Transform atk_range_RT;
	/// <summary>
	/// Start position of the head; the head's current offset from it is applied to the hit point,
	/// the sort object and the hittable collider.
	/// </summary>
	protected Vector2 origin_pos;
	protected Transform nearest_atk_target;
	public Transform sort_obj;
    protected Vector2 sort_origin_pos;
    protected int m_seed;

    private void OnEnable()
    {
        
        LudeoManager.Instance?.RegisterStateSaveable(this);
    }

    private void OnDisable()
    {
        LudeoManager.Instance?.DeregisterStateSaveable(this);
    }

    // Start is called before the first frame update
    protected virtual void Start()
    {
        ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        m_animator = GetComponent<Animator>();
        mainBody_monster = main_body.GetComponent<Monster>();
        origin_pos = transform.position;
        if(sort_obj != null)
        {
            sort_origin_pos = sort_obj.position;
        }
        if(beAtked_collider != null)
        {
            beAtked_collider_origin_pos = beAtked_collider.position;
            beAtked_box = beAtked_collider.Find("noumenon").GetComponent<BoxCollider2D>();
            beAtked_box.enabled = false;
            // The hittable collider starts disabled and parked at (50, 50); EvtCanBeAtked brings
            // it back next to the head.
            beAtked_collider.position = new Vector3(50, 50, 0);
        }
        // Damage scales with difficulty: 1.0, then +0.2 at 2, +0.1 at 3 and +0.1 at 4, so 1.4 from
        // 4 up. For example, 100 at difficulty 2 becomes (int)(100 * 1.2) = 120. The cast
        // truncates, and Start scales the serialized value once per instance.
        float mul = 1f;
        if (DDSystem.GameDifficulty >= 2)
        {
            mul += .2f;
        }
        if (DDSystem.GameDifficulty >= 3)
        {
            mul += .1f;
        }
        if (DDSystem.GameDifficulty >= 4)
        {
            mul += .1f;
        }
        atk_damage = (int)(atk_damage * mul);
        Transform temp = transform.Find("noumenon/damageObject");
        if(temp != null)
        {
            m_damageInfo = temp.GetComponent<DamageInfo>();
            m_damageInfo.damage = atk_damage;
        }
        m_animator.Play("unactivated");
        // The cooldown starts at a random point between half and all of atk_interval, so a head's
        // first attack becomes possible after 0 to half an interval.
        atk_timer = UnityEngine.Random.Range(atk_interval / 2, atk_interval);
    }

    // Update is called once per frame
    protected virtual void Update()
    {
        if(isOver)
        {
            return;
        }
        if(!main_body.isStartAI)
        {
            return;
        }
        if(main_body.isBossDied)
        {
            return;
        }
        // The check runs before the move, so the attack flags are updated before the head's motion
        // this frame.
        UpdateCheckForAttack();
        UpdateAtkingMove();
    }

    public virtual void Born()
    {
        this.m_animator.CrossFade("born", 0.1f);
    }

    protected virtual void UpdateCheckForAttack()
    {
        // While the grace timer runs, the animator check is skipped and the code falls through to
        // the cooldown. During a transition the flags keep their values.
        if(checkAtking_timer > 0f)
        {
            checkAtking_timer -= Time.deltaTime;
        }
        else if (!m_animator.IsInTransition(0))
		{
			AnimatorStateInfo ast_info = m_animator.GetCurrentAnimatorStateInfo(0);
			// In attack0 or attack1 the head is busy: isCanAtk stays false, and the early return
			// also stops the cooldown from advancing during the attack animation.
			if (ast_info.fullPathHash == Animator.StringToHash("Base Layer.attack0") || ast_info.fullPathHash == Animator.StringToHash("Base Layer.attack1"))
			{
				//正在攻击动作中
                this.isAtking = true;
                this.isCanAtk = false;
                return;
			}
            else
            {
                this.isAtking = false;
            }
        }
		// Example: with atk_interval 4 and atk_timer 3.99, one 0.02 s frame brings it to 4.01 and
		// still returns. The range check first runs on the next frame.
		if(atk_timer < atk_interval)
		{
			atk_timer += Time.deltaTime;
            isCanAtk = false;
            return;
		}
		bool target_in_range = false;
		// The first living target found in range is enough. Null and dead entries are skipped, and
		// an empty list leaves isCanAtk false.
		for(int i = 0; i < main_body.attack_target_list.Count; i++)
		{
			Creature atk_target = main_body.attack_target_list[i];
			if(atk_target == null || !atk_target.IsAlive)
			{
				continue;
			}
			Vector2 atk_pos = atk_target.transform.position;
			//检测是否在攻击范围内
			if (atk_pos.x > atk_range_LB.position.x && atk_pos.x < atk_range_RT.position.x && atk_pos.y > atk_range_LB.position.y && atk_pos.y < atk_range_RT.position.y)
			{
				target_in_range = true;
				break;
			}
		}
		if (target_in_range)
		{
			isCanAtk = true;
		}
        else
        {
            isCanAtk = false;
        }
    }

	protected virtual void UpdateAtkingMove()
	{
		AnimatorStateInfo ast_info = m_animator.GetCurrentAnimatorStateInfo(0);
		if (ast_info.fullPathHash == Animator.StringToHash("Base Layer.attack0"))
		{
			// Movement needs a target from Attack, a point still before move_normalized_time, and
			// distinct move_LB and move_RT transforms. Assigning the same transform to both turns
			// movement off.
			if (nearest_atk_target != null && ast_info.normalizedTime < move_normalized_time && move_LB != move_RT)
			{
				//向nearest_atk_target附近移动
				Vector2 atk_dir = ((Vector2)(nearest_atk_target.position - origin_hit_point.position)).normalized;
				// next_pos predicts where the hit point lands after this step: the head's offset
				// from origin_pos, plus the hit point's position, plus one step.
				Vector2 next_pos = ((Vector2)transform.position - origin_pos) + (Vector2)origin_hit_point.position;
				next_pos += atk_dir * move_speed * Time.deltaTime;
				Vector3 dir_mul = (Vector3)(atk_dir * move_speed * Time.deltaTime);
				//判定范围
				if(next_pos.x < move_LB.position.x && atk_dir.x < 0f)
				{
					//left area
					dir_mul.x = 0;

				}
				else if(next_pos.x > move_RT.position.x && atk_dir.x > 0f)
				{
					//right
					dir_mul.x = 0;
				}
				// Each axis stops only when the predicted point is past the box edge and still
				// heading outward, so moving back inside is always allowed. Example: next_pos.x
				// left of move_LB with atk_dir.x = -0.6 zeroes the x step but keeps the y step.
				if(next_pos.y < move_LB.position.y && atk_dir.y < 0f)
				{
					dir_mul.y = 0;
				}
				else if(next_pos.y > move_RT.position.y && atk_dir.y > 0f)
				{
					dir_mul.y = 0;
				}
				// This is reached only when attack0 is the current state, so in attack0 after
				// move_normalized_time the head neither advances nor returns.
				transform.position += dir_mul;
			}
		}
		else
		{
			//攻击动作结束后，回到原位
			if(MyMath.DistanceYHalf(transform.position, origin_pos) > 0.10f)
			{
				// In every state other than attack0, including attack1, the head heads back to
				// origin_pos at half speed until MyMath.DistanceYHalf is 0.10 or less.
				Vector2 dir = (origin_pos - (Vector2)transform.position).normalized;
				transform.position += (Vector3)dir * move_speed * Time.deltaTime * 0.5f;
			}
		}
		if(sort_obj != null)
		{
			// The sort object keeps its starting offset from the head by taking the head's
			// displacement from origin_pos.
			Vector3 p = this.sort_origin_pos;
			p += this.transform.position - (Vector3)origin_pos;
			sort_obj.transform.position = p;
		}
	}

	[DoNotRename]
	private void EvtMoveAgain(float duration)
	{
		StartCoroutine(MoveAgainProcess(duration));
	}

	/// <summary>
	/// For duration seconds it steps toward the target at the end of each frame while attack0
	/// plays. It runs alongside UpdateAtkingMove, so the head can take two steps in one frame.
	/// Unlike UpdateAtkingMove, it aims from the predicted point and does not check
	/// move_normalized_time or whether move_LB differs from move_RT.
	/// </summary>
	private IEnumerator MoveAgainProcess(float duration)
	{
		float timer = 0f;
		while(true)
		{
			// The time is counted before the first yield, so the frame that started the coroutine
			// counts toward duration.
			timer += Time.deltaTime;
			if(timer > duration)
			{
				break;
			}
			yield return new WaitForEndOfFrame();
			AnimatorStateInfo ast_info = m_animator.GetCurrentAnimatorStateInfo(0);
			if (ast_info.fullPathHash == Animator.StringToHash("Base Layer.attack0"))
			{
				if (nearest_atk_target != null)
				{
					//向nearest_atk_target附近移动
					Vector2 next_pos = ((Vector2)transform.position - origin_pos) + (Vector2)origin_hit_point.position;
					Vector2 atk_dir = ((Vector2)nearest_atk_target.position - next_pos).normalized;
					next_pos += atk_dir * move_speed * Time.deltaTime;
					Vector3 dir_mul = (Vector3)(atk_dir * move_speed * Time.deltaTime);
					//判定范围
					if (next_pos.x < move_LB.position.x && atk_dir.x < 0f)
					{
						//left area
						dir_mul.x = 0;

					}
					else if (next_pos.x > move_RT.position.x && atk_dir.x > 0f)
					{
						//right
						dir_mul.x = 0;
					}
					if (next_pos.y < move_LB.position.y && atk_dir.y < 0f)
					{
						dir_mul.y = 0;
					}
					else if (next_pos.y > move_RT.position.y && atk_dir.y > 0f)
					{
						dir_mul.y = 0;
					}
					transform.position += dir_mul;
				}
			}
		}
	}

    //seed：随机种子
    public virtual void Attack(int seed)
    {
        this.m_seed = seed;
        // Restarting atk_timer begins a new cooldown, and the 0.5 s grace period keeps the
        // animator check from clearing isAtking before attack0 starts.
        atk_timer = 0f;
        this.isAtking = true;
        this.checkAtking_timer = 0.5f;
        //进入攻击动画
        this.m_animator.CrossFade("attack0", 0.1f);
        nearest_atk_target = null;
        //寻找最近的目标
        float near_distance = int.MaxValue;
        for(int i = 0; i < main_body.attack_target_list.Count; i++)
        {
            Creature target = main_body.attack_target_list[i];
            if(target == null || !target.IsAlive)
            {
                continue;
			}
			float tmp_dis = MyMath.DistanceYHalf((Vector2)target.transform.position, origin_hit_point.position);
			if(tmp_dis < near_distance)
			{
				//找到新的最近对象
				near_distance = tmp_dis;
				nearest_atk_target = target.transform;
			}
        }
    }

    public virtual void BossDie()
    {
        // isOver makes Update return at once from now on, so no further checks or moves happen.
        isOver = true;
        m_animator.Play("die");
    }

    public void SetSeed(int seed)
    {
        this.m_seed = seed;
    }

    [DoNotRename]
    protected virtual void EvtCanBeAtked(int beAtked)
    {
        // beAtked_box exists only when beAtked_collider was assigned before Start. Zero parks and
        // disables the box; any other value enables it at its start position plus the head's
        // displacement.
        if(this.beAtked_box != null)
        {
            if(beAtked == 0)
            {
                this.beAtked_box.enabled = false;
                this.beAtked_collider.position = new Vector3(50, 50, 0);
            }
            else
            {
                this.beAtked_box.enabled = true;
                if(this.beAtked_collider != null)
                {
                    Vector3 p = this.beAtked_collider_origin_pos;
                    p += this.transform.position - (Vector3)origin_pos;
                    this.beAtked_collider.position = p;
                }
            }
        }
    }

    public void SetSaveState(TorritroStateObject saveDict)
    {
        saveDict.SetAttribute("isAtking", this.isAtking);
        saveDict.SetAttribute("checkAtking_timer", this.checkAtking_timer);
        saveDict.SetAttribute("isCanAtk", this.isCanAtk);
        saveDict.SetAttribute("atk_timer", this.atk_timer);
        saveDict.SetAttribute("isOver", this.isOver);
        // Unity object checks skip null colliders, so the collider entries are written and read
        // only when those objects exist.
        if(this.beAtked_collider)
        {
            saveDict.SetAttribute("beAtked_collider.position", this.beAtked_collider.position);
        }
        if(this.beAtked_box)
        {
            saveDict.SetAttribute("beAtked_box.enabled", this.beAtked_box.enabled);
        }
        saveDict.SetAttribute("m_seed", this.m_seed);
        saveDict.SetAttribute("path", Utility.ParseToLudeoNull(Utility.GetGameObjectPath(GetRootObject(), true, false)));
        saveDict.SetAttribute("key", Utility.ParseToLudeoNull(GetKey()));
    }

    public void PreRestoreState(TorritroStateObjectRestore saveDict)
    {
    }

    public void RestoreState(TorritroStateObjectRestore saveDict)
    {
        saveDict.TryGetAttribute("isAtking", out this.isAtking);
        saveDict.TryGetAttribute("checkAtking_timer", out this.checkAtking_timer);
        saveDict.TryGetAttribute("isCanAtk", out this.isCanAtk);
        saveDict.TryGetAttribute("atk_timer", out this.atk_timer);
        saveDict.TryGetAttribute("isOver", out this.isOver);
        Vector3 p = new Vector3();
        if (this.beAtked_collider)
        {
            saveDict.TryGetAttribute("beAtked_collider.position", out p);
            this.beAtked_collider.position = p;
        }
        if (this.beAtked_box)
        {
            bool enabled;
            saveDict.TryGetAttribute("beAtked_box.enabled", out enabled);
            this.beAtked_box.enabled = enabled;
        }
        saveDict.TryGetAttribute("m_seed", out this.m_seed);
    }

    public GameObject GetRootObject()
    {
        return this.gameObject;
    }
    public string GetKey()
    {
        return Utility.GetGameObjectPath(this.gameObject, true, true);
    }
}
}
