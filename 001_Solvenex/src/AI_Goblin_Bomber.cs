/*
 * Runs a goblin that fights in one of three ways: carrying a bomb from bombs to a mortar and
 * firing it at the target, throwing the bomb itself, or punching. Each move call first reselects
 * attackWay, sets the isBecomeBombAttackWay latch and refreshes isPickBomb from the animation. It
 * then pauses while bomber_rest_timer runs, and otherwise steers and triggers the animation for
 * the current way. Damage effects run on every client through Photon RPCs that carry bomb_damage,
 * and all of these fields are saved and restored.
 */
using System;
using UnityEngine;
using Photon.Pun;

namespace Solvenex
{
    public class AI_Goblin_Bomber : MonsterAI
    {
        /// <summary>
        /// mortar and bombs are transforms the goblin walks to. With no mortar every fight is by
        /// bomb, and with no bombs and nothing held it punches.
        /// </summary>
        public Transform mortar;
        public Transform bombs;
        public int bomb_damage;
        /// <summary>
        /// Mortar is the enum's zero value, so a fresh bomber starts on the mortar plan until move
        /// reselects.
        /// </summary>
        private AI_Goblin_Bomber.AttackWay attackWay;
        private Anim_Goblin_Bomber anim;
        /// <summary>
        /// Copied from the animation's hold-bomb check on each move call.
        /// </summary>
        private bool isPickBomb;
        /// <summary>
        /// While this is above zero, move only counts it down and returns, which spaces out throws,
        /// shots and pickups.
        /// </summary>
        private float bomber_rest_timer;
        /// <summary>
        /// This latch is never cleared here. Once it is true, the discover animation is not played
        /// again.
        /// </summary>
        private bool isBecomeBombAttackWay;

        protected override void Start()
        {
            base.Start();
            this.anim = GetComponent<Anim_Goblin_Bomber>();
        }

        #region RPC
        /// <summary>
        /// Runs on every client, and a client without a mortar ignores it.
        /// </summary>
        [PunRPC]
        protected void OnEventMortarShoot(int damage, Vector3 target_pos)
        {
            if (this.mortar != null)
            {
                this.mortar.GetComponent<Mortar>().MortarShoot(damage, target_pos);
            }
        }
        #endregion
        protected override void resetTarget()
        {
            base.resetTarget();
            if (null == attack_target)
            {
                this.attack_target = MyAI.getNearestTransform(hero_layer.transform, this.transform, 16f);
            }
            else
            {
                // Once engaged, only a random discovered hero within 5 units replaces the target.
                var newTarget = MyAI.getRandomTransformDiscovered(hero_layer.transform, this.transform, 5f);
                if (newTarget != null)
                {
                    attack_target = newTarget;
                }
            }
        }

