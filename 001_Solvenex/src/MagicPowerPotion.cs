/*
 * Gives the drinker an aura and, on each tick, fires a magic bullet at a random nearby monster.
 * The master client picks the target and broadcasts an RPC with its view ID, so every client
 * spawns the bullet itself at the owner's position. Drinking also plays a coloured burst just
 * below the owner, and StopEffect stops the aura's particles.
 */
using UnityEngine;

namespace Solvenex {
    public class MagicPowerPotion : Potion {
        public GameObject magic_bullet_prefab;
        public GameObject magic_surround_prefab;
        public Color effect_color;


        int magic_bullet_damage = 20;

        GameObject magic_surround_obj;
        protected override void DrinkPotion(int seed) {
            if (ddSystem.stageCtrl.cur_stage == null) {
                return;
            }

            if (Owner == null) {
                return;
            }

            base.DrinkPotion(seed);


            // If this effect is missing, the method returns after the countdown has already
            // started, so no aura is created; StopEffect checks the aura for null in that case.
            GameObject gameEffectObj = ddSystem.effectsMgr.getEffectByName("colorExplodeEffect");
            if (gameEffectObj == null) {
                Debug.LogError("colorExplodeEffect  is none");
                return;
            }
            gameEffectObj.transform.parent = ddSystem.stageCtrl.cur_stage.effect_layer;
            Vector3 pos = Owner.transform.position;
            pos.y -= 0.1f;
            gameEffectObj.transform.position = pos;
            gameEffectObj.GetComponent<ColorExplodeEffect>().SetColor(effect_color);



            magic_surround_obj = ddSystem.effectsMgr.getEffectByName(magic_surround_prefab.name);
            magic_surround_obj.transform.parent = Owner.transform.Find("noumenon");
            // Subtracting the noumenon's x and the body height places the aura relative to the
            // owner's root rather than to the noumenon.
            magic_surround_obj.transform.localPosition = new Vector3(-Owner.NoumenonTransform.localPosition.x, -Owner.BodyHeight, +0.1f);
        }

        [OPS.Obfuscator.Attribute.DoNotRenameAttribute]
        protected override void TakeEffect() {
            // base.TakeEffect shows the potion's effect on every tick, on every client.
            base.TakeEffect();
            if (ddSystem.stageCtrl.IsStageChanging) {
                return;
            }
            // Only the master client chooses a target, so clients do not each fire their own
            // bullet. No bullet is fired when no monster is found or the monster has no
            // PhotonView.
            if (Photon.Pun.PhotonNetwork.IsMasterClient) {
                Transform enemy = MyAI.getRandomTransformDiscovered(ddSystem.stageCtrl.cur_stage.monster_layer, Owner.transform, 8);
                if (enemy != null) {
                    Photon.Pun.PhotonView pv0 = enemy.GetComponent<Photon.Pun.PhotonView>();
                    if (pv0 != null) {
                        photonView.RPC("OnEventBornBullet", Photon.Pun.RpcTarget.All, pv0.ViewID);
                    }
                }
            }
        }
        protected override void StopEffect() {
            if (!IsUsing) {
                return;
            }
            base.StopEffect();
            if (magic_surround_obj != null) {
                magic_surround_obj.GetComponentInChildren<ParticleSystem>().Stop();
            }
        }

        [Photon.Pun.PunRPC]
        protected void OnEventBornBullet(int netId) {
            Photon.Pun.PhotonView pv = Photon.Pun.PhotonView.Find(netId);
            GameObject bullet = Instantiate(magic_bullet_prefab);
            bullet.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            bullet.transform.position = Owner.transform.position;
            if (pv != null) {
                Entity entity = bullet.GetComponent<Entity>();
                // The bullet faces right when the target is to its right and left otherwise,
                // including at equal x; it keeps its prefab facing when the view is not found.
                if (pv.transform.position.x > bullet.transform.position.x) {
                    entity.changeDir(1);
                } else {
                    entity.changeDir(-1);
                }
            }
            Anim_MagicBullet anim = bullet.GetComponent<Anim_MagicBullet>();
            if (netId > 0) {
                anim.BroadcastMessage("MsgSetupAttackTarget", netId);
            }

            DamageInfo damage = anim.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            damage.tag = "mDamage_collider";
            damage.damage = magic_bullet_damage + Owner.Attribute.Attack;
            damage.attacker_team_type = Owner.MyTeamType;
        }
    }
}
