/*
 * Runs a networked buff for its owning hero. On init it records the equipped weapon name and,
 * unless restored, casts a grid of lightning in front of the hero, one column at a time. Update
 * ends the buff after duration seconds or when the weapon changes, scheduling destruction 1 s
 * later. Until then it re-imbues the weapon with electricity whenever the hero has an imbue slot
 * but no active imbue. Only the end flag and the elapsed time are saved.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using DrareRix;
using Solvenex;

public class Skill_AsuraChop : ExtraObjInNet
{
    private HeroBase hero;
    private bool isOver;
    private float duration_timer;
    private string buff_weapon;

    public float duration;
    public float cast_offset;
    public Vector2 lightning_num;
    public Vector2 lightning_gap;
    public GameObject lightning_prefab;

    protected override void InitExtraObj()
    {
        base.InitExtraObj();

        hero = owner_net.GetComponent<HeroBase>();

        buff_weapon = hero.Weapon.itemName;

        // A restored skill has already cast its lightning wave.
        if (!isRestored)
            StartCoroutine(CastLightningProcess());
    }

    protected override void Update()
    {
        base.Update();

        if (!IsInitOver)
            return;

        if (isOver)
            return;

        duration_timer += Time.deltaTime;

        // Swapping weapons ends the buff on the same frame, whatever time is left.
        if (duration_timer > duration || hero.Weapon.itemName != buff_weapon)
        {
            isOver = true;
            destroy_timer = 1f;
        }

        // 状态英雄元素属性后，攻击会触发特效属性
        if (!hero.IsImbueElement)
        {
            if (hero.weaponImbue_lHand != null || hero.weaponImbue_rHand != null)
            {
                WeaponImbue.WeaponImbueType elementType = WeaponImbue.WeaponImbueType.electricity;

                hero.imbueWeapon(elementType);
            }
        }

    }

    IEnumerator CastLightningProcess()
    {
        int cast_dir = OwnerHero.getDir();

        Creature creature = owner_net.GetComponent<Creature>();

        int damage = creature.propertiesInspector.attack;

        Vector2 startPos = transform.position;

        startPos.x += cast_dir * cast_offset;

        // Centers the grid on startPos. With lightning_num (3,2), mid is (1, 0.5), so column
        // offsets are -1, 0 and 1 gaps and row offsets are -0.5 and 0.5 gaps. Rows are multiplied
        // by cast_dir too, so facing the other way flips them vertically as well.
        Vector2 mid = new Vector2(lightning_num.x / 2f - 0.5f, lightning_num.y / 2f - 0.5f);

        for (int x = 0; x < lightning_num.x; x++)
        {
            for (int y = 0; y < lightning_num.y; y++)
            {
                Vector2 pos = startPos;
                pos.x += cast_dir * lightning_gap.x * (x - mid.x);
                pos.y += cast_dir * lightning_gap.y * (y - mid.y);
                OnEventBornLightning(pos, damage);
            }

            // Each column waits 0.15 s, so three columns take about 0.45 s.
            yield return new WaitForSeconds(0.15f);
        }
    }

    /// <summary>
    /// Places a pooled lightning effect under the stage's temporary layer. It gives the effect the
    /// owner's attack as damage and the mDamage_collider tag.
    /// </summary>
    protected void OnEventBornLightning(Vector2 pos ,int damage)
    {
        GameObject lightning = ddSystem.effectsMgr.getEffectByName(lightning_prefab.name);

        lightning.transform.position = pos;

        lightning.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;

        var d = lightning.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();

        d.damage = damage;

        d.tag = "mDamage_collider";
    }
    

    #region save restore
    public override void SetSaveState(TorritroStateObject saveDict)
    {
        base.SetSaveState(saveDict);

        saveDict.SetAttribute("isOver", isOver);
        saveDict.SetAttribute("duration_timer", duration_timer);

    }

    public override void RestoreState(TorritroStateObjectRestore saveDict)
    {
        base.RestoreState(saveDict);

        saveDict.TryGetAttribute("isOver", out isOver);
        saveDict.TryGetAttribute("duration_timer", out duration_timer);
    }

    #endregion

}
