/*
 * Runs a fireball entity that a monster casts at a target. SetFireballInfo arms the fireball for
 * one cast: it sets the owner, target and damage and resets the body pose. SetFireBallCharging
 * then starts a charge, which CheckBeAttacked cancels if the owner is hit or dies. AimTarget, when
 * invoked, turns the target into per-step speeds and starts flight. Each frame, Moving feeds those
 * speeds to moveHandler and sinks the noumenon child until PlayExplode spawns explosion and
 * ignition effects. TurnReuse releases the effect for reuse on a timer, and save and restore carry
 * the flight state across.
 */
using UnityEngine;
using Solvenex;
using static Solvenex.Debuff;
using DrareRix;

public class Effect_Fireball: Entity
{

	//发射速度
	public float flyingSpeed = 10.0f;
    //抛物线高度
    public float fy = 2.5f;
    public string explodeEffectName;
    public string ignitionEffectName;
    public float fHigh = 1.72f;

    #region 设置变量

    /// <summary>
    /// The casting monster. Its MonsterAnim decides whether a charge is interrupted, and save state
    /// stores its sibling index.
    /// </summary>
    private Transform owner;

    //目标的坐标
    private Vector3 targetPos;
    private int damage = 1;
    private int hardValueDamage = 1;

    private Vector3 aimPosition = Vector3.zero;

    private Animator animator;

    /// <summary>
    /// Countdown after which TurnReuse sets effAnimator.can_reues. SetFireBallCharging sets it to 4
    /// s and an interrupted charge sets it to 1 s.
    /// </summary>
    private float manualReuseTimer = 2.0f;  
    private Transform particleEffectFire;
    #endregion


    //在火球准备开始move阶段
    private bool startMoving = false;
    //在火球准备开始的准备阶段
    private bool fireballCharging = false;

    //火球第一爆炸位置
    public float preExplotionY = 0.1f;
    private ParticlePlayEvent ppe;
    private MonsterAnim ownerAnim;

    private BoxCollider2D damageColider;

    private Solvenex.Effect_Animator effAnimator;

    /// <summary>
    /// Guards PlayExplode so that one cast spawns only one explosion. SetFireballInfo clears it for
    /// the next cast.
    /// </summary>
    private bool hasExplode = false;
    Transform fireballObj;
    /// <summary>
    /// Start pose of the noumenon child. SetFireballInfo puts the child back here because Moving
    /// translates it downward.
    /// </summary>
    Vector3 fireballObjInitialV3;
    Transform shadowObj;

    protected override void Start()
    {
        base.Start();

        animator = transform.GetComponent<Animator>();

        ppe = transform.GetComponent<ParticlePlayEvent>();

        damageColider = null;
        if (transform.Find("noumenon/damageObject") != null)
        {
            damageColider = transform.Find("noumenon/damageObject").GetComponent<BoxCollider2D>();
        }

        effAnimator = transform.GetComponent<Effect_Animator>();

        fireballObj = transform.Find("noumenon");
        fireballObjInitialV3 = fireballObj == null ? Vector3.zero : fireballObj.localPosition;
        shadowObj = transform.Find("shadow");

        if (ppe != null && ppe.particle_System.Count > 0)
        {
            // The first particle system marks where PlayExplode places the explosion and ignition
            // effects. Without it PlayExplode spawns nothing.
            particleEffectFire = ppe.particle_System[0].transform;
        }

        
    }

    protected override void Update()
    {
        CheckBeAttacked();

        Moving();

        TurnReuse();

        base.Update();

    }

    /// <summary>
    /// Returns early only when the effect is already reusable and not charging. Otherwise the timer
    /// counts down each frame and then marks the effect reusable.
    /// </summary>
    private void TurnReuse()
    {
        // 非充能状态，火球已播放跟随准备爆炸动画
        if (effAnimator.can_reues && !fireballCharging)
            return;

        if(manualReuseTimer > 0)
        {
            manualReuseTimer -= Time.deltaTime;
            return;
        }

        // 手动重置这个火球
        effAnimator.can_reues = true;
    }

    /// <summary>
    /// While charging, an owner that is hit, knocked down or dying cancels the cast. Particle 1
    /// plays and particle 0 stops, the animator freezes, and a 1 s timer lets TurnReuse free the
    /// effect.
    /// </summary>
    private void CheckBeAttacked()
    {
        if (!fireballCharging || owner == null || animator == null || ownerAnim == null) 
            return;

        if (ownerAnim.isBeAttacked() || ownerAnim.isBeKnockedDown() || ownerAnim.IsInDeadAnim() || ownerAnim.IsHadPlayDeadAnim())
        {
            ppe.PlayParticleSystem(1);
            ppe.StopParticleSystem(0);

            animator.speed = 0f;
            fireballCharging = false;

            ResetManualReuseTimer();
        }

    }
        
    private void ResetManualReuseTimer(float time = 1f)
    {
        manualReuseTimer = time;
    }

