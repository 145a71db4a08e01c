/*
 * A vine that grabs the owning client's hero when the hero's shadow trigger enters it. It blocks
 * jumping and pins the hero just above the vine every frame until the hero is released. Update
 * steps through idle, where an empty vine dies past half the clip and the imprison timer runs to
 * m_imprison_duration before skill plays. In skill, the hero is let go past 70% of the clip. The
 * boss's death or the vine's destruction also releases the hero.
 */
using UnityEngine;
using DrareRix;

namespace Solvenex
{
    public class WoodKnight_Cirrus : Entity
    { 
        /// <summary>
        /// Copied in Start into the DamageInfo of the child at noumenon/damageObject, and saved
        /// with the entity.
        /// </summary>
        public int m_damage = 20;
        public float m_imprison_duration = 3f;
        private float _imprison_timer = 0;
        [System.NonSerialized]
        public Monster boss;
        Animator _animator;
        Hero _hero_catched;
        protected override void Awake()
        {
            // Plays born from its first frame and advances the animator by one frame's time, so
            // the born pose is applied before the first rendered frame.
            base.Awake();
            _animator = GetComponent<Animator>();
            _animator.Play("born", 0, 0);
            _animator.Update(Time.deltaTime);
        }

        protected override void Start()
        {
            base.Start();
            transform.Find("noumenon/damageObject").GetComponent<DamageInfo>().damage = m_damage;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Restores jumping on a hero that is still held, so destroying the vine mid-grab does
            // not leave the hero unable to jump.
            if (_hero_catched != null)
                _hero_catched.anim.CanJump = true;
        }
        void OnTriggerEnter2D(Collider2D other)
        {
            if (other.gameObject.CompareTag("hero_shadow"))
            {
                var hero = other.attachedRigidbody.GetComponent<Hero>();
                // Only the hero owned by this client is caught, and only while it is on the ground
                // and alive.
                if (!hero.IsJumping && !hero.IsDie && hero.IsOwner)
                {
                    _hero_catched = hero;
                    _hero_catched.anim.CanJump = false;
                }
            }
        }

        protected override void Update()
        {
            base.Update();
            if(boss != null && !boss.IsAlive)
            {
                _animator.Play("die");
                if (_hero_catched != null)
                {
                    _hero_catched.anim.CanJump = true;
                    _hero_catched = null;
                }
                // Returning here skips the pinning at the end, so the freed hero is not moved
                // again this frame.
                return;
            }
            AnimatorStateInfo stateInfo = _animator.GetCurrentAnimatorStateInfo(0);//curState
            if (stateInfo.fullPathHash == Animator.StringToHash("Base Layer.idle"))//idle
            {
                // In idle with nothing caught, the vine plays die once the clip passes its halfway
                // point.
                if (stateInfo.normalizedTime > 0.5f && _hero_catched == null )
                {
                    _animator.Play("die", 0, 0);
                }
                // The timer advances only in idle and is saved, so a restored vine resumes its
                // count. With a duration of 3, skill starts on the first idle frame after 3
                // seconds have accumulated.
                _imprison_timer += Time.deltaTime;
                if(_imprison_timer > m_imprison_duration)
                {
                    _animator.Play("skill", 0, 0);
                }
            }
            else if (stateInfo.fullPathHash == Animator.StringToHash("Base Layer.skill"))//skill
            {
                // Past 70% of skill, the hero is freed and may jump again.
                if (stateInfo.normalizedTime > 0.7f && _hero_catched != null)
                {
                    _hero_catched.anim.CanJump = true;
                    _hero_catched = null;
                }
            }
            if (_hero_catched != null)
            {
                // Clearing the movement offsets and placing the hero at (0.03, 0.05) from the vine
                // keeps its own movement from carrying it away.
                _hero_catched.moveHandler.offset_x = 0;
                _hero_catched.moveHandler.offset_y = 0;
                var temp_pos = transform.position;
                temp_pos.x += 0.03f;
                temp_pos.y += 0.05f;
                _hero_catched.transform.position = temp_pos;
            }

        }
        private void LateUpdate()
        {
            // Repeats the pin after every Update of the frame, so any movement other scripts
            // applied in their Update is overwritten.
            if (_hero_catched != null)
            {
                _hero_catched.moveHandler.offset_x = 0;
                _hero_catched.moveHandler.offset_y = 0;
                var temp_pos = transform.position;
                temp_pos.x += 0.03f;
                temp_pos.y += 0.05f;
                _hero_catched.transform.position = temp_pos;
            }
        }

        #region 存档
        /// <summary>
        /// 取存档属性
        /// </summary>
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("m_damage", m_damage);
            // The caught hero is not saved, only the damage and the timer.
            saveDict.SetAttribute("_imprison_timer", _imprison_timer);
        }
        /// <summary>
        /// 存档属性初始化
        /// </summary>
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("m_damage", out m_damage);
            saveDict.TryGetAttribute("_imprison_timer", out _imprison_timer);
        }
        #endregion 存档
    }
}
