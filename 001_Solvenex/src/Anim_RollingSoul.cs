using UnityEngine;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
    /// <summary>
    /// Runs a projectile with two modes chosen by isFall. With isFall the noumenon child drops
    /// under gravity and explodes once below 0.4; otherwise the root rolls horizontally while the
    /// roll animation state plays, stopping after 4.8 seconds, and explodes on an attack hit or a
    /// side wall. Each explosion plays the explode clip, sets isOver to freeze Update, and spawns
    /// the effect named by explosion_name carrying this projectile's damage tag and 80% of its
    /// damage.
    /// </summary>
    public class Anim_RollingSoul : FlyingObj
    {
        public string explosion_name;
        public bool isFall;

        /// <summary>
        /// Once true, Update does nothing beyond the base class call.
        /// </summary>
        bool isOver;


        /// <summary>
        /// Vertical speed in falling mode; it starts at 0, so the drop begins from rest.
        /// </summary>
        float y_speed;

        // Update is called once per frame
        protected override void Update()
        {
            base.Update();
            if(isOver)
                return;

            if (isFall)
            {
                Transform noumenon = transform.Find("noumenon");
                Vector3 tmp_pos = noumenon.localPosition;
                y_speed += -10 * Time.deltaTime;
                tmp_pos.y += y_speed * Time.deltaTime;
                noumenon.localPosition = tmp_pos;
                // Dropping below 0.4 local height counts as landing.
                if (tmp_pos.y < 0.4f)
                {
                    isOver = true;
                    animator.Play("explode");
                    GameObject p = ddSystem.effectsMgr.getEffectByName(explosion_name);

                    Vector3 tmp_pos2 = transform.position;
                    // The effect is placed half a unit ahead in the facing direction.
                    tmp_pos2.x += m_ent.getDir() * 0.5f;
                    p.transform.position = tmp_pos2;
                    p.GetComponent<Entity>().changeDir(m_ent.getDir());
                    DamageInfo da = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
                    DamageInfo da2 = p.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
                    da2.tag = da.tag;
                    // The cast truncates toward zero, e.g. damage 25 gives 20, damage 7 gives 5.6
                    // and becomes 5.
                    da2.damage = (int)(da.damage * 0.8f);
                }
            }
            else
            {
                AnimatorStateInfo info = this.animator.GetCurrentAnimatorStateInfo(0);
                if (info.fullPathHash == Animator.StringToHash(("Base Layer.roll")))
                {
                    // Elapsed seconds in the roll state; past 4.8 the projectile stops without
                    // exploding.
                    if (info.normalizedTime * info.length > 4.8f)
                    {
                        isOver = true;
                    }
                    else
                    {
                        Vector3 tmp_pos = this.transform.position;
                        tmp_pos.x += this.m_ent.getDir() * this.speed * Time.deltaTime;
                        this.transform.position = tmp_pos;
                    }
                }
            }
        }

        protected override void attackCollided()
        {
            base.attackCollided();
            // Falling projectiles ignore hits and walls here; they explode only on landing.
            if (isFall)
                return;
            isOver = true;
            animator.Play("explode");
            GameObject p = ddSystem.effectsMgr.getEffectByName(explosion_name);

            Vector3 tmp_pos = transform.position;
            tmp_pos.x += m_ent.getDir() * 0.5f;
            p.transform.position = tmp_pos;
            p.GetComponent<Entity>().changeDir(m_ent.getDir());
            DamageInfo da = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            DamageInfo da2 = p.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            da2.tag = da.tag;
            da2.damage = (int)(da.damage * 0.8f);
        }

        protected override void collideWall(DIR collide_dir)
        {
            base.collideWall(collide_dir);
            if (isFall)
                return;

            if (null != this.animator)
            {
                if (collide_dir == DIR.LEFT || DIR.RIGHT == collide_dir)
                {
                    isOver = true;
                    animator.Play("explode");
                    GameObject p = ddSystem.effectsMgr.getEffectByName(explosion_name);

                    // Here the effect sits at the projectile's own position with no forward
                    // offset, unlike the other two explosion paths.
                    p.transform.position = transform.position;
                    p.GetComponent<Entity>().changeDir(m_ent.getDir());
                    DamageInfo da = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
                    DamageInfo da2 = p.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
                    da2.tag = da.tag;
                    da2.damage = (int)(da.damage * 0.8f);
                }
            }
        }

        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("isOver", isOver);
            saveDict.SetAttribute("speed", speed);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("isOver", out isOver);
            saveDict.TryGetAttribute("speed", out speed);
        }
    }
}
