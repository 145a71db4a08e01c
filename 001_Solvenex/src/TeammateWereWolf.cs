/*
 * An Entity that stands in for a Teammate as a wolf for a limited time. Setup stores the teammate,
 * records its sprite renderers, places the wolf, plays a summon effect, hides the weapon and sets
 * isWolfStart, which is what enables the per-frame work. Update runs only on the master client.
 * There the wolf follows the teammate, mirrors the teammate's animator states onto its own
 * animator, ramps from move to run, drops smoke and counts wolf_timer toward duration. When the
 * time is up and the wolf is idle or moving, an RPC to all clients restores the hero. LateUpdate
 * hides the teammate's renderers every frame while the form lasts. Damage values are reset
 * whenever the wolf's animator state changes. Event subscriptions drive healing on special attacks
 * and reparenting across stage changes.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
    public class TeammateWereWolf : Entity, Observer
    {
        public float duration;
        float wolf_timer;

        public float wolf_damage;//最后伤害=这个伤害+队友攻击力
        /// <summary>
        /// Integer percent used with integer division in onNotify.
        /// </summary>
        public int wolf_special_attack_healing_percent = 50;//特攻攻击到敌人回复多少百分比伤害的血量

        public float wolf_move_speed;

        Teammate teammate;

        Animator teammate_animator;

        Animator wolf_animator;

        /// <summary>
        /// sr_list holds only the renderers that were enabled at Setup, so the restore re-enables
        /// just those. sr_all_list holds every renderer and is used for hiding.
        /// </summary>
        List<SpriteRenderer> sr_list;
        List<SpriteRenderer> sr_all_list;
        bool isWolfStart;
        bool isWolfOver;
        /// <summary>
        /// 记录上一帧的位置,用来检测是否移动
        /// </summary>
        Vector3 lastFrame_pos;
        /// <summary>
        /// 记录移动的时间
        /// </summary>
        float wolf_move_timer;
        float wolf_true_speed;

        /// <summary>
        /// Added to the teammate's noumenon height each frame so the wolf body rises and falls with
        /// it.
        /// </summary>
        float hero_and_wolf_noumenon_diff_y = 0.244f;
        float move_smoke_timer;
        AnimatorStateInfo lastFrame_wolf_animState;
        float reset_to_move_timer;

        /// <summary>
        /// 检测敌人是否全部死亡的计时
        /// </summary>
        float check_enemiesOver_timer;

        protected override void Start()
        {
            base.Start();
            transform.parent = ddSystem.stageCtrl.cur_stage.other_layer;
            wolf_animator = GetComponent<Animator>();
            // Seeds the previous state so the first Update compares against the real current
            // state.
            lastFrame_wolf_animState = wolf_animator.GetCurrentAnimatorStateInfo(0);
            // Attack events drive the special-attack heal. The two stage events move this object
            // between parents. ClearSelfFromSub removes all three.
            CharacterAttackSub.GetInstance().addObserver(this);
            BeforeStageChangeSub.getInstance().addObserver(this);
            StageChangedSub.getSingleton().addObserver(this);

        }

        /// <summary>
        /// 初始化配置
        /// </summary>
        /// <param name="t"></param>
        public void Setup(Teammate t)
        {
            this.teammate = t;
            teammate_animator = t.GetComponent<Animator>();

            sr_list = new List<SpriteRenderer>();
            sr_all_list = new List<SpriteRenderer>();
            // Walks the teammate's whole hierarchy depth-first.
            setup_sr_list(t.transform);
            isWolfStart = true;

            transform.position = teammate.transform.position;

            changeDir(teammate.getDir());

            GameObject summon_effect = GameObject.Find("system").GetComponent<DDSystem>().effectsMgr.getEffectByName("summon_effect");
            Vector3 _pos = transform.position;
            _pos.y -= 0.1f;
            summon_effect.transform.position = _pos;
            teammate.GetComponent<HumanAppearance>().HideWeapon();
        }


        protected override void Update()
        {
            base.Update();

            // Other clients stop after base.Update, so following, state mirroring, timing and
            // damage setup run only on the master.
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }

            if (isWolfStart)
            {
                // The wolf sits 0.05 below the teammate and turns with it.
                Vector3 p = teammate.transform.position;
                p.y -= 0.05f;
                this.transform.position = p;
                changeDir(teammate.getDir());

                Vector3 h_noumenon = teammate.transform.Find("noumenon").localPosition;
                Vector3 w_noumenon = transform.Find("noumenon").localPosition;
                w_noumenon.y = h_noumenon.y + hero_and_wolf_noumenon_diff_y;
                transform.Find("noumenon").localPosition = w_noumenon;
            }

            if (!isWolfOver && isWolfStart)
            {
                AnimatorStateInfo teammate_animState = teammate_animator.GetCurrentAnimatorStateInfo(0);
                AnimatorStateInfo wolf_animState = wolf_animator.GetCurrentAnimatorStateInfo(0);
                AnimatorStateInfo wolf_nextState = wolf_animator.GetNextAnimatorStateInfo(0);

                // lastFrame_pos is stored at the end of the previous Update, so this compares
                // positions after following, and the wolf moves exactly when the teammate does.
                if (lastFrame_pos != transform.position)    //是否检测到图片移动
                {
                    // Move starts only from idle, and not while a transition into specialAction is
                    // queued.
                    if (wolf_animState.fullPathHash == Animator.StringToHash("Base Layer.idle")
                        && wolf_nextState.fullPathHash != Animator.StringToHash("Base Layer.specialAction"))
                    {
                        wolf_animator.Play("move");
                    }
                }
                else
                {
                    if (wolf_animState.fullPathHash == Animator.StringToHash("Base Layer.move")
                        || wolf_animState.fullPathHash == Animator.StringToHash("Base Layer.run"))
                    {
                        // The cross-fade is skipped during a transition so an ongoing blend is not
                        // restarted.
                        if (!wolf_animator.IsInTransition(0))
                            wolf_animator.CrossFade("idle", 0.1f);
                    }
                }

                // 累计移动时间，移动超过1秒切换为奔跑
                if (wolf_animState.fullPathHash == Animator.StringToHash("Base Layer.move"))
                {
                    wolf_move_timer += Time.deltaTime;
                    if (wolf_move_timer > 1f && !wolf_animator.IsInTransition(0))
                    {
                        wolf_animator.CrossFade("run", 0.1f);
                    }
                }
                else if (wolf_animState.fullPathHash == Animator.StringToHash("Base Layer.run"))
                {
                    // While running, the timer is capped at about 1.5 seconds. In other states it
                    // decays at twice real time.
                    if (wolf_move_timer < 1.5f)
                    {
                        wolf_move_timer += Time.deltaTime;
                    }
                }
                else
                {
                    if (wolf_move_timer > 0)
                    {
                        wolf_move_timer -= Time.deltaTime * 2f;
                    }
                }
                float percent = wolf_move_timer / 1f;
                // Example: a timer of 0 gives 0.7 times wolf_move_speed, 1 gives 1.0 times, and
                // 1.5 gives 1.15 times.
                wolf_true_speed = (0.7f + 0.3f * percent) * wolf_move_speed;

                // The teammate's jump is copied unless the wolf is already jumping or
                // jump-attacking.
                if (teammate_animState.fullPathHash == Animator.StringToHash("Base Layer.jump")
                        && wolf_animState.fullPathHash != Animator.StringToHash("Base Layer.jump")
                    && wolf_animState.fullPathHash != Animator.StringToHash("Base Layer.jump_attack"))
                {
                    wolf_animator.Play("jump");
                }

                // The teammate has landed, so the wolf leaves its jump.
                if ((teammate_animState.fullPathHash == Animator.StringToHash("Base Layer.idle")
                    || teammate_animState.fullPathHash == Animator.StringToHash("Base Layer.move"))
                    && wolf_animState.fullPathHash == Animator.StringToHash("Base Layer.jump"))
                {
                    wolf_animator.Play("idle");
                }

                // 解决跳起落地又攻击的问题
                if ((teammate_animState.fullPathHash == Animator.StringToHash("Base Layer.idle")
                    || teammate_animState.fullPathHash == Animator.StringToHash("Base Layer.move"))
                    && wolf_animState.fullPathHash == Animator.StringToHash("Base Layer.jump_attack_end"))
                {
                    wolf_animator.Play("idle");
                }

                // The else-if chain applies at most one reaction per frame, with death taking
                // precedence over falling down and the two hit states.
                if (teammate_animState.fullPathHash == Animator.StringToHash("Base Layer.die")
                    && wolf_animState.fullPathHash != Animator.StringToHash("Base Layer.die"))
                {
                    wolf_animator.Play("die");
                }
                else if (teammate_animState.fullPathHash == Animator.StringToHash("Base Layer.fellDown")
                    && wolf_animState.fullPathHash != Animator.StringToHash("Base Layer.fellDown"))
                {
                    if (!wolf_animator.IsInTransition(0))
                        wolf_animator.CrossFade("fellDown", 0.1f);
                }
                else if (teammate_animState.fullPathHash == Animator.StringToHash("Base Layer.beAttackedA")
                    && wolf_animState.fullPathHash != Animator.StringToHash("Base Layer.beAttackedA"))
                {
                    wolf_animator.Play("beAttackedA");
                }
                else if (teammate_animState.fullPathHash == Animator.StringToHash("Base Layer.beAttackedB")
                           && wolf_animState.fullPathHash != Animator.StringToHash("Base Layer.beAttackedB"))
                {
                    wolf_animator.Play("beAttackedB");
                }

                // Revive is only entered from fellDown.
                if (!wolf_animator.IsInTransition(0) && teammate_animState.fullPathHash == Animator.StringToHash("Base Layer.revive")
                    && wolf_animState.fullPathHash == Animator.StringToHash("Base Layer.fellDown"))
                {
                    wolf_animator.CrossFade("revive", 0.1f);
                }

                // 剩余时间大于10秒时，若关卡内没有存活的敌人，剩余时间缩短为8秒
                if (duration - wolf_timer > 10)
                {
                    // The monster layer is scanned at most once per second.
                    check_enemiesOver_timer -= Time.deltaTime;
                    if (check_enemiesOver_timer < 0)
                    {
                        check_enemiesOver_timer = 1.0f;
                        bool monster_all_deactive = true;
                        for (int i = 0; i < this.ddSystem.stageCtrl.cur_stage.monster_layer.childCount; i++)
                        {
                            Transform mm = ddSystem.stageCtrl.cur_stage.monster_layer.GetChild(i);
                            Monster mon = mm.GetComponent<Monster>();
                            if (mon != null && mon.IsAlive)
                            {
                                monster_all_deactive = false;
                                break;
                            }
                        }
                        if (monster_all_deactive)
                        {
                            // Example: duration 30 and wolf_timer 5 (25 seconds left) becomes 22,
                            // leaving 8. Because this runs only with more than 10 seconds left, it
                            // never lengthens the form.
                            wolf_timer = duration - 8.0f;
                        }
                    }
                }

                wolf_timer += Time.deltaTime;
                if (wolf_timer > duration) //时间限制
                {
                    // Expiry waits until the wolf is idle, moving or running, so attacks and hit
                    // reactions are not cut off.
                    if (wolf_animState.fullPathHash == Animator.StringToHash("Base Layer.idle")
                        || wolf_animState.fullPathHash == Animator.StringToHash("Base Layer.move")
                        || wolf_animState.fullPathHash == Animator.StringToHash("Base Layer.run"))
                    {
                        // Photon runs an All-target RPC immediately on the sending client, so
                        // isWolfOver becomes true here and the call is not repeated.
                        photonView.RPC("recoverHero", RpcTarget.All);
                    }
                }
            }

            if (!isWolfOver && isWolfStart)
            {
                move_smoke_timer -= Time.deltaTime;
                if (move_smoke_timer < 0)
                {
                    AnimatorStateInfo wolfAnimState = wolf_animator.GetCurrentAnimatorStateInfo(0);
                    if (wolfAnimState.fullPathHash == Animator.StringToHash("Base Layer.move"))
                    {
                        // Smoke comes every 0.2 to 0.4 seconds while moving and every 0.1 to 0.2
                        // seconds while running.
                        move_smoke_timer = Random.Range(0.2f, 0.4f);
                        GameObject _move_smoke = ddSystem.effectsMgr.getEffectByName("movingEffect", transform.localPosition, 5);
                        _move_smoke.transform.localPosition = this.transform.localPosition;
                    }
                    else if (wolfAnimState.fullPathHash == Animator.StringToHash("Base Layer.run"))
                    {
                        move_smoke_timer = Random.Range(0.1f, 0.2f);
                        GameObject _run_smoke = ddSystem.effectsMgr.getEffectByName("runningEffect", transform.localPosition, 5);
                        _run_smoke.transform.localPosition = this.transform.localPosition;
                    }
                }
            }

            // Damage values are rewritten only when the animator state changes, so each attack
            // state sets its own values when it begins.
            if (lastFrame_wolf_animState.fullPathHash != wolf_animator.GetCurrentAnimatorStateInfo(0).fullPathHash)
            {
                setDamageInfo();
            }
            lastFrame_wolf_animState = wolf_animator.GetCurrentAnimatorStateInfo(0);


            if (reset_to_move_timer > 0)
            {
                reset_to_move_timer -= Time.deltaTime;
                if (reset_to_move_timer <= 0)
                {
                    wolf_animator.SetBool("to_move", false);
                    reset_to_move_timer = 0;
                }
            }

            // Stored last so that the next frame's movement check sees this frame's final
            // position.
            lastFrame_pos = transform.position;
        }

        void setDamageInfo()
        {
            DamageInfo temp_dinfo = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            // Critical starts from the teammate's value. attackA and dashAttack raise it to 100
            // and trigger the scabbard when the teammate has one.
            temp_dinfo.critical = teammate.propertiesInspector.critical;
            AnimatorStateInfo curWolfAnimState = wolf_animator.GetCurrentAnimatorStateInfo(0);
            if (curWolfAnimState.fullPathHash == Animator.StringToHash("Base Layer.attack.attackA"))
            {
                if (teammate.scabbard != null)
                {
                    temp_dinfo.critical = 100;
                    teammate.scabbard.Trigger();
                }
                // Example: wolf_damage 20 and teammate attack 80 give 100 × 0.9 = 90. attackAA
                // deals 100, and attackAAA deals 110 with more hard_value and knockback.
                temp_dinfo.damage = (int)((this.wolf_damage + teammate.Attribute.Attack) * 0.9f);
                temp_dinfo.damage_width = 0.6f;
                temp_dinfo.hard_value = 5;
                temp_dinfo.back_dis = 0.3f;
                temp_dinfo.attack_effect = "beScratch";
            }
            else if (curWolfAnimState.fullPathHash == Animator.StringToHash("Base Layer.attack.attackAA"))
            {
                temp_dinfo.damage = (int)((this.wolf_damage + teammate.Attribute.Attack) * 1.0f);
                temp_dinfo.damage_width = 0.6f;
                temp_dinfo.hard_value = 5;
                temp_dinfo.back_dis = 0.3f;
                temp_dinfo.attack_effect = "beScratch";
            }
            else if (curWolfAnimState.fullPathHash == Animator.StringToHash("Base Layer.attack.attackAAA"))
            {
                temp_dinfo.damage = (int)((this.wolf_damage + teammate.Attribute.Attack) * 1.1f);
                temp_dinfo.damage_width = 0.6f;
                temp_dinfo.hard_value = 25;
                temp_dinfo.back_dis = 0.5f;
                temp_dinfo.attack_effect = "beScratch";
            }
            else if (curWolfAnimState.fullPathHash == Animator.StringToHash("Base Layer.dashAttack"))
            {
                if (teammate.scabbard != null)
                {
                    temp_dinfo.critical = 100;
                    teammate.scabbard.Trigger();
                }
                temp_dinfo.damage = (int)((this.wolf_damage + teammate.Attribute.Attack) * 1.05f);
                temp_dinfo.damage_width = 0.8f;
                temp_dinfo.hard_value = 5;
                temp_dinfo.back_dis = 0.6f;
                temp_dinfo.attack_effect = "beScratch";
            }
            else if (curWolfAnimState.fullPathHash == Animator.StringToHash("Base Layer.jump_attack"))
            {
                temp_dinfo.damage = (int)(this.wolf_damage + teammate.Attribute.Attack);
                temp_dinfo.damage_width = 0.6f;
                temp_dinfo.hard_value = 5;
                temp_dinfo.back_dis = 0.4f;
                temp_dinfo.attack_effect = "beScratch";
            }
            else if (curWolfAnimState.fullPathHash == Animator.StringToHash("Base Layer.specialAction"))
            {
                // specialAction hits are the ones onNotify heals from.
                temp_dinfo.damage = (int)((this.wolf_damage + teammate.Attribute.Attack) * 0.8f);
                temp_dinfo.damage_width = 0.6f;
                temp_dinfo.hard_value = 4;
                temp_dinfo.back_dis = 0.3f;
                temp_dinfo.attack_effect = "blood_spread_effect";
            }
        }

        /// <summary>
        /// Passes speed_duration unchanged to the teammate's DashFront. Since the wolf follows the
        /// teammate, the dash moves the wolf too.
        /// </summary>
        [DoNotRenameAttribute]
        public void DashFront(string speed_duration)
        {
            teammate.DashFront(speed_duration);
        }



        /// <summary>
        /// Runs after Update in each frame on every client, so the teammate's renderers stay hidden
        /// even if something enabled them during Update.
        /// </summary>
        void LateUpdate()
        {
            if (!isWolfOver && isWolfStart)
            {
                for (int i = 0; i < sr_all_list.Count; i++)
                {
                    SpriteRenderer sr = sr_all_list[i];
                    if (sr != null)
                    {
                        sr.enabled = false;
                    }
                }
            }
        }

        private void setup_sr_list(Transform t)
        {
            SpriteRenderer sr = t.GetComponent<SpriteRenderer>();
            if (sr != null)
            {
                sr_all_list.Add(sr);
                if (sr.enabled)
                {
                    sr_list.Add(sr);
                }
            }

            for (int i = 0; i < t.childCount; i++)
            {
                Transform child = t.GetChild(i);
                setup_sr_list(child);
            }
        }

        /// <summary>
        /// Sets the time left to time seconds. Example: duration 20 puts wolf_timer at 17. If
        /// called with less than time remaining, this lengthens the form.
        /// </summary>
        public void WolfAnimOver(float time = 3.0f)
        {
            wolf_timer = duration - time;
        }

        [DoNotRenameAttribute]
        [PunRPC]
        protected void recoverHero()
        {
            RpcRecoverHero();
        }

        [DoNotRenameAttribute]
        void RpcRecoverHero()
        {
            // WolfOver is sent to this object and all of its children.
            this.BroadcastMessage("WolfOver");
            isWolfOver = true;

            //显示英雄SpriteRenderer组件
            foreach (var sr in sr_list)
            {
                if (sr != null)
                {
                    sr.enabled = true;
                }
            }
            GameObject summon_effect = ddSystem.effectsMgr.getEffectByName("summon_effect");
            Vector3 pos = transform.position;
            pos.y -= 0.1f;
            summon_effect.transform.position = pos;
            teammate.GetComponent<HumanAppearance>().ShowWeapon();

            // Deactivating every child hides the wolf's visuals and its damage object during the
            // final 0.3 seconds.
            for (int i = 0; i < transform.childCount; i++)
                transform.GetChild(i).gameObject.SetActive(false);

            // Only the attack subscription is dropped here. The stage subscriptions stay until
            // OnDestroy.
            CharacterAttackSub.GetInstance().removeObserver(this);
            StartCoroutine(recoverHeroEnd());
        }

        IEnumerator recoverHeroEnd()
        {
            yield return new WaitForSeconds(0.3f);

            // Only the master asks for destruction, after the effect has had 0.3 seconds.
            if (PhotonNetwork.IsMasterClient) this.BroadcastMessage("DestorySelf");
        }

        public void onNotify(ObEvent obEvent)
        {
            switch (obEvent.type)
            {
                case ObEventType.CharacterAttack:
                    AttackInfo attackInfo = (AttackInfo)obEvent.obj;
                    // Attacks made by any object whose name differs from this one are skipped.
                    if (attackInfo != null && attackInfo.attacker != null && !attackInfo.attacker.name.Equals(transform.name))
                    {
                        break;
                    }
                    AnimatorStateInfo curWolfAnimState = wolf_animator.GetCurrentAnimatorStateInfo(0);
                    // 是狼特攻动作
                    if (curWolfAnimState.fullPathHash == Animator.StringToHash("Base Layer.specialAction"))
                    {
                        // 回血
                        int heal = attackInfo.real_damage * wolf_special_attack_healing_percent / 100;
                        // Example: 45 real damage at 50 percent gives 2250 / 100 = 22 HP.
                        teammate.propertiesInspector.CurrentHp += heal;
                        // 特效
                        GameObject effect = ddSystem.effectsMgr.getEffectByName("getSupplyEffect");
                        effect.transform.parent = transform;
                        effect.transform.localPosition = new Vector3(0, 0, -0.2f);
                        // 数值
                        teammate.DamageValueShow(heal, false, Debuff.DebuffType.None);
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.pickup_supply.ToString(), false, false, true);
                    }
                    break;
                case ObEventType.BeforeStageChange:
                    // During a stage change the wolf hangs under the system object, and
                    // StageChanged moves it onto the new stage's other_layer.
                    transform.parent = this.ddSystem.transform;
                    break;
                case ObEventType.StageChanged:
                    transform.parent = this.ddSystem.stageCtrl.cur_stage.other_layer;
                    break;
                default:
                    break;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Removes all three subscriptions, including the stage ones that RpcRecoverHero leaves
            // in place.
            ClearSelfFromSub();
        }

        public void ClearSelfFromSub()
        {
            CharacterAttackSub.GetInstance().removeObserver(this);
            BeforeStageChangeSub.getInstance().removeObserver(this);
            StageChangedSub.getSingleton().removeObserver(this);
        }
    }
}
