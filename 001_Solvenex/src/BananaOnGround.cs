/*
 * Implements a banana skin on the ground that trips characters who walk over it. Start finds the
 * PhysicalSimulate two levels up the hierarchy and the shared DDSystem. Update arms the trigger
 * collider once that simulation reports it has stopped, and counts down a frame delay. On contact,
 * OnTriggerEnter2D runs only on the client that owns the touching creature: it broadcasts a
 * removal RPC keyed by the grandparent's name and then applies a knockback. DestroyBananaSkin
 * marks the skin spent, disables the collider and plays the skin animation.
 */
using System;
using Photon.Pun;
using UnityEngine;
using Solvenex;

public class BananaOnGround : MonoBehaviour
{
    private bool isHadUsed;
    private bool isCanUsed;

    private PhysicalSimulate physicalSimulate;

    private DDSystem ddsystem;

    private Animator anim;
    /// <summary>
    /// Frames to wait after spawning before contact counts. It drops by one every Update, even
    /// before the skin is armed, and keeps going below zero afterwards.
    /// </summary>
    private float i_frame = 30;


    // Start is called before the first frame update
    void Start()
    {
        physicalSimulate = transform.parent.parent.GetComponent<PhysicalSimulate>();
        anim = physicalSimulate.GetComponent<Animator>();

        ddsystem = GameObject.Find("system").GetComponent<DDSystem>();
    }

    void Update()
    {
        // Arming happens once. isCanUsed is never reset, so Update does not touch the collider
        // again after this.
        if(!isCanUsed && physicalSimulate.IsStop())
        {
            isCanUsed = true;
            GetComponent<BoxCollider2D>().enabled = true;
        }
        --i_frame;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (!isCanUsed) return;
        if (isHadUsed) return;
        if(i_frame > 0) return;

        if (ddsystem == null) return;

        if (other.gameObject.CompareTag("eBody_collider") || other.gameObject.CompareTag("mBody_collider"))
        {
            Transform attacked_parent = other.transform.parent;
            if(IsAttacked(attacked_parent))
            {

                Creature creature = attacked_parent.GetComponent<Creature>();

                if (creature == null)
                    return;

                // Only the owning client gets past here, so the RPC and knockback fire once per
                // contact rather than once on every client that sees the collision.
                if(!creature.IsOwner)
                    return;

                // The RPC is sent before the Monster checks, so a boss or a monster that cannot
                // fall still removes the skin but gets no knockback.
                ddsystem.photonView.RPC("RpcRemoveBananaSkin", RpcTarget.All, transform.parent.parent.name);

                if(creature is Monster)
                {
                    Monster monster_who_attacked = (Monster)creature;
                    if (monster_who_attacked.m_isBoss || !monster_who_attacked.m_isCanFellDown || monster_who_attacked.m_isHardValueAddUp)
                        return;
                }

                // The knockback direction follows the creature's current movement offset. A zero
                // offset normalizes to a zero vector.
                var axis = new Vector3(creature.moveHandler.offset_x, creature.moveHandler.offset_y, 0);
                axis = Vector3.Normalize(axis);

                // For example, offset_x 4 gives 0.2, while offset_x 10 gives 0.5, which is capped
                // to 0.3. A negative offset_x passes through unchanged because Min only caps from
                // above.
                var decValue = Mathf.Min(creature.moveHandler.offset_x / 20, 0.3f);
                creature.HardValueHandle(25, 0.1f, axis, decValue, 10, .8f);
                creature.moveHandler.needTurn = false;
            }
        }
    }

    public void DestroyBananaSkin()
    {
        // Once set, OnTriggerEnter2D ignores every later contact with this skin.
        isHadUsed = true;
        GetComponent<BoxCollider2D>().enabled = false;

        if (anim != null) anim.Play("banana_skin", 0, 0);
    }
    // outer  is self
    // other is attacked entity
    bool IsAttacked(Transform other)
    {
        // Treats each shadow as a vertical interval of centre ± half height and reports a hit when
        // the intervals overlap. For example, banana centre 0 ± 0.5 against target 0.8 ± 0.2: 0.5
        // < 0.6, so it is not hit.
        float p1_y = physicalSimulate.transform.localPosition.y;

        //结合碰撞体获取y轴位置
        var otherShadow = physicalSimulate.transform.Find("shadow").GetComponent<BoxCollider2D>();
        if (otherShadow != null)
        {
            p1_y = otherShadow.bounds.center.y;
        }
        float p1_h = otherShadow.bounds.size.y / 2;

        float p2_y = other.position.y;
        var d_shadow = other.Find("shadow");
        // If the target has no shadow collider, its half height stays 0 and it is treated as a
        // single point at its transform's world y.
        float p2_h = 0;
        if (d_shadow != null)
        {

            var shadow = d_shadow.GetComponent<BoxCollider2D>();
            if (shadow != null)
            {
                p2_y = shadow.bounds.center.y;
                p2_h = shadow.bounds.size.y / 2;
            }
        }

        if (p1_y + p1_h < p2_y - p2_h || p1_y - p1_h > p2_y + p2_h)
            return false;

        return true;
    }
}
