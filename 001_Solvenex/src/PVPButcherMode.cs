/*
 * Runs a last-hero-standing PVP mode in which heroes start with an HP range of 70 to 120. Its drop
 * setup fills the potion, active-prop and passive-prop filters, and also a weapon filter.
 * Per-frame base logic runs only between the start and the end of the mode. When a hero dies, the
 * base handler runs first. The master client then counts living heroes and, once one remains,
 * gives that hero's team a score of 1, locally and on the other clients, before ending the game.
 */
using UnityEngine;

namespace Solvenex
{
    public class PVPButcherMode : PVPMode
    {
        protected override void Start()
        {
            base.Start();
            // The HP bounds are assigned after base.Start returns, so for this mode they replace
            // any values set during it.
            initMinHp = 70;
            initMaxHp = 120;
        }

        protected override void InitModePara()
        {
            base.InitModePara();
        }

        protected override void InitDropSys() {
            // Base setup runs first and these names are appended. Compared with the active-props
            // mode, this list leaves out the ice magic potion, Weird Blood and the four magic
            // scabbards.
            base.InitDropSys();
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
            potionFilter.Add("Strength Potion Weak");
            potionFilter.Add("Strength_Potion");
            potionFilter.Add("Strength Potion Strong");
            potionFilter.Add("Weaken Potion weak");
            potionFilter.Add("Weaken Potion");
            potionFilter.Add("Weaken Potion strong");
            potionFilter.Add("Potion of Soul");
            potionFilter.Add("Hair_dye_Potion");
            potionFilter.Add("Potion of Impoverishment");
            potionFilter.Add("Potion_of_Impoverishment strong");
            potionFilter.Add("Prosperous Gathering Potion");

            activePropsFilter.Add("LostPendent");
            activePropsFilter.Add("ScareCrowDoll");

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
            passivePropsFilter.Add("Proof of the Hero");
            passivePropsFilter.Add("SoulsGem");
            passivePropsFilter.Add("Demonic Pact");

            // This is the only mode among these that fills weaponFilter; it adds thirty weapon
            // names.
            weaponFilter.Add("Magical Branch");
            weaponFilter.Add("King's Scepter");
            weaponFilter.Add("Prayer");
            weaponFilter.Add("Staff of Greed");
            weaponFilter.Add("Holy Scepterter");
            weaponFilter.Add("Staff of Gravity");
            weaponFilter.Add("Soul Texture Staff");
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

        protected override void Update()
        {
            // Skips all base per-frame work before the mode starts and after it has ended.
            if (!isStartMode)
            {
                return;
            }
            if (isEndMode)
            {
                return;
            }
            base.Update();
        }

        public override void StartGameMode()
        {
            base.StartGameMode();
        }

        protected override void GameOver()
        {
            base.GameOver();
        }

        protected override bool HeroBeKiller(CharacterDeadInfo dead_info)
        {
            // A false result from the base handler stops processing here and is passed back
            // unchanged.
            if (!base.HeroBeKiller(dead_info)) {
                return false;
            }
            // Non-master clients stop after the base handling, so only the master counts survivors
            // and may end the match.
            if (!Photon.Pun.PhotonNetwork.IsMasterClient) {
                return false;
            }
            int count = 0;
            foreach (Hero h in ddSystem.heros) {
                if (!h.IsDie) {
                    count++;
                }
            }
            // Logs the survivor count as a warning on every death the master handles.
            Debug.LogWarning(count);
            // With four heroes and three dead the count is 1, so the survivor's team scores and
            // the game ends. A count of 0, or of 2 or more, leaves the match running.
            if (count == 1)
            {
                foreach (Hero h in ddSystem.heros) {
                    if (!h.IsDie) {
                        SetTeamScore(h.MyTeamType, 1);
                        // The RPC goes to the other clients only, since the master already set the
                        // score on the line before.
                        ddSystem.photonView.RPC("RpcPVPSetTeamScore", Photon.Pun.RpcTarget.Others, (int)h.MyTeamType, 1);
                        break;
                    }
                }
                // GameOver runs after the score is set and sent, so the winning score is in place
                // when the game ends.
                GameOver();
            }
            return true;
        }
    }
}
