/*
 * A PVP mode in which every hero gets the same special status for the round, such as giant, dwarf,
 * werewolf or demon. The master client draws the status in InitModePara and broadcasts it by RPC
 * to all clients; SetStatusType stores it and turns off treasure creation for Wolf and Demon.
 * EnterSceneInitMode starts a coroutine that waits until the hero list matches the configured
 * player number and initial equipment is done. That coroutine then applies the stored status to
 * each hero through SetStatus. InitDropSys appends potion, prop and weapon names to the inherited
 * filters, and HeroBeKiller ends the round when one hero remains.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

namespace Solvenex
{
    public class PVPSpecialStatusMode : PVPMode
    {
        /// <summary>
        /// The order of the values matters. InitModePara draws from the integer range Giant up to
        /// None (exclusive), so None must stay last as the upper bound.
        /// </summary>
        public enum StatusType
        {
            Giant,              // 巨人 
            Dwarf,              // 侏儒
            Disorientation,     // 迷失
            Wolf,               // 狼人
            Demon,              // 大魔王
            None,               // 非特殊状态
        }

        /// <summary>
        /// Stored on each client and read by SetStatus when it applies the status. The stage
        /// controller also reads it through GetStatusType to offset head tips for Wolf.
        /// </summary>
        private StatusType statusType;

        protected override void Start()
        {
            base.Start();
        }

        protected override void InitModePara()
        {
            base.InitModePara();

            if (PhotonNetwork.IsMasterClient)
            {
                // Random.Range(0, 5) with ints returns 0 to 4, so None is never drawn.
                // Disorientation (2) is redrawn until another value comes up, which leaves Giant,
                // Dwarf, Wolf or Demon.
                int t = Random.Range((int)StatusType.Giant, (int)StatusType.None);

                while (t == (int)StatusType.Disorientation)
                {
                    t = Random.Range((int)StatusType.Giant, (int)StatusType.None);
                }

                // RpcTarget.All includes the sender, so the master receives the status the same
                // way as the other clients.
                ddSystem.photonView.RPC("RpcPVPSpecialSetStatusType", RpcTarget.All, t);
            }
        }

        public override void EnterSceneInitMode()
        {
            base.EnterSceneInitMode();

            // The status is applied from a coroutine because heroes and their equipment may not
            // exist yet when the scene is entered.
            StartCoroutine(CheckAllPlayerIsReady());
        }

        public override void StartGameMode()
        {
            base.StartGameMode();
        }

        protected override void GameOver()
        {
            base.GameOver();
        }

        /// <summary>
        /// Sets the status and disables treasure creation for Wolf and Demon. Neither overload sets
        /// isCanCreateTreasure back to true for other statuses.
        /// </summary>
        public void SetStatusType(StatusType status)
        {
            statusType = status;
            if (status == StatusType.Wolf || status == StatusType.Demon)
            {
                isCanCreateTreasure = false;
            }
        }

        /// <summary>
        /// Integer form of the setter above. The int is cast without a range check, so a value
        /// outside the enum matches no case in SetStatus and changes nothing on the heroes.
        /// </summary>
        public void SetStatusType(int status)
        {
            statusType = (StatusType)status;
            if(statusType == StatusType.Wolf || statusType == StatusType.Demon)
            {
                isCanCreateTreasure = false;
            }
        }

        public StatusType GetStatusType()
        {
            return statusType;
        }

        protected override void InitDropSys()
        {
            // The base setup runs first, and the names below are appended to its lists.
            base.InitDropSys();
            // potion filter
            potionFilter.Add("Blind Potion");
            potionFilter.Add("Potion_of_Life weak");
            potionFilter.Add("Potion of Life");
            potionFilter.Add("Potion of Life Strong");
            potionFilter.Add("Fragile Potion Weak");
            potionFilter.Add("Fragile Potion");
            potionFilter.Add("Fragile Potion Strong");
            potionFilter.Add("Sturdy Potion Weak");
            potionFilter.Add("Sturdy_Potion");
            potionFilter.Add("Sturdy Potion Strong");
            potionFilter.Add("Rum");
            potionFilter.Add("Ferity Potion");
            potionFilter.Add("Dwarf Potion");
            potionFilter.Add("Giant Potion");
            potionFilter.Add("Potion of Disorientation");
            potionFilter.Add("Strength Potion Weak");
            potionFilter.Add("Strength_Potion");
            potionFilter.Add("Strength Potion Strong");
            potionFilter.Add("Weaken Potion weak");
            potionFilter.Add("Weaken Potion");
            potionFilter.Add("Weaken Potion strong");
            potionFilter.Add("Potion of Soul");
            potionFilter.Add("Hair_dye_Potion");
            potionFilter.Add("Potion of Ice Magic");
            potionFilter.Add("Potion of Impoverishment");
            potionFilter.Add("Potion_of_Impoverishment strong");
            potionFilter.Add("Prosperous Gathering Potion");
            // active props filter
            activePropsFilter.Add("LostPendent");
            activePropsFilter.Add("ScareCrowDoll");
            activePropsFilter.Add("Weird Blood");
            // passive props filter
            passivePropsFilter.Add("Luxury Backpack");
            passivePropsFilter.Add("Discount Card");
            passivePropsFilter.Add("Potion Probe");
            passivePropsFilter.Add("Shield Armlet");
            passivePropsFilter.Add("Source Of Flame");
            passivePropsFilter.Add("Source Of Freezing");
            passivePropsFilter.Add("Source Of Poisoned");
            passivePropsFilter.Add("Thief's Ring");
            passivePropsFilter.Add("Wooden Crown");
            passivePropsFilter.Add("Blood Collection Bottle");
            passivePropsFilter.Add("Dagger of Assassin");
            passivePropsFilter.Add("Dragon Claw");
            passivePropsFilter.Add("Four Leaf Clover");
            passivePropsFilter.Add("Piggy Bank");
            passivePropsFilter.Add("Soul Collection Bottle");
            passivePropsFilter.Add("Chain of Spirit");
            passivePropsFilter.Add("Emergency Kit");
            passivePropsFilter.Add("Magic Scabbard of Electric");
            passivePropsFilter.Add("Magic Scabbard of Fire");
            passivePropsFilter.Add("Magic Scabbard of Ice");
            passivePropsFilter.Add("Magic Scabbard of Poison");
            passivePropsFilter.Add("Proof of the Hero");
            passivePropsFilter.Add("SoulsGem");
            passivePropsFilter.Add("Demonic Pact");

            // weapon filter
            weaponFilter.Add("Magical Branch");
            weaponFilter.Add("King's Scepter");
            weaponFilter.Add("Prayer");
            weaponFilter.Add("Staff of Greed");
            weaponFilter.Add("Holy Scepterter");
            weaponFilter.Add("Staff of Gravity");
            weaponFilter.Add("Soul Texture Staff");
            weaponFilter.Add("Werewolf's Head");
            weaponFilter.Add("Green Charger");
            weaponFilter.Add("Spear of Greed");
            weaponFilter.Add("Soul Texture Spear");
            weaponFilter.Add("Bamboo fintlock");
            weaponFilter.Add("Flintlock of Greed");
            weaponFilter.Add("Flintlock of Gravity");
            weaponFilter.Add("Soul Texture Flintlock");
            weaponFilter.Add("Green Killers");
            weaponFilter.Add("Goblin Axes");
            weaponFilter.Add("Daggers of Greed");
            weaponFilter.Add("Soul Texture Stings");
            weaponFilter.Add("Green Shooter");
            weaponFilter.Add("Goblin Bow");
            weaponFilter.Add("Bow of Greed");
            weaponFilter.Add("Bow of Gravity");
            weaponFilter.Add("Soul Texture Bow");
            weaponFilter.Add("Goblin Rogue Dagger");
            weaponFilter.Add("Sword of Greed");
            weaponFilter.Add("Bramble Sword");
            weaponFilter.Add("Soul Texture Sword");
            weaponFilter.Add("Broadsword of Greed");
            weaponFilter.Add("Soul Reaper");
            weaponFilter.Add("Soul Texture Blade");
        }


        private IEnumerator CheckAllPlayerIsReady()
        {
            // Polls once per frame until the hero list size equals the configured player number.
            // If the count never matches, the coroutine keeps waiting.
            while (ddSystem.heros.Count != GameSettingMgr.singleton.player_num)
            {
                yield return new WaitForEndOfFrame();
            }

            while(true)
            {
                // Then waits until the mode reports initial equipment as handed out, so the status
                // is applied after equipment setup rather than before it.
                if(IsGetEquipOver())
                {
                    break;
                }
                yield return new WaitForEndOfFrame();
            }

            // Runs on every client, and each client applies the status to all heroes locally.
            foreach(Hero h in ddSystem.heros)
            {
                SetStatus(h);
            }
        }

        private void SetStatus(Hero h)
        {
            // For Giant and Dwarf, x and y are set to the new size and x is then multiplied by
            // getDir() to keep the facing sign. For example, a direction of -1 gives x = -1.3 for
            // Giant. The factor changes multiply whatever values the hero already has.
            switch(statusType)
            {
                case StatusType.Giant:
                    Vector3 hSca = h.transform.localScale;
                    hSca.x = hSca.y = 1.3f;
                    hSca.x *= h.getDir();
                    h.transform.localScale = hSca;

                    // Movement speed factor is lowered by 0.2 and animation speed is multiplied by
                    // 0.8. The damage and hard-value factors are then scaled, with
                    // attack_hardValue_factor tripled.
                    h.moveSpeed_factor += -0.2f;
                    h.multiplyAnimSpeedFactor(0.8f);
                    h.damage_factor *= 0.8f;
                    h.beAttacked_hardValue_factor *= 1.2f;
                    h.fellDown_hardValue_factor *= 0.8f;
                    h.attack_damage_factor *= 1.2f;
                    h.attack_hardValue_factor *= 3f;   


                    break;

                // Dwarf uses a 0.84 scale and a 1.2 animation multiplier, and leaves the movement
                // speed factor unchanged.
                case StatusType.Dwarf:
                    Vector3 hSca2 = h.transform.localScale;
                    hSca2.x = hSca2.y = 0.84f;
                    hSca2.x *= h.getDir();
                    h.transform.localScale = hSca2;

                    h.multiplyAnimSpeedFactor(1.2f);
                    h.damage_factor *= 1.2f;
                    h.beAttacked_hardValue_factor *= 0.8f;
                    h.fellDown_hardValue_factor *= 1.2f;
                    h.attack_damage_factor *= 0.8f;
                    h.attack_hardValue_factor *= 0.7f;
                    

                    break;

                // The transformation may not be complete right after becomeWerewolf, so the
                // duration is set from a coroutine that waits for it.
                case StatusType.Wolf:
                    h.becomeWerewolf();
                    StartCoroutine(DelaySetWolfDuration(h));
                    break;

                case StatusType.Disorientation:
                    // Only the owning client applies the Confused debuff, with int.MaxValue among
                    // its arguments. The hero_disorientation flag is set on every client.
                    if(h.IsOwner)
                    {
                        h.GetDebuff(Debuff.DebuffType.Confused, 0, int.MaxValue, 1.0f);
                    }
                    
                    h.hero_disorientation = true;
                    break;

                case StatusType.Demon:
                    h.becomeDemon(100);

                    break;
            }
        }

        /// <summary>
        /// Polls each frame until isBecomeWolf reports true, then sets the werewolf duration to
        /// 100000. If the hero never transforms, the coroutine keeps waiting.
        /// </summary>
        private IEnumerator DelaySetWolfDuration(Hero h)
        {
            while (!h.isBecomeWolf())
            {
                yield return new WaitForEndOfFrame();
            }
            h.SetWereWolfDuration(100000);
        }

        protected override bool HeroBeKiller(CharacterDeadInfo dead_info)
        {
            // 计算是否游戏结束
            if (!base.HeroBeKiller(dead_info))
            {
                // If the base returns false, the survivor check is skipped.
                return false;
            }

            if (!PhotonNetwork.IsMasterClient)
            {
                // Only the master counts survivors and awards the score; other clients return
                // false.
                return false;
            }

            // With three heroes and two dead, alive_count is 1 and the round ends.
            int alive_count = 0;
            foreach (Hero h in ddSystem.heros)
            {
                if (!h.IsDie)
                {
                    ++alive_count;
                }
            }


            if (alive_count == 1)
            {
                foreach (Hero h in ddSystem.heros)
                {
                    if (!h.IsDie)
                    {
                        // The score is set locally and then sent to the other clients by RPC. Only
                        // the first survivor's team scores.
                        SetTeamScore(h.MyTeamType, 1);
                        ddSystem.photonView.RPC("RpcPVPSetTeamScore", RpcTarget.Others, (int)h.MyTeamType, 1);
                        break;
                    }
                }
                GameOver();
            }
            // Returns true whenever the base accepted the kill, whether or not the round ended.
            return true;
        }
    }
}
