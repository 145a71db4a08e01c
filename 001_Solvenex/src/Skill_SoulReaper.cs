/*
 * Network skill object whose hits are marked with a unique action name, so kills it lands can drop
 * extra souls. Start builds the tag and puts it on damageInfo. InitExtraObj charges the owning
 * hero soul_consume souls, subscribes to enemy-killed events, and may derive damage from the
 * hero's attack. onNotify, on the master client, matches each kill's attacker action name against
 * the tag and scatters souls at the kill position. DestroyObj unsubscribes, and the save hooks
 * carry the tag so kills after a restore still match.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using OPS.Obfuscator.Attribute;
using MyBox;
using BuildDataCache;
using Photon;
using Photon.Pun;
using ND;
using DrareRix;

namespace Solvenex
{
    public class Skill_SoulReaper : ExtraObjInNet, Observer
    {
        public int soul_consume = 1;

        public int soul_drop_when_kill = 3;

        private Hero owner_h;

        private string action_name_tag;

        protected override void Start()
        {
            base.Start();

            // A random int suffix makes it unlikely that two casts share a tag, so another
            // reaper's kills rarely match this one.
            action_name_tag = "soul_reaper" + UnityEngine.Random.Range(int.MinValue, int.MaxValue);

            damageInfo.action_name = action_name_tag;
        }

        protected override void InitExtraObj()
        {
            base.InitExtraObj();

            if (owner_net != null)
            {
                owner_h = owner_net.GetComponent<Hero>();
                if(owner_h != null)
                {
                    // The cost is taken as a negative AddSoul on the bag found by the hero's
                    // NetId.
                    ddSystem.bagMgr.GetBagSystem(owner_h.NetId).AddSoul(-soul_consume);
                    EnemyKilledSub.getSingleton().addObserver(this);

                    // Damage under 10 is replaced by 1.2 times the owner's attack, truncated. For
                    // example, attack 25 gives 30, and attack 17 gives 20 (from 20.4).
                    if (damageInfo.damage < 10)
                        damageInfo.damage = (int)(owner_h.propertiesInspector.attack * 1.2f);
                    damageInfo.action_name = action_name_tag;
                }
            }
        }

        protected override void DestroyObj()
        {
            base.DestroyObj();

            // Unsubscribing stops the killed-enemy subject from notifying a destroyed skill.
            ClearSelfFromSub();
        }

        public void onNotify(ObEvent obEvent)
        {
            // Only the master client drops souls.
            if (!PhotonNetwork.IsMasterClient)
                return;

            if (obEvent.type == ObEventType.MonsterKilled)
            {
                MonsterValue monsterValue = (MonsterValue)obEvent.obj;

                if(monsterValue != null)
                {
                    if (monsterValue.attacker_action_name == action_name_tag)
                    {
                        // Int Range excludes its max, so with soul_drop_when_kill at 3 this yields
                        // 2 or 3 souls.
                        int soulCount = UnityEngine.Random.Range(2, soul_drop_when_kill + 1);
                        for (int i = 0; i < soulCount; i++)
                        {
                            // Each soul comes from soulMgr and is placed at the kill position
                            // under the stage's item layer.
                            Soul soul = ddSystem.soulMgr.GetSoul();
                            soul.transform.position = monsterValue.position;
                            soul.transform.parent = ddSystem.stageCtrl.cur_stage.item_layer;

                            DropEntity soulDropEntiy = soul.GetComponent<DropEntity>();

                            // Each soul is flung with a random offset of up to ±3 on x and ±2 on
                            // y.
                            float x1 = UnityEngine.Random.Range(-3f, 3f);
                            float y1 = UnityEngine.Random.Range(-2f, 2f);

                            soulDropEntiy.Drop(x1, y1, soul.transform.position);
                        }
                    }
                }
            }
        }

        public void ClearSelfFromSub()
        {
            EnemyKilledSub.getSingleton().removeObserver(this);
        }

        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);

            saveDict.SetAttribute(nameof(soul_consume), soul_consume);
            saveDict.SetAttribute(nameof(soul_drop_when_kill), soul_drop_when_kill);
            // The tag passes through ParseToLudeoNull here and ParseFromLudeoNull on restore, so
            // the two calls must stay paired.
            saveDict.SetAttribute(nameof(action_name_tag), action_name_tag.ParseToLudeoNull());
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);

            saveDict.TryGetAttribute(nameof(soul_consume), out soul_consume);
            saveDict.TryGetAttribute(nameof(soul_drop_when_kill), out soul_drop_when_kill);

            saveDict.TryGetAttribute(nameof(action_name_tag), out string action_name_tag_temp);

            action_name_tag = action_name_tag_temp.ParseFromLudeoNull();
        }
    }
}