        protected override void move()
        {
            base.move();
            // The order of these checks matters. No bombs and nothing held forces Fist. A target
            // within 2.5 units horizontally of the mortar switches to Bomb, and so does having no
            // mortar. Otherwise attackWay keeps its value, so a fresh bomber with both objects and
            // a distant target stays on Mortar.
            if (this.bombs == null && !this.isPickBomb)
            {
                this.attackWay = AI_Goblin_Bomber.AttackWay.Fist;
            }
            else if (this.mortar != null && Mathf.Abs(this.attack_target.localPosition.x - this.mortar.localPosition.x) < 2.5f)
            {
                this.attackWay = AI_Goblin_Bomber.AttackWay.Bomb;
            }
            else if (this.mortar == null)
            {
                this.attackWay = AI_Goblin_Bomber.AttackWay.Bomb;
            }
            // The first time the way is Bomb or Fist while the idle or move state is playing, the
            // discover animation plays once. Losing any HP sets the latch without playing it.
            if (!this.isBecomeBombAttackWay)
            {
                if (this.attackWay == AI_Goblin_Bomber.AttackWay.Bomb || this.attackWay == AI_Goblin_Bomber.AttackWay.Fist)
                {
                    if (this.monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.idle") || this.monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.move"))
                    {
                        this.monsterAnim.discover();
                        this.isBecomeBombAttackWay = true;
                    }
                }
                if (this.monster.propertiesInspector.CurrentHp < this.monster.propertiesInspector.maxHp)
                {
                    this.isBecomeBombAttackWay = true;
                }
            }
            // This is read before the rest check, so the held state stays current even while the
            // goblin is paused.
            this.isPickBomb = this.anim.isHoldBomb();
            if (this.bomber_rest_timer > 0f)
            {
                this.bomber_rest_timer -= Time.deltaTime;
                return;
            }
            if (this.attackWay == AI_Goblin_Bomber.AttackWay.Mortar)
            {
                // With empty hands, it walks straight at the bombs at move speed. Within 1 unit by
                // DistanceYHalf, it picks one up and plays pick on the bombs object's Animator.
                if (!this.isPickBomb)
                {
                    if (this.anim.move())
                    {
                        Vector3 seekBombOffset = this.bombs.localPosition - this.transform.localPosition;
                        seekBombOffset = seekBombOffset.normalized * this.monster.MoveSpeed;
                        this.monster.moveHandler.offset_x = seekBombOffset.x;
                        this.monster.moveHandler.offset_y = seekBombOffset.y;
                        if (seekBombOffset.x * this.monster.getDir() < 0f)
                        {
                            this.monster.moveHandler.needTurn = true;
                        }
                        if (MyMath.DistanceYHalf(this.bombs.position, this.transform.position) < 1)
                        {
                            this.anim.pick();
                            this.bombs.GetComponent<Animator>().CrossFade("pick", 0.01f);
                        }
                    }
                }
                else if (this.anim.move_sp())
                {
                    Vector3 toMortarOffset = this.mortar.localPosition - this.transform.localPosition;
                    toMortarOffset = toMortarOffset.normalized * this.monster.MoveSpeed;
                    this.monster.moveHandler.offset_x = toMortarOffset.x;
                    this.monster.moveHandler.offset_y = toMortarOffset.y;
                    if (toMortarOffset.x * this.monster.getDir() < 0)
                    {
                        this.monster.moveHandler.needTurn = true;
                    }
                    float mortarDistance = Mathf.Abs(this.mortar.position.x - this.transform.position.x);
                    float mortarDistanceY = Mathf.Abs(this.mortar.position.y - this.transform.position.y);
                    // At the mortar, under 1.3 across and 0.4 vertical, it fires. The rest of 1.5
                    // to 3.5 seconds stops the next frames from repeating the shot. The RPC passes
                    // the target's position at this moment, so every client's mortar aims at the
                    // same spot.
                    if (mortarDistance < 1.3f && mortarDistanceY < 0.4f)
                    {
                        this.anim.mortar();
                        
                        this.bomber_rest_timer = UnityEngine.Random.Range(1.5f, 3.5f);
                        this.photonView.RPC("OnEventMortarShoot", RpcTarget.All, new object[]
                        {
                            this.bomb_damage,
                            attack_target.position
                        });
                    }
                }
            }
            else if (this.attackWay == AI_Goblin_Bomber.AttackWay.Bomb)
            {
                // Picking up a bomb for a throw pauses for 1 to 1.5 seconds instead of animating
                // the bombs object.
                if (this.isPickBomb == false)
                {
                    if (this.anim.move())
                    {
                        Vector3 seekBombOffset = this.bombs.localPosition - this.transform.localPosition;
                        seekBombOffset = seekBombOffset.normalized * this.monster.MoveSpeed;
                        this.monster.moveHandler.offset_x = seekBombOffset.x;
                        this.monster.moveHandler.offset_y = seekBombOffset.y;
                        if (seekBombOffset.x * this.monster.getDir() < 0)
                        {
                            this.monster.moveHandler.needTurn = true;
                        }
                        if (MyMath.DistanceYHalf(this.bombs.position, this.transform.position) < 1)
                        {
                            this.anim.pick();
                            this.bomber_rest_timer = UnityEngine.Random.Range(1f, 1.5f);
                        }
                    }
                }
                else if (this.anim.move_sp())
                {
                    Vector3 offset = MyAI.moveToTargetYPreferred(this.attack_target, this.transform, this.monster.MoveSpeed, 2);
                    this.monster.moveHandler.offset_x = offset.x;
                    this.monster.moveHandler.offset_y = offset.y;
                    if (offset.x * this.monster.getDir() < 0)
                    {
                        this.monster.moveHandler.needTurn = true;
                    }
                    // Within 5 units, the damage is first set on every client, then the throw
                    // animation plays. A rest of 1 to 2 seconds blocks repeats, and the target is
                    // broadcast to this object and its children.
                    if (dist_2_target < 5)
                    {
                        photonView.RPC("OnEventThrowBomb", RpcTarget.All);
                        this.anim.throw_();
                        bomber_rest_timer = UnityEngine.Random.Range(1f, 2f);
                        BroadcastMessage("MsgSetupAttackTarget", attack_target);
                    }
                }
            }
            else if (this.attackWay == AI_Goblin_Bomber.AttackWay.Fist && this.anim.move())
            {
                Vector3 toTargetOffset = MyAI.moveToTargetYPreferred(this.attack_target, this.transform, this.monster.MoveSpeed, 2);
                this.monster.moveHandler.offset_x = toTargetOffset.x;
                this.monster.moveHandler.offset_y = toTargetOffset.y;
                if (toTargetOffset.x * this.monster.getDir() < 0)
                {
                    this.monster.moveHandler.needTurn = true;
                }
                float targetDistanceY = Mathf.Abs(this.attack_target.position.y - this.transform.position.y);
                // The punch needs the target under 1.15 units away with a vertical gap under 0.2.
                if (this.dist_2_target < 1.15f && targetDistanceY < 0.2f)
                {
                    this.anim.attack0();
                }
            }
        }

