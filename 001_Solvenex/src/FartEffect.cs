/*
 * Gas cloud effect that poisons creatures whose body collider enters or stays in its trigger, once
 * IsAttacked confirms overlap in height and horizontal reach. On entry, a hero also speaks a
 * localized line from the first NPC fart dialog. IsAttacked depends on the box collider cached in
 * Start.
 */
using UnityEngine;
namespace Solvenex
{
    public class FartEffect : Effect_Animator
    {
        //伤害盒子
        private BoxCollider2D damage_collider;

        public DictionaryOfGameLanguageAndString smell_dialog ;

        protected override void Start()
        {
            base.Start();
            damage_collider = GetComponent<BoxCollider2D>();
        }

        protected override void Awake()
        {
            base.Awake();
            // Needs NpcDialogCtrl.Instance to exist at Awake; the whole dictionary is kept and
            // indexed by the current language when a hero is hit.
            smell_dialog = NpcDialogCtrl.Instance.fart_dialog[0];
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.gameObject.CompareTag("mBody_collider") || other.gameObject.CompareTag("eBody_collider"))
            {
                Transform tr = other.transform.parent;
                // The Creature is read from the collider's parent; a null result is rejected
                // inside IsAttacked.
                Creature creature = tr.GetComponent<Creature>();
                if (IsAttacked(creature))
                {
                    // The same debuff is reapplied on every OnTriggerStay2D call as well; only
                    // this enter path makes a hero talk.
                    creature.GetDebuff(Debuff.DebuffType.Poisoned, 5, 3, 1);
                    if(creature is Hero)
                        creature.Talking(smell_dialog[GameSettingMgr.singleton.language]);
                }
            }
        }

        private void OnTriggerStay2D(Collider2D other)
        {
            if (other.gameObject.CompareTag("mBody_collider") || other.gameObject.CompareTag("eBody_collider"))
            {
                Transform tr = other.transform.parent;
                Creature creature = tr.GetComponent<Creature>();
                if (IsAttacked(creature))
                {
                    creature.GetDebuff(Debuff.DebuffType.Poisoned, 5, 3, 1);
                }
            }
        }

        private bool IsAttacked(Creature other)
        {
            if (other == null)
            {
                return false;
            }
            // The attack centre sits dist away from this transform on the side given by -getDir().
            // For example, x 5 with the collider centre at 5.8 and getDir 1 gives attack_x 4.2.
            float attack_high = transform.position.y;
            float dist = Mathf.Abs(transform.position.x - damage_collider.bounds.center.x);
            float attack_x = transform.position.x - getDir() * dist;
            float attack_width_half = 0.4f;

            float other_high = other.transform.position.y;
            float other_x = other.transform.position.x;
            float other_length_half = other.BodySize.z / 2;
            // Height test: the effect's y ± 0.4 must overlap the creature's y ± BodySize.z/2.
            if ((attack_high + attack_width_half) < (other_high - other_length_half) ||
                (attack_high - attack_width_half) > (other_high + other_length_half))
            {
                return false;
            }
            // The creature is tested at its front edge (x plus facing times half BodySize.x),
            // which must fall within attack_x ± the collider's half width.
            float other_x_oppose = other_x + other.getDir() * other.BodySize.x / 2;
            if (other_x_oppose < (attack_x - damage_collider.bounds.extents.x) ||
                other_x_oppose > (attack_x + damage_collider.bounds.extents.x))
            {
                return false;
            }
            return true;
        }
    }
}
