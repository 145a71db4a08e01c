/*
 * Runs a last-hero-standing PVP round on top of PVPMode. InitDropSys adds fixed item names to the
 * inherited potion, active-prop, passive-prop and weapon filter lists after the base setup has
 * run. The other overrides only forward to the base class. HeroBeKiller lets the base class handle
 * each death first. Then, on the master client alone, it counts living heroes; when exactly one
 * remains, that hero's team gets a score of 1 locally and on every client through an RPC, and the
 * round ends with GameOver.
 */
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

namespace Solvenex
{
    public class PVPSurvivalMode : PVPMode
    {
        public enum SurvivalType { Monster, CreateTrap }

        // Use this for initialization
        protected override void Start()
        {
            base.Start();
        }

        protected override void InitModePara()
        {
            base.InitModePara();
        }

        protected override void InitDropSys()
        {
            // Called first, so the names below are added on top of whatever the base setup left in
            // the four lists.
            base.InitDropSys();
            
            // PVPWealthyMode fills the same four lists with a largely identical set of names, so
            // an edit meant for both modes has to be made in both files.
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
            potionFilter.Add("Potion of Ice Magic");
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
            passivePropsFilter.Add("Magic Scabbard of Electric");
            passivePropsFilter.Add("Magic Scabbard of Fire");
            passivePropsFilter.Add("Magic Scabbard of Ice");
            passivePropsFilter.Add("Magic Scabbard of Poison");
            passivePropsFilter.Add("Proof of the Hero");
            passivePropsFilter.Add("SoulsGem");
            passivePropsFilter.Add("Demonic Pact");



            // This weapon list includes the Greed family (Staff of Greed, Spear of Greed, Sword of
            // Greed and the rest), which PVPWealthyMode leaves out.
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

        // Update is called once per frame
        protected override void Update()
        {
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

        /// <summary>
        /// Returns true only when the base class accepted the death and this is the master client.
        /// Other clients always get false, and the win check runs on the master alone.
        /// </summary>
        protected override bool HeroBeKiller(CharacterDeadInfo dead_info)
        {
            if (!base.HeroBeKiller(dead_info))
            {
                return false;
            }

            // Keeping the result on the master means the score and GameOver are issued once, not
            // once per client's copy of the hero list.
            if (!PhotonNetwork.IsMasterClient)
            {
                return false;
            }


            // Counts heroes whose IsDie is false; the count only drops if the killed hero already
            // reads as dead here. Example: four heroes, two dead earlier and a third just killed,
            // gives 1.
            int arive_hero = 0;
            foreach (var hero in ddSystem.heros)
            {
                if (!hero.IsDie)
                {
                    arive_hero++;
                }
            }


            // Only exactly one survivor ends the round. If no hero is left alive, the count is 0
            // and neither a score nor GameOver is issued.
            if (arive_hero == 1)
            {
                foreach (var hero in ddSystem.heros)
                {
                    if (!hero.IsDie)
                    {
                        SetTeamScore(hero.MyTeamType, 1);
                        // The master sets its own copy directly and broadcasts the same team and
                        // value. AllViaServer routes the RPC through the server to every client,
                        // the master included.
                        ddSystem.photonView.RPC("RpcPVPSetTeamScore", RpcTarget.AllViaServer, (int)hero.MyTeamType, 1);
                        // Only one hero is alive at this point, so the loop stops at the first
                        // match.
                        break;
                    }
                }

                // Runs after the score has been set locally and the RPC has been sent.
                GameOver();
            }

            return true;
        }
    }

}
