/*
 * Gives a flying bullet's particle effects a falling arc. Start lifts each particle that sits
 * directly under noumenon to start_height above the bullet, and Update moves them by y_speed,
 * which gravity lowers every frame. When a particle's height offset falls to hitGround_height
 * while descending, the bullet is marked hit and plays its hit clip if it is still flying.
 * collideWall and attackCollided also set isHit, which freezes the arc. With
 * is_DamageCollider_follow set, the damage object stays on the first particle.
 */
using System.Collections.Generic;
using UnityEngine;
using Solvenex;

public class StaffAttackAAA_Bullet_Attachment : MonoBehaviour
{
    public float start_height;

    public float hitGround_height;

    public float y_speed;

    public float gravity;

    public bool is_DamageCollider_follow;

    private List<Transform> particles_transform_list;

    private FlyingObj flyObj;

    private bool isHit;

    private Animator animator;

    private Transform damage_t;

    private void Start()
    {
        flyObj = GetComponent<FlyingObj>();
        flyObj.fly_Dist = 10f;
        animator = GetComponent<Animator>();
        damage_t = base.transform.Find("noumenon/damageObject");

        /* 微调火花特效播放位置 由美术配置到特效粒子对象上 */
        particles_transform_list = new List<Transform>();
        {
            ParticleSystem[] componentsInChildren = GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < componentsInChildren.Length; i++)
            {
                /* 限定只选择父对象为noumenon的特效对象 */
                if (componentsInChildren[i].transform.parent.name.Equals("noumenon"))
                {
                    particles_transform_list.Add(componentsInChildren[i].transform);
                }
            }
        }

        for (int j = 0; j < particles_transform_list.Count; j++)
        {
            Transform particle = particles_transform_list[j];

            /* 计算得到当前粒子特效与自身攻击子弹主体的位置差 */
            Vector3 _spacing = particle.transform.position - base.transform.position;
            /* 微调粒子特效的y轴位置 */
            _spacing.y = start_height;
            particle.transform.position = _spacing + base.transform.position;
        }

        /* 伤害碰撞体依附远程攻击的粒子特效中心 */
        if (is_DamageCollider_follow && particles_transform_list.Count > 0 && damage_t != null)
        {
            damage_t.transform.position = particles_transform_list[0].position;
        }

        // Angle in degrees between the flight direction and the horizontal, from 0 to 90, using
        // the radians-to-degrees factor.
        float f = Mathf.Abs(Mathf.Atan2(Mathf.Abs(flyObj.getFlyDir().y), Mathf.Abs(flyObj.getFlyDir().x)) * 57.29578f);
        // Speed shrinks linearly with that angle: flat flight keeps full speed, 20 degrees halves
        // it and 40 degrees brings it to zero.
        flyObj.speed *= 1f - f / 40f;
    }

    private void Update()
    {
        if (isHit)
        {
            return;
        }
        // Simple gravity integration: y_speed drops by gravity per second, and each particle's
        // height offset then rises by y_speed times the frame time.
        y_speed -= Time.deltaTime * gravity;

        for (int j = 0; j < particles_transform_list.Count; j++)
        {
            Transform particle = particles_transform_list[j];

            /* 根据其距离攻击主体的差值 微调其下落的位置 */
            Vector3 _spacing = particle.transform.position - base.transform.position;
            _spacing.y += y_speed * Time.deltaTime;
            particle.transform.position = _spacing + base.transform.position;

            // Only the descending half of the arc can land. The loop still moves the remaining
            // particles in the frame where isHit is set.
            if (_spacing.y <= hitGround_height && y_speed < 0f)
            {
                isHit = true;

                // The hit clip plays only if the animator is not mid-transition and is in the
                // flying state.
                if (!animator.IsInTransition(0))
                {
                    AnimatorStateInfo currentAnimatorStateInfo = animator.GetCurrentAnimatorStateInfo(0);
                    if (currentAnimatorStateInfo.fullPathHash == Animator.StringToHash("Base Layer.flying"))
                    {
                        animator.Play("hit");
                    }
                }

            }
        }

        /* 伤害碰撞体依附远程攻击的粒子特效中心 */
        if (is_DamageCollider_follow && particles_transform_list.Count > 0 && damage_t != null)
        {
            damage_t.transform.position = particles_transform_list[0].position;
        }
    }

    private void collideWall(DIR collide_dir)
    {
        isHit = true;
    }

    private void attackCollided()
    {
        isHit = true;
    }
}
