/*
 * Freezes a hero or monster for the debuff's duration. init swaps every sprite under the
 * creature's show transform to _material, scales its damage_factor by _beDamageFactor, blocks
 * movement and animation, and stops hero input or the monster or boss AI. debuffOver undoes each
 * of these in the matching End method, and setCanReuse resets per-use state before the instance is
 * pooled. On the ANIM_0 path the creature keeps its current pose, and if it was caught in the air,
 * Update finishes the jump arc on NoumenonTransform before it lands. The other path poses the
 * creature in the "beAttackedA" clip instead.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class DebuffPetrochemical : Debuff
    {
        [SerializeField]
        private Material _material         = null;
        [SerializeField]
        private float    _beDamageFactor   = 0.5f;

        /// <summary>
        /// True between a Take and an End call. debuffOver and Update act only while it is set, so
        /// each applied effect is undone at most once.
        /// </summary>
        private bool        _isTrigger             = false;
        private bool        _isJumping             = false;
        /// <summary>
        /// Length of the jump arc in seconds, set from the jump height capped at 1.
        /// </summary>
        private float       _jumpTime              = 1f;
        private float       _jumpHeight;
        /// <summary>
        /// Starts part-way into the arc, so the frozen creature continues from its current height
        /// instead of starting from the ground.
        /// </summary>
        private float       _jumpTimer;
        /// <summary>
        /// Holds BodyHeight sampled at clip start, while _body_origin_y holds the foot's rise at
        /// the moment of freezing. Update lands the body at their difference, and EndEffect_ANIM_0
        /// restores this value.
        /// </summary>
        private float       _noumonen_origin_y;
        private float       _body_origin_y;
        private Transform   _noumonentForShow;
        /// <summary>
        /// Original material of each swapped renderer, keyed by renderer. Dictionary.Add throws on
        /// a repeated key, so the map must be emptied between uses.
        /// </summary>
        private Dictionary<SpriteRenderer, Material> _sprite_mat_dict;

        /// <summary>
        /// Chooses between the ANIM_0 methods and the plain TakeEffect/EndEffect pair in init,
        /// Update and debuffOver. init and debuffOver must see the same value, or the End method
        /// would not match the Take method that ran.
        /// </summary>
        private static  bool       USE_ANIM_0       = true;
        #region Unity周期函数
        private void Awake()
        {
            // Created once per component; setCanReuse empties it for each reuse.
            _sprite_mat_dict     = new Dictionary<SpriteRenderer, Material>();
            debuff_type          = DebuffType.Petrochemical;
        }
        protected override void Start()
        {
            base.Start();
        }
        protected override void Update()
        {
            base.Update();

            if (creature != null)
            {
                // A creature that has fallen down ends the debuff at once, which restores its
                // materials, damage factor and movement.
                if (creature.IsFellDown)
                {
                    debuffOver();
                }

                if (USE_ANIM_0)
                {
                    // Runs only while a freeze is active and the creature was caught in the air.
                    if (_isTrigger && _isJumping)
                    {
                        _jumpTimer += Time.deltaTime;
                        // When the arc completes, the body is pinned at the landing height and
                        // isDashFont is cleared. This branch keeps running on every later frame
                        // while the freeze lasts.
                        if (_jumpTimer >= _jumpTime)
                        {
                            Vector3 t_localPos          = creature.NoumenonTransform.localPosition;
                            t_localPos.y                = _noumonen_origin_y - _body_origin_y;
                            creature.NoumenonTransform.localPosition = t_localPos;
                            creature.isDashFont         = false;
                        }
                        else
                        {
                            // Sine arc over _jumpTime. At a timer of one sixth of _jumpTime,
                            // sin(π/6) = 0.5 puts the body half of _jumpHeight above the landing
                            // height. The peak comes at half time.
                            float t_y   = Mathf.Sin(_jumpTimer / _jumpTime * Mathf.PI) * _jumpHeight + _noumonen_origin_y - _body_origin_y;
                            Vector3 t_localPos = creature.NoumenonTransform.localPosition;
                            t_localPos.y = t_y;
                            creature.NoumenonTransform.localPosition = t_localPos;
                        }
                    }
                }
            }
        }

        #endregion

        public override void setCanReuse()
        {
            base.setCanReuse();
            // Clears the trigger, the material map and the jump flag for a pooled instance. The
            // other jump values are rewritten by the next TakeEffect_ANIM_0 before they are read.
            _isTrigger = false;
            _sprite_mat_dict.Clear();
            _isJumping = false;
        }

        protected override bool init()
        {
            if (base.init() == false)
            {
                return false;
            }

            // The _isTrigger check stops the freeze from being applied twice, which would multiply
            // damage_factor again and make Add throw on renderers already in the map.
            if (creature != null && _isTrigger == false)
            {
                // A fallen creature is not frozen, and returning false reports that init failed.
                if (creature.IsFellDown)
                {
                    return false;
                }

                if (USE_ANIM_0)
                {
                    if (creature is Hero)
                    {
                        Hero t_hero = (Hero)creature;

                        _noumonentForShow = t_hero.ShowTransform;
                        TakeEffect_ANIM_0();
                        // TakeEffect_ANIM_0 can end the debuff itself through debuffOver when no
                        // foot or body transform is found, so creature is checked again before
                        // use.
                        if (creature == null)
                        {
                            return false;
                        }
                        // Hero input stays blocked until debuffOver passes false.
                        t_hero.IgnoreInput(true);
                    }
                    else if (creature is Monster)
                    {
                        Monster t_mon = (Monster)creature;
                        _noumonentForShow = t_mon.ShowTransform;
                        TakeEffect_ANIM_0();
                        if (creature == null)
                        {
                            return false;
                        }

                        if (t_mon.m_isBoss)
                        {
                            BossAI t_bossAI = creature.GetComponent<BossAI>();
                            if (t_bossAI != null)
                            {
                                // Bosses are frozen for a shorter time: a duration of 3 s becomes
                                // 2 s. The shortened value goes both to ResetDuration and to
                                // StopAI.
                                duration_time /= 1.5f;
                                ResetDuration(duration_time);
                                t_bossAI.StopAI(duration_time);
                            }
                        }
                        else
                        {
                            MonsterAI t_monAI = creature.GetComponent<MonsterAI>();
                            if (t_monAI != null)
                            {
                                // Regular monsters have their AI stopped for the full duration.
                                t_monAI.stopAI(duration_time);
                            }
                        }
                    }
                }
                else
                {
                    if (creature is Hero)
                    {
                        Hero t_hero = (Hero)creature;
                        _noumonentForShow = t_hero.ShowTransform;
                        TakeEffect();
                        t_hero.IgnoreInput(true);
                    }
                    else if (creature is Monster)
                    {
                        Monster t_mon = (Monster)creature;
                        _noumonentForShow = t_mon.ShowTransform;
                        if (t_mon.m_isBoss)
                        {
                            TakeEffect();
                            //  boss
                            BossAI t_bossAI = creature.GetComponent<BossAI>();
                            if (t_bossAI != null)
                            {
                                t_bossAI.StopAI(duration_time);
                            }
                        }
                        else
                        {
                            TakeEffect();
                            //  非boss
                            MonsterAI t_monAI = creature.GetComponent<MonsterAI>();
                            if (t_monAI != null)
                            {
                                t_monAI.stopAI(duration_time);
                            }
                        }
                    }
                }
            }

            return true;
        }

        private void TakeEffect()
        {
            _isTrigger                      = true;

            // Paired with the division in EndEffect; the two must run the same number of times, or
            // the factor drifts.
            creature.damage_factor          *= _beDamageFactor;
            creature.CanNotMove();

            Animator t_animator = creature.GetComponent<Animator>();
            // Poses the main animator halfway through "beAttackedA" and applies the pose at once
            // with Update(0). A speed factor of 0 then holds it there.
            t_animator.Play("beAttackedA", 0, 0.5f);
            t_animator.Update(0);
            creature.changeAnimSpeedFactor(0f);

            // When the show transform is a separate object, its own Animator is stopped directly
            // as well.
            if (creature.transform != _noumonentForShow && _noumonentForShow != null)
            {
                Animator t_anim     = _noumonentForShow.GetComponent<Animator>();
                t_anim.speed        = 0f;
            }

            // Each renderer's material is recorded before the swap so EndEffect can restore it.
            SpriteRenderer[] t_srs = _noumonentForShow.GetComponentsInChildren<SpriteRenderer>();
            foreach (var item in t_srs)
            {
                _sprite_mat_dict.Add(item, item.material);
                item.material = _material;
            }
        }

        private void EndEffect()
        {
            _isTrigger                      = false;

            // Dividing by the same _beDamageFactor cancels the earlier multiply: 1 × 0.5 ÷ 0.5
            // gives 1 again.
            creature.damage_factor          /= _beDamageFactor;
            creature.CanMove();

            creature.changeAnimSpeedFactor(1f);

            if (creature.transform != _noumonentForShow && _noumonentForShow != null)
            {
                Animator t_anim     = _noumonentForShow.GetComponent<Animator>();
                t_anim.speed        = 1f;
            }

            // A fallen creature keeps its fall animation. Any other creature has its pose reset
            // and is blended to "idle" over 0.1 s.
            if (creature.IsFellDown == false)
            {
                Animator t_animator = creature.GetComponent<Animator>();
                t_animator.Play("beAttackedA", 0, 0f);
                t_animator.Update(0);
                t_animator.CrossFade("idle", 0.1f);
                t_animator.Update(0);
            }

            // Renderers destroyed during the freeze compare equal to null in Unity and are
            // skipped.
            foreach (var item in _sprite_mat_dict.Keys)
            {
                if (item != null)
                {
                    item.material = _sprite_mat_dict[item];
                }
            }
        }

        /// <summary>
        /// 动作分析
        /// </summary>
        private void TakeEffect_ANIM_0()
        {
            _isTrigger = true;

            creature.damage_factor *= _beDamageFactor;
            creature.CanNotMove();
            creature.changeAnimSpeedFactor(0f);

            if (creature.transform != _noumonentForShow && _noumonentForShow != null)
            {
                Animator t_anim = _noumonentForShow.GetComponent<Animator>();
                t_anim.speed = 0f;
            }
            // The right foot is the reference point for measuring height, with a child named
            // "body" of NoumenonTransform as the fallback. With neither present, the debuff ends
            // at once, before any material is swapped.
            Transform t_foot_trans = creature.RightFootTransform;
            if (creature.RightFootTransform == null)
            {
                t_foot_trans = creature.NoumenonTransform.Find("body");
            }
            if (t_foot_trans == null)
            {
                debuffOver();
                return;
            }

            // Foot height in the pose the creature had when the debuff hit.
            float t_sourcePos_y = t_foot_trans.localPosition.y;

            Animator t_animator = creature.GetComponent<Animator>();

            // Remembers the current state and time so the clip can be scrubbed for measurements
            // and then put back.
            AnimatorStateInfo t_animStateInfo = t_animator.GetCurrentAnimatorStateInfo(0);

            //  获取动作播放所需时间
            t_animator.Play(t_animStateInfo.fullPathHash, 0, 0f);
            // Update(0) applies the pose without advancing time, so positions can be read right
            // after each Play.
            t_animator.Update(0);

            // Foot and body height at clip start, used as the ground reference.
            float t_maxPos_y = t_foot_trans.localPosition.y;
            float t_maxBodyHeight = creature.BodyHeight;

            float t_notJumpPosMaxY = t_maxPos_y;
            float t_notJumpBodyMaxY = t_maxBodyHeight;

            // Samples the clip at eleven evenly spaced times (0, 0.1 … 1.0). It keeps the highest
            // foot position and the body height seen at that same sample.
            for (int i = 0; i <= 10; ++i)
            {
                t_animator.Play(t_animStateInfo.fullPathHash, 0, i / 10f);
                t_animator.Update(0);

                float t_temp = t_foot_trans.localPosition.y;
                float t_temp_body = creature.BodyHeight;
                if (t_temp > t_notJumpPosMaxY)
                {
                    t_notJumpPosMaxY     = t_temp;
                    t_notJumpBodyMaxY    = t_temp_body;
                }
            }

            // Caps the current height at the sampled peak so the Asin argument below never exceeds
            // 1.
            if (t_sourcePos_y > t_notJumpPosMaxY)
            {
                t_sourcePos_y = t_notJumpPosMaxY;
            }

            bool t_isRising = false;
            // Compares with the pose 0.1 of the clip later. A higher foot there means the creature
            // is still rising.
            t_animator.Play(t_animStateInfo.fullPathHash, 0, t_animStateInfo.normalizedTime + 0.1f);
            t_animator.Update(0f);
            float t_next_sec_pos_y = t_foot_trans.localPosition.y;
            if (t_sourcePos_y >= t_next_sec_pos_y)
            {
                t_isRising = false;
            }
            else
            {
                t_isRising = true;
            }

            // Puts the animator back at the original time so the frozen pose matches what was on
            // screen.
            t_animator.Play(t_animStateInfo.fullPathHash, 0, t_animStateInfo.normalizedTime);
            t_animator.Update(0f);

            // Height above the clip-start reference. More than 0.05 counts as airborne.
            float t_deltaY = t_sourcePos_y - t_maxPos_y;
            _noumonen_origin_y = t_maxBodyHeight;
            _body_origin_y = t_deltaY;
            if (t_deltaY > 0.05f)
            {
                _isJumping = true;
                // Arc height is the rise of foot plus body from clip start to the peak. _jumpTime
                // takes that height as seconds, capped at 1, so a rise of 0.6 takes 0.6 s and a
                // rise of 2.0 takes 1 s.
                _jumpHeight = t_notJumpPosMaxY + t_notJumpBodyMaxY - t_maxPos_y - t_maxBodyHeight;
                _jumpTime = Mathf.Clamp01(_jumpHeight / 1f);
                // Finds the phase on the sine arc that matches the current height. The denominator
                // is above 0.05, because the current height is capped at the peak and sits more
                // than 0.05 above the start. Example: start 0, peak 1 and current 0.5 give
                // asin(0.5) = π/6. The timer then starts at _jumpTime/6 if rising, or at 5/6 of it
                // if falling (π − π/6).
                float t_t = Mathf.Asin((t_sourcePos_y - t_maxPos_y) / (t_notJumpPosMaxY - t_maxPos_y));
                if (t_isRising == false)
                {
                    t_t = Mathf.PI - t_t;
                }
                _jumpTimer = t_t / Mathf.PI * _jumpTime;
            }
            else
            {
                _isJumping = false;
                // A creature on the ground skips the arc, and isDashFont is cleared at once rather
                // than on landing.
                creature.isDashFont = false;
            }
            SpriteRenderer[] t_srs = _noumonentForShow.GetComponentsInChildren<SpriteRenderer>();
            foreach (var item in t_srs)
            {
                _sprite_mat_dict.Add(item, item.material);
                item.material = _material;
            }
        }

        private void EndEffect_ANIM_0()
        {
            _isTrigger = false;

            creature.damage_factor /= _beDamageFactor;
            creature.CanMove();

            creature.changeAnimSpeedFactor(1f);

            if (creature.transform != _noumonentForShow && _noumonentForShow != null)
            {
                Animator t_anim = _noumonentForShow.GetComponent<Animator>();
                t_anim.speed = 1f;
            }

            if (creature.IsFellDown == false)
            {
                Animator t_animator = creature.GetComponent<Animator>();
                AnimatorStateInfo t_animStateInfo = t_animator.GetCurrentAnimatorStateInfo(0);
                // Restarts the current state from its beginning, then switches instantly to "idle"
                // on layer 0.
                t_animator.Play(t_animStateInfo.fullPathHash, 0, 0f);
                t_animator.Update(0);
                t_animator.CrossFade("idle", 0f, 0);
                t_animator.Update(0);
            }

            // Returns NoumenonTransform to the clip-start body height recorded when the freeze
            // began.
            Vector3 t_localPos = creature.NoumenonTransform.localPosition;
            t_localPos.y = _noumonen_origin_y;
            creature.NoumenonTransform.localPosition = t_localPos;

            foreach (var item in _sprite_mat_dict.Keys)
            {
                if (item != null)
                {
                    item.material = _sprite_mat_dict[item];
                }
            }
        }

        public override void debuffOver()
        {
            // Only effects that were actually applied are undone; base.debuffOver runs in every
            // case.
            if (creature != null && _isTrigger)
            {
                if (USE_ANIM_0)
                {
                    if (creature is Hero)
                    {
                        EndEffect_ANIM_0();
                        ((Hero)creature).IgnoreInput(false);
                    }
                    else if (creature is Monster)
                    {
                        EndEffect_ANIM_0();

                        if (((Monster)creature).m_isBoss)
                        {
                            BossAI t_bossAI = creature.GetComponent<BossAI>();
                            if (t_bossAI != null)
                            {
                                t_bossAI.ResumeAI(0f);
                            }
                        }
                        else
                        {
                            MonsterAI t_monAI = creature.GetComponent<MonsterAI>();
                            if (t_monAI != null)
                            {
                                t_monAI.resumeAI(0);
                            }
                        }
                    }
                }
                else
                {
                    if (creature is Hero)
                    {
                        EndEffect();
                        ((Hero)creature).IgnoreInput(false);
                    }
                    else if (creature is Monster)
                    {
                        if (((Monster)creature).m_isBoss)
                        {
                            EndEffect();
                            BossAI t_bossAI = creature.GetComponent<BossAI>();
                            if (t_bossAI != null)
                            {
                                t_bossAI.ResumeAI(0f);
                            }
                        }
                        else
                        {
                            EndEffect();
                            MonsterAI t_monAI = creature.GetComponent<MonsterAI>();
                            if (t_monAI != null)
                            {
                                t_monAI.resumeAI(0);
                            }
                        }
                    }
                }
            }

            base.debuffOver();
        }

    }
}
