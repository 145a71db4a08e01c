/*
 * Freezes a Hero or Monster. init stops its movement, animation and AI, blocks a Hero's input, and
 * swaps the materials of the sprite renderers under its show transform to _material; debuffOver
 * reverses those steps and restores the saved materials. USE_ANIM_0 chooses between two methods:
 * TakeEffect/EndEffect hold a fixed "beAttackedA" pose, while TakeEffect_ANIM_0/EndEffect_ANIM_0
 * keep the current frame. On that second path, a body bone caught above its clip-start height
 * makes Update carry NoumenonTransform along a sine arc. _isTrigger links the calls: init freezes
 * only while it is clear, debuffOver unfreezes only while it is set, and Update ends the debuff as
 * soon as the creature falls down.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Solvenex
{
    public class DebuffFrozen : Debuff
    {
        private static bool USE_ANIM_0 = true;
        [SerializeField]
        private Material _material;
        [SerializeField]
        private float _beDamageFactor = 0.5f;
        private bool _isTrigger;//是否在身上触发

        /// <summary>
        /// Set by TakeEffect_ANIM_0 only when the sampled bone sat more than 0.05 above its
        /// clip-start height; Update then moves NoumenonTransform every frame while the freeze
        /// lasts.
        /// </summary>
        private bool _isJumping;
        private float _jumpHeight;
        private float _jumpTimer;
        private float _jumpTime = 1f;
        /// <summary>
        /// _noumonen_origin_y holds BodyHeight at clip start, and _body_origin_y holds how far the
        /// bone sat above its clip-start height. The arc's base is their difference, while
        /// EndEffect_ANIM_0 restores y to _noumonen_origin_y alone.
        /// </summary>
        private float _noumonen_origin_y;
        private float _body_origin_y;

        /// <summary>
        /// Show transform of the Hero or Monster; its sprites get _material, and its own Animator
        /// is paused when it is not the creature's root transform.
        /// </summary>
        private Transform _noumonentForShow;

        private Dictionary<SpriteRenderer, Material> _sprite_mat_dict;

        void Awake()
        {
            _sprite_mat_dict = new Dictionary<SpriteRenderer, Material>();
            debuff_type = DebuffType.Frozen;
        }

        // Start is called before the first frame update
        protected override void Start()
        {
            base.Start();
        }

        // Update is called once per frame
        protected override void Update()
        {
            base.Update();

            if (creature != null)
            {
                // debuffOver runs the end effect only on the first such frame, because that clears
                // _isTrigger; later frames only reach base.debuffOver.
                if (creature.IsFellDown)
                {
                    debuffOver();
                }

                if (USE_ANIM_0)
                {
                    if (_isTrigger && _isJumping)
                    {
                        _jumpTimer += Time.deltaTime;
                        // Once the timer reaches _jumpTime, y is pinned to the arc's base and
                        // isDashFont is cleared, and this repeats every frame because _isJumping
                        // stays set. When _jumpTime is 0 this branch is always taken, so the
                        // division below never sees a zero divisor.
                        if (_jumpTimer >= _jumpTime)
                        {
                            var noumenon_pos = creature.NoumenonTransform.localPosition;
                            noumenon_pos.y = _noumonen_origin_y - _body_origin_y;
                            creature.NoumenonTransform.localPosition = noumenon_pos;
                            creature.isDashFont = false;
                        }
                        else
                        {
                            // The arc is sin over 0..PI scaled by _jumpHeight, and it peaks at
                            // half of _jumpTime. Example: _jumpTime 0.6 and _jumpTimer 0.3 give
                            // sin(PI/2) = 1, so y is _jumpHeight above the base; at 0.45 the
                            // factor is sin(0.75 PI) ≈ 0.71.
                            var new_y = Mathf.Sin((_jumpTimer / _jumpTime) * Mathf.PI) * _jumpHeight + _noumonen_origin_y - _body_origin_y;
                            var noumenon_pos = creature.NoumenonTransform.localPosition;
                            noumenon_pos.y = new_y;
                            creature.NoumenonTransform.localPosition = noumenon_pos;
                        }
                    }
                }
            }
        }

        public override void setCanReuse()
        {
            base.setCanReuse();

            // The take-effect methods fill the dictionary with Dictionary.Add, which throws on a
            // key already present, so it must be empty before this instance freezes again.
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

            // With no creature, or with a freeze already active, nothing is applied, yet init
            // still returns true; a fallen creature makes init return false instead.
            if(creature != null && _isTrigger == false)
            {
                if (creature.IsFellDown)
                {
                    return false;
                }

                if (USE_ANIM_0)
                {
                    if (creature is Hero)
                    {
                        Hero hero = (Hero)creature;

                        _noumonentForShow = hero.ShowTransform;

                        hero.IgnoreInput(true);
                        TakeEffect_ANIM_0();
                    }
                    else if (creature is Monster)
                    {
                        Monster monster = (Monster)creature;
                        _noumonentForShow = monster.ShowTransform;

                        TakeEffect_ANIM_0();
                        // Bosses are frozen for two thirds of the time: duration_time 3 becomes 2,
                        // the debuff's timer is reset to it, and the BossAI is stopped for 2
                        // seconds. Without a BossAI component the duration stays unchanged.
                        if (monster.m_isBoss)
                        {
                            BossAI bossAI = creature.GetComponent<BossAI>();
                            if (bossAI != null)
                            {
                                duration_time /= 1.5f;
                                this.ResetDuration(duration_time);
                                bossAI.StopAI(duration_time);
                            }
                        }
                        else
                        {
                            MonsterAI monsterAI = creature.GetComponent<MonsterAI>();
                            if (monsterAI != null)
                            {
                                monsterAI.stopAI(duration_time);
                            }
                        }
                    }
                }

                else
                {
                    // Fixed-pose branch with the same input block and AI stops as above, except
                    // that the boss duration is not shortened.
                    if (creature is Hero)
                    {
                        Hero hero = (Hero)creature;

                        _noumonentForShow = hero.ShowTransform;

                        TakeEffect();
                        hero.IgnoreInput(true);
                    }
                    else if (creature is Monster)
                    {
                        Monster monster = (Monster)creature;
                        _noumonentForShow = monster.ShowTransform;

                        if (monster.m_isBoss)
                        {
                            TakeEffect();
                            BossAI bossAI = creature.GetComponent<BossAI>();
                            if (bossAI != null)
                            {
                                bossAI.StopAI(duration_time);
                            }
                        }
                        else
                        {
                            TakeEffect();
                            MonsterAI monsterAI = creature.GetComponent<MonsterAI>();
                            if (monsterAI != null)
                            {
                                monsterAI.stopAI(duration_time);
                            }
                        }
                    }
                }
            }

            return true;
        }

        private void TakeEffect()
        {
            _isTrigger = true;

            creature.CanNotMove();

            var animator = creature.GetComponent<Animator>();
            // Playing at normalized time 0.5 and calling Update(0) applies the mid-clip pose in
            // this frame, and the speed factor 0 then holds it there.
            animator.Play("beAttackedA", 0, 0.5f);
            animator.Update(0);
            creature.changeAnimSpeedFactor(0);

            if (creature.transform != _noumonentForShow && _noumonentForShow != null)
            {
                _noumonentForShow.GetComponent<Animator>().speed = 0;
            }

            {
                // Each renderer's current material is stored before it is replaced, so EndEffect
                // can put it back.
                var spriteList = _noumonentForShow.GetComponentsInChildren<SpriteRenderer>();
                foreach (var renderer in spriteList)
                {
                    _sprite_mat_dict.Add(renderer, renderer.material);
                    renderer.material = _material;
                }
            }
        }

        private void EndEffect()
        {
            _isTrigger = false;

            creature.CanMove();
            creature.changeAnimSpeedFactor(1f);

            if (creature.transform != _noumonentForShow && _noumonentForShow != null)
            {
                _noumonentForShow.GetComponent<Animator>().speed = 1;
            }

            // A fallen creature keeps its animation; otherwise "beAttackedA" restarts and
            // cross-fades to "idle" over 0.1, with each step applied at once by Update(0).
            if (creature.IsFellDown == false)
            {
                var animator = creature.GetComponent<Animator>();
                animator.Play("beAttackedA", 0, 0);
                animator.Update(0);
                animator.CrossFade("idle", 0.1f);
                animator.Update(0);
            }

            {
                var sprite_mat_dict = _sprite_mat_dict;
                foreach (var kv in sprite_mat_dict)
                {
                    // A renderer destroyed while frozen compares equal to null under Unity's
                    // equality and is skipped.
                    if (kv.Key != null)
                    {
                        kv.Key.material = kv.Value;
                    }

                }
            }
        }

        // Animator_0 Play idle 后降帧处理方式
        private void TakeEffect_ANIM_0()
        {
            _isTrigger = true;
            creature.CanNotMove();
            creature.changeAnimSpeedFactor(0);
            if (creature.transform != _noumonentForShow && _noumonentForShow != null)
            {
                _noumonentForShow.GetComponent<Animator>().speed = 0;
            }

            // The reference bone is the right foot, else a child named "body" of
            // NoumenonTransform, else the first transform named "body" anywhere under the
            // creature.
            var bodyForAnalyze = creature.RightFootTransform;
            if (creature.RightFootTransform == null)
            {
                bodyForAnalyze = creature.NoumenonTransform.Find("body");
                if (bodyForAnalyze == null)
                {
                    var transList = creature.transform.GetComponentsInChildren<Transform>();
                    foreach (var trans in transList)
                    {
                        if (trans != null && trans.name == "body")
                        {
                            bodyForAnalyze = trans;
                            break;
                        }
                    }
                }
            }

            // Without a bone the debuff ends at once. _isTrigger is already set, so debuffOver
            // runs EndEffect_ANIM_0, and no materials have been swapped.
            if (bodyForAnalyze == null)
            {
                debuffOver();
                return;
            }

            // origin_y is the bone height in the frame the freeze began, read before the animator
            // is moved for sampling.
            var origin_y = bodyForAnalyze.localPosition.y;
            var noumennon_origin_position = creature.NoumenonTransform.localPosition;
            var animator = creature.GetComponent<Animator>();
            var info = animator.GetCurrentAnimatorStateInfo(0);
            // Rewinding the current state to time 0 and calling Update(0) gives the clip-start
            // bone height and BodyHeight used as the baseline.
            animator.Play(info.fullPathHash, 0, 0);
            animator.Update(0);

            var body_position = bodyForAnalyze.localPosition;
            var _creatureBodyHeight = creature.BodyHeight;
            var max = body_position.y;
            var max_creatureBodyHeight = _creatureBodyHeight;

            // Samples 11 poses at normalized times 0, 0.1 … 1.0, keeping the highest bone y
            // together with the BodyHeight from that same pose.
            for (int i = 0; i <= 10; i++)
            {
                animator.Play(info.fullPathHash, 0, i / 10f);
                animator.Update(0);
                var tempHeight = bodyForAnalyze.localPosition.y;
                var tempCreatureBodyHeight = creature.BodyHeight;
                if (tempHeight > max)
                {
                    max = tempHeight;
                    max_creatureBodyHeight = tempCreatureBodyHeight;
                }
            }
            // Clamping keeps origin_y at or below max, so the Asin ratio below never exceeds 1.
            if (origin_y > max)
            {
                origin_y = max;
            }
            var isOn = false;
            // One sample 0.1 ahead tells whether the bone is rising: isOn is true only when that
            // height exceeds origin_y. Restoring the current time afterwards keeps the frozen pose
            // matching what was on screen.
            animator.Play(info.fullPathHash, 0, info.normalizedTime + 0.1f);
            animator.Update(0);
            var body_position_nextFrame = bodyForAnalyze.localPosition;
            var noumenon_position = creature.NoumenonTransform.localPosition;
            if (origin_y >= body_position_nextFrame.y)
            {
                isOn = false;
            }
            else
            {
                isOn = true;
            }
            animator.Play(info.fullPathHash, 0, info.normalizedTime);
            animator.Update(0);
            var body_y_dis = origin_y - body_position.y;
            _noumonen_origin_y = _creatureBodyHeight;
            _body_origin_y = body_y_dis;
            // In this branch max - body_position.y exceeds 0.05, because origin_y is at most max,
            // so the ratio fed to Asin lies in (0, 1].
            if (body_y_dis > 0.05f)//有角色偏上，需要特殊处理
            {
                _isJumping = true;
                // This is the lift of bone plus BodyHeight from clip start to the peak pose.
                // Example: max 0.5, max_creatureBodyHeight 1.2, start y 0.1 and start BodyHeight
                // 1.0 give 0.6.
                _jumpHeight = max + max_creatureBodyHeight - body_position.y - _creatureBodyHeight;
                // The arc lasts as many seconds as its height, capped at 1: a height of 0.6 gives
                // 0.6 s, 2 gives 1 s, and a negative height gives 0.
                _jumpTime = Mathf.Clamp01(_jumpHeight / 1f);
                // Phase on the sine arc that matches the current height. When the bone is falling,
                // the phase is mirrored to PI minus it on the descending half. For example, a ratio of 1 gives t
                // = PI/2, so the timer is half of _jumpTime.
                var t = Mathf.Asin((origin_y - body_position.y) / (max - body_position.y));
                if (isOn == false)
                {
                    t = Mathf.PI - t;
                }
                // Example: origin_y 0.3, start y 0.1 and max 0.5 give a ratio of 0.5 and t = PI/6.
                // If the bone is rising, the timer starts at one sixth of _jumpTime; if falling, t
                // becomes 5PI/6 and the timer starts at five sixths.
                _jumpTimer = t / Mathf.PI * _jumpTime;
            }
            else
            {
                _isJumping = false;
                // Without a noticeable lift the pose is simply held, and isDashFont is cleared now
                // rather than when an arc ends.
                creature.isDashFont = false;
            }

            {
                var spriteList = _noumonentForShow.GetComponentsInChildren<SpriteRenderer>();
                foreach (var renderer in spriteList)
                {
                    _sprite_mat_dict.Add(renderer, renderer.material);
                    renderer.material = _material;
                }
            }
        }

        // Animator_0 Play idle 后降帧处理方式
        private void EndEffect_ANIM_0()
        {
            _isTrigger = false;

            creature.CanMove();
            creature.changeAnimSpeedFactor(1f);

            if (creature.transform != _noumonentForShow && _noumonentForShow != null)
            {
                _noumonentForShow.GetComponent<Animator>().speed = 1;
            }

            // Unless the creature has fallen, the current state rewinds to 0 and CrossFade with
            // duration 0 switches layer 0 straight to "idle", with each step applied by Update(0).
            if (creature.IsFellDown == false)
            {
                var animator = creature.GetComponent<Animator>();
                var info = animator.GetCurrentAnimatorStateInfo(0);
                animator.Play(info.fullPathHash, 0, 0);
                animator.Update(0);
                animator.CrossFade("idle", 0, 0);
                animator.Update(0);
            }

            // y returns to the clip-start BodyHeight whether or not an arc ran.
            var noumonenPostion = creature.NoumenonTransform.localPosition;
            noumonenPostion.y = _noumonen_origin_y;
            creature.NoumenonTransform.localPosition = noumonenPostion;

            {
                var sprite_mat_dict = _sprite_mat_dict;
                foreach (var kv in sprite_mat_dict)
                {
                    if (kv.Key != null)
                    {
                        kv.Key.material = kv.Value;
                    }
                }
            }
        }

        public override void debuffOver()
        {
            // Undoes the freeze on the branch init took, re-enabling a Hero's input or resuming
            // boss or monster AI with argument 0; base.debuffOver runs in every case.
            if (creature != null && _isTrigger)
            {
                if (USE_ANIM_0)
                {
                    if (creature is Hero)
                    {
                        EndEffect_ANIM_0();

                        Hero hero = (Hero)creature;
                        hero.IgnoreInput(false);
                    }
                    else if (creature is Monster)
                    {
                        EndEffect_ANIM_0();
                        Monster monster = (Monster)creature;
                        if (monster.m_isBoss)
                        {
                            BossAI bossAI = creature.GetComponent<BossAI>();
                            if (bossAI != null)
                            {
                                bossAI.ResumeAI(0);
                            }
                        }
                        else
                        {
                            MonsterAI monsterAI = creature.GetComponent<MonsterAI>();
                            if (monsterAI != null)
                            {
                                monsterAI.resumeAI(0);
                            }
                        }
                    }
                }
                else
                {
                    if (creature is Hero)
                    {
                        EndEffect();

                        Hero hero = (Hero)creature;
                        hero.IgnoreInput(false);
                    }

                    else if (creature is Monster)
                    {
                        Monster monster = (Monster)creature;
                        if (monster.m_isBoss)
                        {
                            EndEffect();
                            BossAI bossAI = creature.GetComponent<BossAI>();
                            if (bossAI != null)
                            {
                                bossAI.ResumeAI(0);
                            }
                        }
                        else
                        {
                            EndEffect();
                            MonsterAI monsterAI = creature.GetComponent<MonsterAI>();
                            if (monsterAI != null)
                            {
                                monsterAI.resumeAI(0);
                            }
                        }
                    }
                }
            }
            
            base.debuffOver();
        }

    }
}
