/*
 * A treasure prop that, once picked up, attaches a fire effect to each of the owner's feet and
 * cycles an ignition state. Ignition stays on until ignitionTimer exceeds ignitionDuration and
 * restarts once the timer passes ignitionInterval. While ignition is on and the hero is moving,
 * each stretch of about 0.8 units of travel drops a damaging effect that carries a debuff and is
 * turned toward the direction of travel. A sound also repeats every 2 s while ignited.
 */
using ND;
using NET_Solvenex;
using System.Collections.Generic;
using Solvenex;
using static Solvenex.Debuff;
using UnityEngine;

public class ForstFoot : PropTreasure
{

    public float ignitionDuration = 5f;//持续多久
    public float ignitionInterval = 10f;//禁用多久
    public float ignitionDamageFactor = 0.2f;//20%攻击力

    public GameObject ignitionEffectPrefab;

    public string ignitionFootAudio;

    public DebuffType ignitionDebuff;

    private Solvenex.HeroAnim heroAnim;

    private GameObject leftIgnitionEffect;

    private GameObject rightIgnitionEffect;

    private Vector3 lastBurnPos;

    private float ignitionTimer = 0;

    private float audioTimer = 0;

    private bool isIgnition = false;

    List<ParticleSystem> _psList;

    protected override void PickUp()
    {
        base.PickUp();
        _psList = new List<ParticleSystem>();
        // heroAnim is cached for the isMoving check in Update.
        this.heroAnim = props.Owner.GetComponent<Solvenex.HeroAnim>();
        leftIgnitionEffect = Instantiate(this.ignitionEffectPrefab);
        leftIgnitionEffect.transform.parent = props.Owner.transform.Find("noumenon/Lfoot");
        leftIgnitionEffect.transform.localPosition = Vector3.zero;
        // Particle systems from both feet go into one list so that Start/StopIgnition can toggle
        // them together.
        _psList.AddRange(leftIgnitionEffect.GetComponentsInChildren<ParticleSystem>());
        rightIgnitionEffect = Instantiate(this.ignitionEffectPrefab);
        rightIgnitionEffect.transform.parent = props.Owner.transform.Find("noumenon/Rfoot");
        rightIgnitionEffect.transform.localPosition = Vector3.zero;
        _psList.AddRange(rightIgnitionEffect.GetComponentsInChildren<ParticleSystem>());
        StartIgnition();
    }

    void Update()
    {

        if (null == props.Owner || !props.isPickup)
        {
            return;
        }

        // The timer restarts on each ignition; with the defaults 5 and 10, ignition is on from 0
        // to 5 s, off from 5 to 10 s, then on again.
        if (ignitionTimer > ignitionInterval)
        {
            this.StartIgnition();
        }
        else if (ignitionTimer > ignitionDuration)
        {
            this.StopIgnition();
        }

        if (this.isIgnition && this.heroAnim.isMoving())
        {
            Vector3 pos = this.props.Owner.transform.position;
            // The distance is sqrt(dx² + 2·dy²), so vertical motion counts more; example: dy 0.6
            // alone gives about 0.85 and spawns an effect, while dx 0.6 alone does not.
            if (Mathf.Pow((pos.x - lastBurnPos.x) * (pos.x - lastBurnPos.x) + (pos.y - lastBurnPos.y) * (pos.y - lastBurnPos.y) * 2, 0.5f) > 0.8f)
            {
                GameObject effectObject = ddSystem.effectsMgr.getEffectByName("ignition_fire_ice");
                pos.y -= 0.02f;
                effectObject.transform.position = pos;
                DamageInfo damageInfo = effectObject.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
                // Example: attack 13 gives 0.2*13 = 2.6, rounded up to 3.
                damageInfo.damage = Mathf.CeilToInt(ignitionDamageFactor * this.props.Owner.propertiesInspector.attack);
                damageInfo.tag = "mDamage_collider";
                damageInfo.attacker_team_type = props.Owner.MyTeamType;
                damageInfo.debuff_obj = DebuffInfo.GetDebuffInfoByType(ignitionDebuff, damageInfo.damage, -1f, -1f);
                // The angle is folded into -90..90; example: moving straight left gives 180, which
                // becomes 0, and -135 becomes 45.
                float rotZ = Mathf.Atan2(pos.y - lastBurnPos.y, pos.x - lastBurnPos.x) * Mathf.Rad2Deg;//顺时针更新
                
                if (rotZ > 90)//这样的可控的
                {
                    rotZ = -180 + rotZ;
                }
                else if (rotZ < -90)
                {
                    rotZ = 180 + rotZ;
                }
                effectObject.transform.rotation = Quaternion.Euler(new Vector3(0, 0, rotZ));
                // The reference point moves only when an effect spawns, so short steps add up
                // until the threshold is passed.
                lastBurnPos = pos;
            }
        }

        if (isIgnition && audioTimer > 2f)
        {
            audioTimer = 0.0f;
            ddSystem.audioMgr.playSoundEffect(this.ignitionFootAudio, false, false, true);
        }
        this.audioTimer += Time.deltaTime;

        this.ignitionTimer += Time.deltaTime;
    }

    private void StartIgnition()
    {
        if (isIgnition)
        {
            return;
        }

        isIgnition = true;
        ignitionTimer = 0;
        audioTimer = 0;
        // Resetting lastBurnPos here means the first fire waits for 0.8 units of travel.
        lastBurnPos = props.Owner.transform.position;

        foreach (ParticleSystem particleSystem in _psList)
        {
            particleSystem.Play();
        }
    }

    private void StopIgnition()
    {
        if (!isIgnition)
        {
            return;
        }

        isIgnition = false;

        foreach (ParticleSystem particleSystem in _psList)
        {
            particleSystem.Stop();
        }
    }

    /// <summary>
    /// The foot effects are parented to the owner, not to this object, so they are destroyed here.
    /// </summary>
    void OnDestroy()
    {
        if (null != leftIgnitionEffect)
        {
            Destroy(this.leftIgnitionEffect);
        }
        if (null != rightIgnitionEffect)
        {
            Destroy(this.rightIgnitionEffect);
        }
    }
}
