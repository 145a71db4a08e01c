/*
 * Runs a timed burst-charge skill on the owning hero. InitExtraObj opens a durationTime window,
 * registers for hero attack events, lights the weapon fire and sets destruction at 1.5 times the
 * window. During the window a burning ground effect spawns at the hero every groundFrameTime. Each
 * spear_skillAction3_burstcharge attack spawns an explosion on the hit target, with explodeTime as
 * a cooldown between explosions. When the window ends, or the object is destroyed first, the
 * weapon fire is switched back once. Timers and the end flag are saved and restored.
 */
using UnityEngine;
using Photon.Pun;
using DrareRix;
using Solvenex;
using static Solvenex.Debuff;

public class skill_net_burstCharge : ExtraObjInNet, Observer
{
    #region 复原变量
    private float explodeTimer = 0f;
    private float durationTimer = 0f;
    private bool skillEnd = false;
    #endregion

    #region 编辑器属性
    public float explodeTime = 0.2f;
    public float durationTime = 1.0f;

    public float explodeDamageFactor = 0.5f;
    public int explodeHardValueDamage = 15;
    public string explodeEffectName = "fire_explodeCharge_effect";

    public float frameDamageFactor = 0.1f;
    public float groundFrameTime = 0.1f;
    /// <summary>
    /// Counts down to the next ground effect. InitExtraObj zeroes it, so the first effect spawns on
    /// the first update.
    /// </summary>
    private float groundFrameTimer = 0.1f;
    public string groundFrameEffectName = "ignition_fire_burstCharge";

    public string weaponPath = "noumenon/Rhand/Rweapon";
    public string weaponffectName = "effect_fireBullet_burstCharge";
    public string weaponEffectPath = "noumenon/burstCharge_effect";

    /// <summary>
    /// Damage per ground effect, fixed at init. Attack 100 with factor 0.1 gives 10, and that same
    /// value is the Burned debuff amount.
    /// </summary>
    private int frameDamage = 1;

    private Transform weaponEffect;

    #endregion


    public void ClearSelfFromSub()
    {
        CharacterAttackSub.GetInstance().removeObserver(this);
    }

    public void onNotify(ObEvent obEvent)
    {
        // Attacks count only inside the duration window and outside the explosion cooldown.
        if (durationTimer <= 0f || explodeTimer > 0f)
            return;

        if (owner_net == null || OwnerHero == null)
            return;

        // 英雄攻击的技能
        if (obEvent.type == ObEventType.CharacterAttack)
        {
            AttackInfo attackInfo = (AttackInfo)obEvent.obj;
            if (attackInfo.action_name == "spear_skillAction3_burstcharge")
            {
                PlayExplode(attackInfo.injurer);
            }
        }
    }

    #region Main

    protected override void Start()
    {
        base.Start();
    }
    protected override void InitExtraObj()
    {
        base.InitExtraObj();

        explodeTimer = 0f;
        durationTimer = durationTime;
        groundFrameTimer = 0f;

        CharacterAttackSub.GetInstance().addObserver(this);

        // Example: a 1.0 s window gives destruction at 1.5 s, so the object outlives the window by
        // half its length.
        destroy_timer = durationTime * 1.5f;

        frameDamage = (int)(OwnerHero.propertiesInspector.attack * frameDamageFactor);

        weaponEffect = FindEffectTransform(weaponPath, weaponEffectPath);
        skillEnd = false;
        PlayFireHand();

    }

    protected override void Update()
    {
        base.Update();
        TimerHandle();
        PlayGroundFrame();
    }

    protected override void OnDestroy()
    {
        // skillEnd makes StopFireHand run once, whether the window ended in TimerHandle or the
        // object is destroyed early.
        if (!skillEnd)
        {
            StopFireHand();
            skillEnd = true;
        }
        weaponEffect = null;
        base.OnDestroy();
    }

    private void TimerHandle()
    {
        durationTimer -= Time.deltaTime;
        if (durationTimer <= 0 && !skillEnd)
        {
            StopFireHand();
            skillEnd = true;
        }

        if(explodeTimer > 0)
        {
            explodeTimer -= Time.deltaTime;
        }

        if(groundFrameTimer > 0)
        {
            groundFrameTimer -= Time.deltaTime;
        }
    }

