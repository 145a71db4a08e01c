/*
 * Turns a hit taken while ready into a 9-second guard, then an explosion. While guarding, the
 * owner's damage_factor is scaled by beAttacked_damage_percent. After-attack notifications start
 * the guard through an RPC sent by the photonView owner. During the guard, attack notifications
 * add each hit, converted back to unreduced damage, into damage_total. The guard ends when
 * TriggerTimer finishes, or at once by RPC if the owner dies. Update then counts the interval
 * before the shield is ready again.
 */
using System.Collections;
using Photon.Pun;
using UnityEngine;

namespace Solvenex
{
    public class ShieldOfRevenge : PropTreasure, Observer
    {
        /// <summary>
        /// Multiplier applied to damage_factor when a guard starts and divided out in Explode. A
        /// value of 0.5 halves the factor for the duration.
        /// </summary>
        public float beAttacked_damage_percent = 0.5f;
        /// <summary>
        /// The explosion deals damage_total times this value, truncated, so 120 counted damage at 2
        /// deals 240.
        /// </summary>
        public float explode_damage_percent = 2f;
        /// <summary>
        /// Seconds after an explosion before a guard can start again. Update counts it only while
        /// the shield is neither guarding nor ready.
        /// </summary>
        public float interval = 40f;
        public GameObject protect_effect_prefab;
        public GameObject explode_effect_prefab;
        /// <summary>
        /// True when a guard may start; Explode clears it and Update sets it again after interval.
        /// </summary>
        private bool isCanUse = true;
        private float timer = 0;
        private GameObject protect_effect_obj;
        private Coroutine trigger_corotuine;
        private bool isUsing;
        /// <summary>
        /// Damage counted since the current guard started; Explode turns it into explosion damage
        /// and resets it.
        /// </summary>
        private int damage_total;

        protected override void Start()
        {
            base.Start();
        }

        protected override void PickUp()
        {
            base.PickUp();
            CharacterBeAttackedAfterSub.GetInstance().addObserver(this);
            CharacterBeAttackedSub.GetInstance().addObserver(this);
            timer = 0;
        }

        void Update()
        {
            if (!props.isPickup)
            {
                return;
            }
            if (props.Owner == null)
            {
                return;
            }
            // If the owner dies mid-guard, the flag is dropped first so the RPC is sent only once,
            // and the RPC then ends the guard on all clients.
            if (!props.Owner.IsAlive && isUsing)
            {
                isUsing = false;
                if (photonView.IsMine)
                {
                    photonView.RPC("OnEventTriggerShield", RpcTarget.All, true);
                }
            }
            if (!isUsing && !isCanUse)
            {
                timer += Time.deltaTime;
                if (timer >= interval)
                {
                    isCanUse = true;
                }
            }
        }

        public void onNotify(ObEvent obEvent)
        {
            // Both subscribed subjects deliver an AttackInfo. Only hits whose injurer is this
            // owner's transform are handled.
            AttackInfo args = (AttackInfo)obEvent.obj;
            if (args == null)
            {
                return;
            }
            if (props.Owner == null)
            {
                return;
            }
            if (args.injurer != props.Owner.transform)
            {
                return;
            }
            switch (obEvent.type)
            {
                case ObEventType.CharacterBeAttacked:
                    {
                        if (isUsing)
                        {
                            if (props.Owner.IsAlive)
                            {
                                AttackInfo _args = (AttackInfo)obEvent.obj;
                                // Dividing by damage_factor undoes the guard's reduction, so with
                                // a factor of 0.5 a 20-point hit counts as 40.
                                damage_total += (int)(_args.real_damage / props.Owner.damage_factor);
                            }
                            else
                            {
                                if (photonView.IsMine)
                                {
                                    photonView.RPC("OnEventTriggerShield", RpcTarget.All, true);
                                }
                            }
                        }
                        break;
                    }
                case ObEventType.CharacterBeAttackedAfter:
                    {
                        if (props.Owner == null)
                        {
                            return;
                        }
                        if (isCanUse && !isUsing && props.Owner.IsAlive)
                        {
                            AttackInfo _args = (AttackInfo)obEvent.obj;
                            // The hit that starts the guard is counted too, divided by the factor
                            // in place before the guard lowers it.
                            int hit_damage = (int)(_args.real_damage / props.Owner.damage_factor);
                            if (photonView.IsMine)
                            {
                                photonView.RPC("OnEventTriggerShield", RpcTarget.All, false);
                            }
                            damage_total += hit_damage;
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Runs on every client. false starts the guard coroutine; true stops it and explodes at
        /// once.
        /// </summary>
        [PunRPC]
        protected void OnEventTriggerShield(bool isOver)
        {
            if (!isOver)
            {
                trigger_corotuine = StartCoroutine(TriggerTimer());
            }
            else
            {
                StopCoroutine(trigger_corotuine);
                Explode();
            }
        }

        /// <summary>
        /// Marks the shield as used and guarding, lowers damage_factor, and attaches the protect
        /// effect under the owner's noumenon child. It explodes after 9 seconds unless the
        /// coroutine is stopped first.
        /// </summary>
        IEnumerator TriggerTimer()
        {
            isCanUse = false;
            props.Owner.damage_factor *= beAttacked_damage_percent;
            isUsing = true;
            protect_effect_obj = Instantiate(protect_effect_prefab);
            protect_effect_obj.transform.parent = props.Owner.transform.Find("noumenon");
            protect_effect_obj.transform.localPosition = new Vector3(-0.3f, -0.3f, -0.02f);
            yield return new WaitForSeconds(9f);
            Explode();
        }

        /// <summary>
        /// Ends a guard. It removes the protect effect and spawns the explosion at the owner with
        /// the computed damage and the owner's team type. It restores damage_factor by dividing out
        /// the same multiplier, then starts the cooldown by clearing isCanUse and the timer.
        /// </summary>
        void Explode()
        {
            if (props.Owner == null)
            {
                return;
            }
            if (protect_effect_obj != null)
            {
                Destroy(protect_effect_obj);
            }
            GameObject effectObj = Instantiate(explode_effect_prefab);
            effectObj.transform.position = props.Owner.transform.position;
            DamageInfo e = effectObj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            e.damage = (int)(damage_total * explode_damage_percent);
            damage_total = 0;


            props.Owner.damage_factor /= beAttacked_damage_percent;
            e.attacker_team_type = props.Owner.MyTeamType;
            isUsing = false;
            isCanUse = false;
            timer = 0;
        }

        public void ClearSelfFromSub()
        {
            CharacterBeAttackedAfterSub.GetInstance().removeObserver(this);
            CharacterBeAttackedSub.GetInstance().removeObserver(this);
        }

        void OnDestroy()
        {
            ClearSelfFromSub();
        }
    }
}
