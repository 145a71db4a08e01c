/*
 * On the master client, watches the owner's common attack animation and, once per attack, rolls a
 * chance to fire a projectile on every client. Update tracks the animation state's full path hash.
 * Early in a clip (normalized time below 0.2) it clears the stored hash. Later in the clip, a hash
 * that differs from the stored one counts as a new attack and triggers the roll. OnEventCastBullet
 * runs on all clients and spawns the fire object with the owner's attack, team and facing.
 */
using UnityEngine;
using Photon.Pun;

namespace Solvenex
{
    public class Flintstone : PropTreasure
    {
        public int cast_fire_prob_per_attack =10;
        public GameObject fire_prefab;
        /// <summary>
        /// Hash of the attack state already rolled for; 0 means none.
        /// </summary>
        private int attack_namehash = 0;
        /// <summary>
        /// Set in PickUp. Update reads it only once isPickup is true.
        /// </summary>
        private HeroAnim heroAnim;
        // Start is called before the first frame update
        protected override void Start()
        {
            base.Start();
        }

        // Update is called once per frame
        void Update()
        {
            if (null == props.Owner)
            {
                return;
            }
            // Only the master client rolls, so each attack yields at most one broadcast instead of
            // one per client.
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            if(props.isPickup && heroAnim.isCommonAttack())
            {
                // Clearing the hash during the first 20% of a clip lets the same clip played twice
                // in a row count again. Example: on two identical swings, the first stores its
                // hash after 0.2; the second swing's early frames reset it to 0, and its later
                // frames roll again.
                if(heroAnim.cur_stateInfo.normalizedTime < 0.2f)
                {
                    attack_namehash = 0;
                }
                else
                {
                    if(attack_namehash != heroAnim.cur_stateInfo.fullPathHash)
                    {
                        attack_namehash = heroAnim.cur_stateInfo.fullPathHash;
                        // The integer Range is 0–99, so with the default of 10, rolls 0 to 9 fire,
                        // which is 10 percent.
                        if(Random.Range(0,100) < cast_fire_prob_per_attack)
                        {
                            photonView.RPC(nameof(OnEventCastBullet), RpcTarget.All);
                        }
                    }
                }
            }
        }
        protected override void PickUp()
        {
            base.PickUp();
            heroAnim = props.Owner.GetComponent<HeroAnim>();
        }


        [PunRPC]
        protected void OnEventCastBullet()
        {
            GameObject fire_obj = GameObject.Instantiate(fire_prefab);
            // Removes the "(Clone)" suffix that Unity adds to instantiated object names.
            fire_obj.name = fire_obj.name.Replace("(Clone)", "");
            fire_obj.GetComponent<FlyingObj>().SetFlyDir(0);
            var damage_info = fire_obj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            // Damage is copied from the owner's current attack value on each client when the RPC
            // runs.
            damage_info.damage = props.Owner.propertiesInspector.attack;
            damage_info.hard_value = 1;
            damage_info.gameObject.tag = "mDamage_collider";
            damage_info.attacker_team_type = props.Owner.MyTeamType;
            fire_obj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            // The spawn point is the owner's local position raised by 0.01, set as the fire
            // object's local position in the temporary-objects layer.
            Vector3 target = props.Owner.transform.localPosition;
            target.y += 0.01f;
            fire_obj.transform.localPosition = target;
            var dir = props.Owner.getDir();
            fire_obj.GetComponent<Entity>().changeDir(dir);
            if (props.Owner.IsOwner)
            {
                PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(props);
            }
        }
    }
}