        /// <summary>
        /// Every attack of this monster is issued from move, so nothing is added here.
        /// </summary>
        protected override void attack()
        {
            base.attack();
        }

        /// <summary>
        /// Only the owning client sends this request, and RpcTarget.Others means the spawn runs on
        /// the other clients, not on the sender.
        /// </summary>
        public void holdBombAndExplode()
        {
            if (this.monster.IsOwner)
            {
                
                this.photonView.RPC("OnEventHoldBombAndExplode", RpcTarget.Others);
            }
        }

        [PunRPC]
        protected void OnEventHoldBombAndExplode()
        {
            // Each receiving client spawns its own copy of the extra damage prefab, 0.3 below this
            // monster's noumenon/damageObject, with a 0.1-second fuse and the bomber's damage. The
            // copy is created without a parent, so its localPosition is a world position.
            GameObject bombObject = UnityEngine.Object.Instantiate<GameObject>(base.GetComponent<Extra_DamageObject>().extra_damageObject);
            Anim_Bomb bomb = bombObject.GetComponent<Anim_Bomb>();
            bomb.transform.localPosition = this.transform.Find("noumenon/damageObject").position;
            Vector3 localPosition = bomb.transform.localPosition;
            localPosition.y -= 0.3f;
            bomb.transform.localPosition = localPosition;
            bomb.before_explode_time = 0.1f;
            bomb.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>().damage = this.bomb_damage;
        }

        [PunRPC]
        protected void OnEventThrowBomb()
        {
            // Writes bomb_damage onto this monster's own damage object, so a thrown hit carries
            // that value on every client.
            this.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>().damage = this.bomb_damage;
        }

        /// <summary>
        /// Puts the bomber straight into carrying a bomb for a throw. It sets the Bomb way, the
        /// held flag and the latch, and plays pick directly on the Animator without walking to the
        /// bombs.
        /// </summary>
        public void SetStateToBombAtk()
        {
            this.attackWay = AI_Goblin_Bomber.AttackWay.Bomb;
            this.isPickBomb = true;
            this.isBecomeBombAttackWay = true;
            base.GetComponent<Animator>().Play("pick");
        }

        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("bomb_damage", bomb_damage);
            // attackWay is stored as its int value.
            saveDict.SetAttribute("attackWay", (int)attackWay);
            saveDict.SetAttribute("isPickBomb", isPickBomb);
            saveDict.SetAttribute("bomber_rest_timer", bomber_rest_timer);
            saveDict.SetAttribute("isBecomeBombAttackWay", isBecomeBombAttackWay);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("bomb_damage", out bomb_damage);
            int attackWay_value;
            saveDict.TryGetAttribute("attackWay", out attackWay_value);
            attackWay = (AttackWay)attackWay_value;
            saveDict.TryGetAttribute("isPickBomb", out isPickBomb);
            saveDict.TryGetAttribute("bomber_rest_timer", out bomber_rest_timer);
            saveDict.TryGetAttribute("isBecomeBombAttackWay", out isBecomeBombAttackWay);
        }

        /// <summary>
        /// Declaration order fixes the int values used in saves: Mortar is 0, Bomb is 1 and Fist is
        /// 2.
        /// </summary>
        private enum AttackWay
        {
            Mortar,
            Bomb,
            Fist
        }
    }
}