    /// <summary>
    /// Must be called before charging or aiming, because CheckBeAttacked, AimTarget and the damage
    /// setup read owner, targetPos and the damage values set here. If the noumenon child was not
    /// cached yet, it is looked up instead of reset.
    /// </summary>
    public void SetFireballInfo(Transform owner, Vector3 targetPos, int damage, int hardValueDamage)
    {
        this.damage = damage;
        this.hardValueDamage = hardValueDamage;
        this.owner = owner;
        this.targetPos = targetPos;

        if (animator == null)
        {
            animator = transform.GetComponent<Animator>();
        }

        animator.speed = 1f;
        ownerAnim = owner.GetComponent<MonsterAnim>();
        hasExplode = false;
        if (fireballObj)
        {
            fireballObj.localPosition = fireballObjInitialV3;
        }
        else
        {
            fireballObj = transform.Find("noumenon");
        }
        if (shadowObj)
        {
            shadowObj.gameObject.SetActive(true);
        }
        // The fireball stays in place until AimTarget starts movement.
        StopMoving();
    }

    public void SetFireBallCharging()
    {
        fireballCharging = true;
        ResetManualReuseTimer(4f);
    }

    /// <summary>
    /// Movement stops before any lookup, so it stays stopped even if an effect below is missing and
    /// nothing explodes. On success the explosion sits 0.2 below the fire particle. The fire
    /// particle and the damage collider are turned off, and the shadow is hidden.
    /// </summary>
    private void PlayExplode()
    {
        if (hasExplode)
        {
            return;
        }
        StopMoving();
        if (ddSystem == null)
            return;

        var explodeEffect = ddSystem.effectsMgr.getEffectByName(explodeEffectName);

        if (explodeEffect == null)
            return;

        var e_a = explodeEffect.GetComponent<Effect_Animator>();

        if (e_a == null)
            return;

        if (particleEffectFire == null)
            return;

        DamageInfoSetting(explodeEffect);
        explodeEffect.transform.position = particleEffectFire.transform.position + Vector3.up * (- 0.2f);
        particleEffectFire.gameObject.SetActive(false);
        if (damageColider)
        {
            damageColider.enabled = false;
        }
        hasExplode = true;
        var ignitionEffect = ddSystem.effectsMgr.getEffectByName(ignitionEffectName);
        if (ignitionEffect)
        {
            ignitionEffect.transform.position = particleEffectFire.transform.position;
        }
        e_a.init();
        if (shadowObj)
        {
            shadowObj.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Expects the explosion prefab to contain noumenon/damageObject with a DamageInfo. It copies
    /// this cast's damage, hard value and owner onto that object.
    /// </summary>
    private void DamageInfoSetting(GameObject explodeEffect)
    {
		DamageInfo di = null;
        if (explodeEffect.transform.Find("noumenon/damageObject") != null)
        {
            di = explodeEffect.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
        }

        di.damage = damage;
        di.hard_value = hardValueDamage;
        di.tag = "damage_collider";
        di.creature = owner;
        di.atk_dir = ActionInfo.AttackDir.Explode;
    }

    /// <summary>
    /// Pushes the aim point away from the target vertically by fy, scaled by the vertical share of
    /// the distance. Example: from (0,0) to target (3,4) with fy 2.5, FY is -2.5·4/7 ≈ -1.43 and
    /// the aim point is (3, 5.43). That is about 6.2 away, so flytime ≈ 0.62 s at speed 10.
    /// </summary>
    void AimTarget()
    {
        float FY = 0;
        //上下抛物线高度
        Vector3 differenceV3 = targetPos - transform.position;
        if (targetPos.y > transform.position.y)
        {
            FY = -fy;
        }
        else
        {
            FY = fy;
        }
        FY *= Mathf.Abs(differenceV3.y) / (Mathf.Abs(differenceV3.x) + Mathf.Abs(differenceV3.y));

        aimPosition = targetPos + Vector3.up * (-FY);
        //防止火球飞低
        Vector3 tempTargetV3 = aimPosition - transform.position;
        // Aim points closer than 3 units are pushed out to 3 along the same direction. At the
        // default speed of 10 the flight therefore lasts at least 0.3 s.
        if (tempTargetV3.magnitude < 3)
        {
            aimPosition = transform.position + tempTargetV3.normalized * 3;
        }

        Vector3 tempAimV3 = aimPosition - transform.position;

        float flytime = tempAimV3.magnitude / flyingSpeed;

        // Speeds are per step at 60 steps per second. Moving multiplies them back by 60, so the
        // net rate is tempAimV3 / flytime. In the example that gives xSpeed ≈ 0.081 and ySpeed ≈
        // 0.146.
        xSpeed = tempAimV3.x / (flytime * 60);
        ySpeed = tempAimV3.y / (flytime * 60);

        // The noumenon child sinks fHigh over the flight time: 1.72 / 0.62 ≈ 2.77 units per second
        // in the example.
        fireballObjDownSpeed = fHigh / flytime;

        if (owner)
        {
            MonsterAI ai = owner.GetComponent<MonsterAI>();
            if (ai)
            {
                ai.turnToTarget();
            }
        }

        StartMoving();

    }

    /// <summary>
    /// Reads the animator, the Effect_Animator, and the noumenon and shadow children found in
    /// Start, so Start must have run and found them. Together with the speeds, these let a restore
    /// resume mid-flight.
    /// </summary>
    public override void SetSaveState(TorritroStateObject saveDict)
    {
        base.SetSaveState(saveDict);
        // Saves the caster's sibling index, which RestoreState matches against the mage's sibling
        // index.
        saveDict.SetAttribute("owner", owner != null ? owner.GetSiblingIndex() : -1);
        saveDict.SetAttribute("targetPos", targetPos);
        saveDict.SetAttribute("damage", damage);
        saveDict.SetAttribute("hardValueDamage", hardValueDamage);
        saveDict.SetAttribute("aimPosition", aimPosition);
        saveDict.SetAttribute("animator.speed", animator.speed);
        saveDict.SetAttribute("startMoving", startMoving);
        saveDict.SetAttribute("fireballCharging", fireballCharging);
        saveDict.SetAttribute("manualReuseTimer", manualReuseTimer);
        saveDict.SetAttribute("effAnimator.can_reues", effAnimator.can_reues);
        saveDict.SetAttribute("hasExplode", hasExplode);
        saveDict.SetAttribute("fireballObj.localPosition", fireballObj.localPosition);
        saveDict.SetAttribute("shadowObj.gameObject.activeSelf", shadowObj.gameObject.activeSelf);
        saveDict.SetAttribute("ySpeed", ySpeed);
        saveDict.SetAttribute("xSpeed", xSpeed);
        saveDict.SetAttribute("fireballObjDownSpeed", fireballObjDownSpeed);

    }

    public override void RestoreState(TorritroStateObjectRestore saveDict)
    {
        base.RestoreState(saveDict);
        int owner = 0;
        saveDict.TryGetAttribute("owner", out owner);
        // Rebinds owner to the first AI_ForgottenMage_Red whose sibling index matches the saved
        // one. A saved -1, or no match, leaves owner as it was.
        foreach (var inst in FindObjectsOfType<AI_ForgottenMage_Red>())
        {
            Transform tempT = inst.transform;
            if(tempT.GetSiblingIndex() == owner)
            {
                this.owner = tempT;
                break;
            }
        }
        saveDict.TryGetAttribute("targetPos", ref targetPos);
        saveDict.TryGetAttribute("damage", out damage);
        saveDict.TryGetAttribute("hardValueDamage", out hardValueDamage);
        saveDict.TryGetAttribute("aimPosition", ref aimPosition);
        if (animator)
        {
            float ss;
            saveDict.TryGetAttribute("animator.speed", out ss);
            animator.speed = ss;
        }
        saveDict.TryGetAttribute("hardValueDamage", out hardValueDamage);
        saveDict.TryGetAttribute("startMoving", out startMoving);
        saveDict.TryGetAttribute("fireballCharging", out fireballCharging);
        saveDict.TryGetAttribute("manualReuseTimer", out manualReuseTimer);
        saveDict.TryGetAttribute("effAnimator.can_reues", out effAnimator.can_reues);
        saveDict.TryGetAttribute("hasExplode", out hasExplode);
        // Restores the drop depth so that Moving's explosion check continues from the saved point.
        if (fireballObj)
        {
            Vector3 localPosition = default(Vector3);
            saveDict.TryGetAttribute("fireballObj.localPosition", ref localPosition);
            fireballObj.localPosition = localPosition;
        }
        if (shadowObj)
        {
            bool sActiveSelf;
            saveDict.TryGetAttribute("shadowObj.gameObject.activeSelf", out sActiveSelf);
            shadowObj.gameObject.SetActive(sActiveSelf);
        }
        saveDict.TryGetAttribute("ySpeed", out ySpeed);
        saveDict.TryGetAttribute("xSpeed", out xSpeed);
        saveDict.TryGetAttribute("fireballObjDownSpeed", out fireballObjDownSpeed);

    }

    void StartMoving()
    {
        startMoving = true;
        fireballCharging = false;
    }

    void StopMoving()
    {
        startMoving = false;
    }

    float ySpeed, xSpeed;
    float fireballObjDownSpeed;

    /// <summary>
    /// The whole fireball travels through moveHandler while the noumenon child sinks in its own
    /// space. The explosion fires once the child's local y falls to preExplotionY - 0.9, which is
    /// -0.8 with the default 0.1.
    /// </summary>
    void Moving()
    {
        if (!startMoving)
        {
            return;
        }
        // Scaled by 60 steps per second, so moveHandler offsets act as rates.
        moveHandler.offset_x = xSpeed * 60f;
        moveHandler.offset_y = ySpeed * 60f;
        if (fireballObj)
        {
            fireballObj.Translate(Vector3.up * (-fireballObjDownSpeed) * Time.deltaTime, Space.Self);
            if(fireballObj.localPosition.y + 0.9f - preExplotionY <= 0)
            {
                PlayExplode();
            }
        }
    }

    /// <summary>
    /// Ends the flight early through the same once-only explosion path.
    /// </summary>
    void attackCollided()
    {
        PlayExplode();
    }
}
