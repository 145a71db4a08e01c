using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// A trigger-driven area effect that poisons creatures whose bodies overlap it, with the side
    /// it hits chosen by is_player_skill.
    /// </summary>
    public class FartEffectPigking : Effect_Animator
    {
        /// <summary>
        /// Its bounds give the horizontal band that IsAttacked tests; it is assigned in Start, so
        /// IsAttacked relies on Start having run.
        /// </summary>
        private BoxCollider2D damage_collider;
        public DictionaryOfGameLanguageAndString smell_dialog;
        /// <summary>
        /// When false, the effect hits objects tagged mBody_collider with a light poison; when
        /// true, it hits eBody_collider objects with damage, a stagger and a stronger poison.
        /// </summary>
        public bool is_player_skill = false;

        protected override void Start()
        {
            base.Start();
            damage_collider = GetComponent<BoxCollider2D>();
        }

        protected override void Awake()
        {
            base.Awake();
            // Takes the first entry of the shared fart dialog table, so NpcDialogCtrl.Instance
            // must already exist when this effect awakes.
            smell_dialog=NpcDialogCtrl.Instance.fart_dialog[0];
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (!is_player_skill)
            {
                if (other.gameObject.CompareTag("mBody_collider"))
                {
                    // The tagged collider sits on a child object, so the Creature is fetched from
                    // its parent; a missing one gives null, which IsAttacked rejects.
                    Creature m_target = other.transform.parent.GetComponent<Creature>();
                    if (IsAttacked(m_target))
                    {
                        m_target.GetDebuff(Debuff.DebuffType.Poisoned, 5, 3, 1);
                        if (m_target is Hero)
                        {
                            // Only Hero targets speak the line, chosen by the current game
                            // language.
                            m_target.Talking(smell_dialog[GameSettingMgr.singleton.language]);
                        }
                    }
                }
            }
            else
            {
                if (other.gameObject.CompareTag("eBody_collider"))
                {
                    Creature m_target = other.transform.parent.GetComponent<Creature>();
                    if (IsAttacked(m_target))
                    {
                        // The integer overload of Random.Range excludes its maximum, so the damage
                        // is 48 to 51.
                        int stance_damage = Random.Range(48, 52);
                        m_target.DamageCalculateByDebuff(stance_damage, null);
                        // Shown as a negative number, with the direction opposite to the target's
                        // facing.
                        m_target.DamageValueShow(-stance_damage, -m_target.getDir(), false, Vector3.zero); 
                        // The vector passed here points opposite to the target's facing.
                        m_target.HardValueHandle(25, 0f, new Vector3(-m_target.getDir(), 0, 0), 5f, 10);
                        m_target.GetDebuff(Debuff.DebuffType.Poisoned, 20, 4, 1);
                        if (m_target is Hero)
                        {
                            m_target.Talking(smell_dialog[GameSettingMgr.singleton.language]);
                        }
                    }
                }
            }


        }

        /// <summary>
        /// While the overlap lasts, only the poison and the dialog repeat; the player-skill damage
        /// and stagger happen once, on entry.
        /// </summary>
        private void OnTriggerStay2D(Collider2D other)
        {
            if (!is_player_skill)
            {
                if (other.gameObject.CompareTag("mBody_collider"))
                {
                    Creature m_target = other.transform.parent.GetComponent<Creature>();
                    if (IsAttacked(m_target))
                    {
                        m_target.GetDebuff(Debuff.DebuffType.Poisoned, 5, 3, 1);
                        if (m_target is Hero)
                        {
                            m_target.Talking(smell_dialog[GameSettingMgr.singleton.language]);
                        }
                    }
                }
            }
            else
            {
                if (other.gameObject.CompareTag("eBody_collider"))
                {
                    Creature m_target = other.transform.parent.GetComponent<Creature>();
                    if (IsAttacked(m_target))
                    {
                        m_target.GetDebuff(Debuff.DebuffType.Poisoned, 20, 4, 1);
                        if (m_target is Hero)
                        {
                            m_target.Talking(smell_dialog[GameSettingMgr.singleton.language]);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Confirms that the target really lines up with the damage box rather than merely touching
        /// it.
        /// </summary>
        private bool IsAttacked(Creature other)
        {
            if (other == null)
            {
                return false;
            }

            float align_y = transform.position.y;
            float damage_x_dis = Mathf.Abs(transform.position.x - damage_collider.bounds.center.x);
            // For example, an effect at x 0 with its collider centre at x 2 and getDir() of 1
            // gives align_x of -2.
            float align_x = transform.position.x - getDir() * damage_x_dis;
            float align_tolerance_y = 0.4f;
            float align_tolerance_x = damage_collider.bounds.extents.x;
            float m_target_y = other.transform.position.y;
            float m_target_x = other.transform.position.x;
            float m_target_z = other.BodySize.z;
            // The target spans its y plus or minus half of BodySize.z; for example, a target at y
            // 1 with z 1 spans 0.5 to 1.5, missing an effect band of 0 ± 0.4.
            if (align_y + align_tolerance_y < m_target_y - m_target_z / 2 || align_y - align_tolerance_y > m_target_y + m_target_z / 2)
            {
                //z坐标上并未对齐
                return false;
            }

            // The target's edge lies half its width ahead in its own facing, and it must fall
            // within align_x ± the box's half width.
            float align_m_target_x = m_target_x + other.getDir() * (other.BodySize.x / 2);
            if (align_m_target_x < align_x - align_tolerance_x || align_m_target_x > align_x + align_tolerance_x)
            {
                //x坐标上并未对齐
                return false;
            }

            return true;
        }
    }
}
