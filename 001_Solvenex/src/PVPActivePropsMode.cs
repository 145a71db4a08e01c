/*
 * Runs a last-hero-standing PVP mode on top of PVPMode. Setup adds item names to the potion,
 * active-prop and passive-prop filter lists, and sets the equipment chance of chests and award
 * pedestals to zero. Per-frame base logic runs only while the mode has started and not yet ended.
 * Each hero death goes to the base handler first. On the master client the living heroes are then
 * counted, and once one is left, that hero's team gets a score of 1, the score is sent to the
 * other clients, and the game ends.
 */
using UnityEngine;

namespace Solvenex
{
    public class PVPActivePropsMode : PVPMode
    {
        protected override void Start()
        {
            base.Start();
        }

        protected override void InitModePara()
        {
            base.InitModePara();
        }

        /// <summary>
        /// The base drop setup runs first, so these names are added after whatever the base lists
        /// already hold.
        /// </summary>
        protected override void InitDropSys() {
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
            potionFilter.Add("Potion of Ice Magic");
            potionFilter.Add("Potion of Impoverishment");
            potionFilter.Add("Potion_of_Impoverishment strong");
            potionFilter.Add("Prosperous Gathering Potion");

            activePropsFilter.Add("LostPendent");
            activePropsFilter.Add("ScareCrowDoll");
            activePropsFilter.Add("Weird Blood");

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
        }

        /// <summary>
        /// Runs after the base weighting for each treasure object. A chest gets its equipment drop
        /// chance set to 0; failing that, an award pedestal gets its equipment weight set to 0. An
        /// object with neither component is left as the base made it.
        /// </summary>
        protected override void IncreaseTreasureWeight(GameObject obj) {
            base.IncreaseTreasureWeight(obj);
            if (obj.GetComponent<Chest>()) {
                obj.GetComponent<Chest>().drop_equip_prob = 0;
            }
            else if (obj.GetComponent<PedestalForAward>()) {
                obj.GetComponent<PedestalForAward>().equip_weight = 0;
            }
        }

        protected override void Update()
        {
            // Before the mode starts and after it ends, the base update is skipped entirely.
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

        protected override bool HeroBeKiller(CharacterDeadInfo dead_info)
        {
            if (!base.HeroBeKiller(dead_info)) {
                return false;
            }
            // Only the master decides the winner; other clients return false here after the base
            // handling has already run for them.
            if (!Photon.Pun.PhotonNetwork.IsMasterClient) {
                return false;
            }
            int count = 0;
            foreach (Hero h in ddSystem.heros) {
                if (!h.IsDie) {
                    count++;
                }
            }
            // With four heroes and three dead the count is 1, and the match closes. A count of 0
            // or of two or more ends nothing here.
            if (count == 1) {
                foreach (Hero h in ddSystem.heros) {
                    if (!h.IsDie) {
                        SetTeamScore(h.MyTeamType, 1);
                        // The score is set locally first and then sent only to the other clients,
                        // so the master does not apply it twice.
                        ddSystem.photonView.RPC("RpcPVPSetTeamScore", Photon.Pun.RpcTarget.Others, (int)h.MyTeamType, 1);
                        break;
                    }
                }
                GameOver();
            }
            return true;
        }

        protected override void GameOver()
        {
            base.GameOver();
        }
    }
}