    #endregion
    /// <summary>
    /// Starting explodeTimer at the end is what makes onNotify ignore further attacks for
    /// explodeTime. If an effect lookup fails, no cooldown starts.
    /// </summary>
    private void PlayExplode(Transform target)
    {
        if (ddSystem == null)
            return;

        var explodeEffect = ddSystem.effectsMgr.getEffectByName(explodeEffectName);

        if (explodeEffect == null)
            return;

        var e_a = explodeEffect.GetComponent<Effect_Animator>();

        if (e_a == null)
            return;

        DamageInfoSetting(explodeEffect);
        explodeEffect.transform.position = target.position;
        e_a.init();

        explodeTimer = explodeTime;

    }

    private void PlayGroundFrame()
    {
        if (ddSystem == null || OwnerHero == null)
            return;

        // No ground effects spawn after the window closes, even though the object lives on until
        // destroy_timer.
        if (groundFrameTimer > 0 || durationTimer <= 0)
            return;
        
        var groundEffect = ddSystem.effectsMgr.getEffectByName(groundFrameEffectName);

        if (groundEffect)
        {
            DamageInfoSettingFrame(groundEffect);
            groundEffect.transform.position = OwnerHero.transform.position;
        }
        groundFrameTimer = groundFrameTime;
        
    }

    /// <summary>
    /// Particle 0 plays and particle 1 stops while the skill is active. StopFireHand swaps them
    /// back.
    /// </summary>
    private void PlayFireHand()
    {
        if (weaponEffect == null)
            return;

        var ppe = weaponEffect.GetComponent<ParticlePlayEvent>();
        ppe.PlayParticleSystem(0);
        ppe.StopParticleSystem(1);

    }

    private void StopFireHand()
    {
        if (weaponEffect == null)
            return;

        var ppe = weaponEffect.GetComponent<ParticlePlayEvent>();
        ppe.StopParticleSystem(0);
        ppe.PlayParticleSystem(1);
    }

    private void DamageInfoSetting(GameObject explodeEffect)
    {
        var creature = OwnerHero.GetComponent<Creature>();

        DamageInfo di = null;

        if (explodeEffect.transform.Find("noumenon/damageObject") != null)
        {
            di = explodeEffect.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
        }

        // The cast to int truncates: attack 25 × 0.5 gives 12.
        di.damage = (int)(creature.propertiesInspector.attack * explodeDamageFactor);
        di.hard_value = explodeHardValueDamage;
        di.tag = "mDamage_collider";
        di.creature = OwnerHero.transform;
        di.atk_dir = ActionInfo.AttackDir.Explode;
    }

    private void DamageInfoSettingFrame(GameObject frameEffect)
    {
        var creature = OwnerHero.GetComponent<Creature>();

        DamageInfo di = null;

        if (frameEffect.transform.Find("noumenon/damageObject") != null)
        {
            di = frameEffect.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
        }

        di.damage = frameDamage;
        di.hard_value = 0;
        di.tag = "mDamage_collider";
        di.creature = OwnerHero.transform;
        di.atk_dir = ActionInfo.AttackDir.Both;
        // Ground hits carry no hard value but apply Burned with a strength equal to frameDamage.
        di.debuff_obj = DebuffInfo.GetDebuffInfoByType(DebuffType.Burned, frameDamage);
    }

    /// <summary>
    /// Finds the WeaponImbue under the hero's weapon path, then effectPath relative to it. Returns
    /// null if either is missing, which turns PlayFireHand and StopFireHand into no-ops.
    /// </summary>
    private Transform FindEffectTransform(string objPath, string effectPath)
    {
        WeaponImbue weaponEffectScript = null;
        if (OwnerHero.transform.Find(objPath) != null)
        {
            weaponEffectScript = OwnerHero.transform.Find(objPath).GetComponentInChildren<WeaponImbue>();
        }

        if (weaponEffectScript == null)
            return null;

        return weaponEffectScript.transform.Find(effectPath);
    }

    public override void SetSaveState(TorritroStateObject saveDict)
    {
        base.SetSaveState(saveDict);
        saveDict.SetAttribute("groundFrameTimer", groundFrameTimer);
        saveDict.SetAttribute("explodeTimer", explodeTimer);
        saveDict.SetAttribute("durationTimer", durationTimer);
        saveDict.SetAttribute("skillEnd", skillEnd);
    }

    public override void RestoreState(TorritroStateObjectRestore saveDict)
    {
        base.RestoreState(saveDict);
        saveDict.TryGetAttribute("groundFrameTimer", out groundFrameTimer);
        saveDict.TryGetAttribute("explodeTimer", out explodeTimer);
        saveDict.TryGetAttribute("durationTimer", out durationTimer);
        saveDict.TryGetAttribute("skillEnd", out skillEnd);
    }
}
