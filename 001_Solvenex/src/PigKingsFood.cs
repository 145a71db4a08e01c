/*
 * When the owner is hit, gives a chance to release a fart effect behind them that deals the damage
 * just taken. The roll uses the item's shared seed so every client gets the same outcome. After a
 * release the item rests for ten seconds before it can trigger again.
 */
using UnityEngine;

namespace Solvenex
{
    public class PigKingsFood : PropTreasure, Observer
    {
        public GameObject fart_effect;
        public int fart_rate = 30;

        /// <summary>
        /// False until the first Update after pickup; while false, onNotify ignores all events.
        /// </summary>
        bool canActive;
        private float active_interval_timer;

        void Update()
        {
            if (!props.isPickup)
                return;

            // Example: active_interval_timer starts at 0, so the first frame makes the item
            // active. After a release, the 10 s set here counts down before the next one.
            if (!canActive)
            {
                active_interval_timer -= Time.deltaTime;

                if (active_interval_timer < 0.0f)
                {
                    canActive = true;
                    active_interval_timer = 10.0f;
                }
            }
        }

        protected override void PickUp() 
        {
            base.PickUp();

            CharacterBeAttackedSub.GetInstance().addObserver(this);
        }

        public void onNotify(ObEvent obEvent)
        {
            if (!canActive)
                return;

            if (obEvent.type == ObEventType.CharacterBeAttacked)
            {
                AttackInfo attackInfo = (AttackInfo)obEvent.obj;
                BeAttacked(attackInfo);
            }
        }

        private void OnDestroy()
        {
            ClearSelfFromSub();
        }

        public void ClearSelfFromSub()
        {
            CharacterBeAttackedSub.GetInstance().removeObserver(this);
        }

        void BeAttacked(AttackInfo attackInfo)
        {
            if (attackInfo.attacker == null)
                return;

            if (props.Owner == null)
                return;

            // Ignores hits on anyone but the owner, matching by object name.
            if (!attackInfo.injurer.name.Equals(props.Owner.transform.name))
            {
                return;
            }

            // Saves Unity's global random state, seeds it from Sync_Seed to get a value in 0..99,
            // then restores it so other random users are untouched. Only the owning client picks
            // the next seed.
            Random.State temp = Random.state;
            Random.InitState(props.Sync_Seed);
            int seed = Random.Range(0, 100);
            
            if (props.IsOwner)
                props.Sync_Seed = Random.Range(-2147483647, 2147483646);

            Random.state = temp;

            // With fart_rate 30, rolls 0 to 29 trigger: 30 in 100.
            if (seed < fart_rate)
            {
                GameObject temp_bullet = GameObject.Instantiate(fart_effect);
                temp_bullet.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
                temp_bullet.GetComponent<Entity>().changeDir(props.Owner.getDir());

                // Spawns half a unit behind the owner: a direction of 1 gives x − 0.5.
                Vector3 bullet_instPos = props.Owner.transform.position + new Vector3(-props.Owner.getDir() * 0.5f, 0, 0);
                temp_bullet.transform.position = bullet_instPos;

                DamageInfo damageInfo = temp_bullet.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
                // The effect deals the damage the owner actually took.
                damageInfo.damage = attackInfo.real_damage;
                damageInfo.tag = "mDamage_collider";
                damageInfo.attacker_team_type = props.Owner.MyTeamType;

                canActive = false;

                if (props.Owner.IsOwner)
                {
                    PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(props);
                }
            }
        }
    }
}
