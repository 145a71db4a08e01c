/*
 * Softens weak monster hits on the holder. After pickup it observes be-attacked events. When a
 * living owner is hit by a Monster with hard_value at most 5, it cuts origin_damage to 70 percent
 * and clears hard_value. It writes these changes into the event's AttackInfo itself, so whatever
 * reads that object afterwards sees the reduced values. It also shows a block effect.
 */
using UnityEngine;

namespace Solvenex {
    public class HeartOfStone : PropTreasure, Observer {
       
        public GameObject effect_prefab;

        protected override void Start() {
            base.Start();

        }

        void OnDestroy() {
            ClearSelfFromSub();
        }

        protected override void PickUp() {

            base.PickUp();
            CharacterBeAttackedSub.GetInstance().addObserver(this);
        }

        public void onNotify(ObEvent obEvent) {
            if(obEvent.type == ObEventType.CharacterBeAttacked) {
                AttackInfo attackInfo = (AttackInfo)(obEvent.obj);
                if(attackInfo.injurer == null || attackInfo.injurer.name != props.Owner.transform.name)
                    return;
                if(props.Owner.IsAlive)
                    BeAttack(attackInfo);
            }
        }

        public void ClearSelfFromSub() {
            CharacterBeAttackedSub.GetInstance().removeObserver(this);
        }

        void BeAttack(AttackInfo attackInfo) {
            // Hits with hard_value above 5 pass through unchanged.
            if (attackInfo.hard_value <= 5) {
                if (attackInfo.attacker != null) {
                    Monster monster = attackInfo.attacker.GetComponent<Monster>();
                    if (monster != null) {
                        // The result is truncated: 50 becomes 35, and 15 becomes 10.
                        attackInfo.origin_damage = (int)(attackInfo.origin_damage * 0.7f);
                        attackInfo.hard_value = 0;

                        GameObject effect_obj = ddSystem.effectsMgr.getEffectByName(effect_prefab.name);

                        Vector3 pos = props.Owner.transform.position;
                        // With attack_dir RIGHT the effect faces 1 and sits 0.3 to the owner's
                        // left; any other direction mirrors both.
                        if (attackInfo.attack_dir == DIR.RIGHT) {
                            effect_obj.GetComponent<Entity>().changeDir(1);
                            pos.x -= 0.3f;
                        } else {
                            effect_obj.GetComponent<Entity>().changeDir(-1);
                            pos.x += 0.3f;
                        }
                        pos.y -= 0.05f;
                        effect_obj.transform.position = pos;
                        effect_obj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
                        // Each child of the effect is lined up with the owner's noumenon local
                        // position, raised by 0.2.
                        Vector3 localPos = props.Owner.transform.Find("noumenon").localPosition;
                        localPos.y += 0.2f;
                        for (int i = 0; i < effect_obj.transform.childCount; ++i) {
                            effect_obj.transform.GetChild(i).localPosition = localPos;
                        }
                    }
                }
            }
        }
    }
}
