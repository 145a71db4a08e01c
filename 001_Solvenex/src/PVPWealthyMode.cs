/*
 * Runs a money-focused PVP round on top of PVPMode. Start turns off monster creation and sets
 * initMinHp and initMaxHp, and InitDropSys fills the inherited item filter lists. While the mode
 * is started and not ended, Update drives BornGodOfWealthy. On the master client, that method
 * counts down a timer and, every 25 to 29 seconds, spawns a wave of godOfWealthyPrefab copies at
 * jittered treasure positions, each with a seeded random duration. HeroBeKiller ends the round
 * when one hero is left; otherwise the dead hero loses half its money, which is dropped as coins.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

namespace Solvenex
{
    public class PVPWealthyMode : PVPMode
    {
        /// <summary>
        /// Only the prefab's name is used; the spawn goes through
        /// PunGameLobbyCtrl.InstantiateMasterObject by name.
        /// </summary>
        public GameObject godOfWealthyPrefab;
        /// <summary>
        /// Seconds left until the next spawn wave. Starting at 0 means the first wave comes on the
        /// first master-client Update after the mode starts.
        /// </summary>
        private float bornGodOfWealthyTimer = 0;

        // Use this for initialization
        protected override void Start()
        {
            base.Start();


            // Set after base.Start, so these replace any values the base assigned there. Monsters
            // are off, and initMinHp and initMaxHp become 30 and 80.
            isCanCreateMonster = false;
            initMinHp = 30;
            initMaxHp = 80;
        }
        protected override void InitModePara()
        {
            base.InitModePara();

        }

        protected override void InitDropSys()
        {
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



            // Weird Blood is the one active prop that PVPSurvivalMode does not also add.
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


            // Unlike PVPSurvivalMode, none of the Greed weapons are added to this list.
            weaponFilter.Add("Magical Branch");
            weaponFilter.Add("King's Scepter");
            weaponFilter.Add("Prayer");
            weaponFilter.Add("Holy Scepterter");
            weaponFilter.Add("Staff of Gravity");

            weaponFilter.Add("Soul Texture Staff");
            weaponFilter.Add("Green Charger");
            weaponFilter.Add("Soul Texture Spear");
            weaponFilter.Add("Bamboo fintlock");
            weaponFilter.Add("Flintlock of Gravity");
            weaponFilter.Add("Soul Texture Flintlock");
            weaponFilter.Add("Green Killers");
            weaponFilter.Add("Goblin Axes");
            weaponFilter.Add("Soul Texture Stings");
            weaponFilter.Add("Green Shooter");
            weaponFilter.Add("Goblin Bow");
            weaponFilter.Add("Bow of Gravity");
            weaponFilter.Add("Soul Texture Bow");
            weaponFilter.Add("Goblin Rogue Dagger");
            weaponFilter.Add("Bramble Sword");
            weaponFilter.Add("Soul Texture Sword");
            weaponFilter.Add("Soul Reaper");
            weaponFilter.Add("Soul Texture Blade");
        }

        // Update is called once per frame
        protected override void Update()
        {
            // Unlike PVPSurvivalMode, base.Update is also skipped before the mode starts and after
            // it ends, so base per-frame logic pauses along with the spawner.
            if (!isStartMode)
            {
                return;
            }

            if (isEndMode)
            {
                return;
            }

            base.Update();
            BornGodOfWealthy();
        }

        public override void StartGameMode()
        {
            base.StartGameMode();
        }

        protected override void GameOver()
        {
            base.GameOver();
        }

        private void BornGodOfWealthy()
        {
            // Spawning is master-only; other clients never touch the timer.
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }


            // The timer counts down by frame time and is reset before the spawn attempt. A failed
            // position lookup therefore still waits a full interval before the next try.
            bornGodOfWealthyTimer -= Time.deltaTime;
            if (bornGodOfWealthyTimer > 0)
            {
                return;
            }
            // Integer Range excludes its upper bound, giving 25 to 29 whole seconds.
            bornGodOfWealthyTimer = Random.Range(25, 30);

            // Integer Range excludes the maximum. With player_num 4 this gives 2 or 3; with
            // player_num 2 both bounds are equal and Unity returns 2.
            int creatureCount = Random.Range(2, GameSettingMgr.singleton.player_num);
            List<Vector3> treasurePos = positionDataMgr.GetPositonGeneral(creatureCount, PVP_PositionDataMgr.PVPPositionType.Treasure);
            if (null == treasurePos)
            {
                Debug.LogError("treasure pos is empty");
                return;
            }

            // Each position moves by up to one unit on x and y, so spawns do not sit exactly on
            // the stored points.
            for (int i = 0; i < treasurePos.Count; i++)
            {
                Vector3 pos = treasurePos[i];
                pos.x += Random.Range(-1f, 1f);
                pos.y += Random.Range(-1f, 1f);
                treasurePos[i] = pos;
            }


            // An empty list returns here, before the spawn loop indexes into it.
            if (0 == treasurePos.Count)
            {
                return;
            }

            // This loops to creatureCount rather than to treasurePos.Count, so it relies on the position
            // list holding at least creatureCount entries.
            for (int i = 0; i < creatureCount; i++)
            {
                // A fresh seed for each spawn. Int32.MaxValue is the exclusive upper bound, so it
                // is never drawn.
                int seed = UnityEngine.Random.Range(System.Int32.MinValue, System.Int32.MaxValue);
                // Called as a plain method, so it runs on the master only; the spawned object
                // comes from InstantiateMasterObject.
                RpcBornGodOfWealthy(treasurePos[i], seed);
            }


        }

        /// <summary>
        /// Seeds Unity's global Random with the given seed just for this spawn, so the duration
        /// depends only on the seed. It then puts the previous generator state back, so other code
        /// using Random continues its own sequence.
        /// </summary>
        public void RpcBornGodOfWealthy(Vector3 pos, int seed)
        {
            var random_state = Random.state;
            Random.InitState(seed);

            GameObject godOfWealthy = PunGameLobbyCtrl.InstantiateMasterObject(godOfWealthyPrefab.name, pos, Quaternion.identity);
            // Integer range of 10 to 29, stored on the spawned object's PVP_GodOFWealthyCtrl.
            int duration = Random.Range(10, 30);
            godOfWealthy.GetComponent<PVP_GodOFWealthyCtrl>().duration = duration;

            Random.state = random_state;
        }

        /// <summary>
        /// Uses the same win rule as PVPSurvivalMode, plus a money penalty when the round goes on.
        /// Returns true only on the master client, after the base class accepted the death.
        /// </summary>
        protected override bool HeroBeKiller(CharacterDeadInfo dead_info)
        {
            if (!base.HeroBeKiller(dead_info))
            {
                return false;
            }

            if (!PhotonNetwork.IsMasterClient)
            {
                return false;
            }

            // Despite its name, this is the Hero on the dead character (theDead), and it is that
            // hero's bag that is halved below.
            Hero killerHero = dead_info.theDead.GetComponent<Hero>();

            int arive_hero = 0;
            foreach (var hero in ddSystem.heros)
            {
                if (!hero.IsDie)
                {
                    arive_hero++;
                }
            }


            // Exactly one living hero ends the round with a score of 1 for its team. Any other
            // count, including 0, takes the money branch.
            if (arive_hero == 1)
            {
                foreach (var hero in ddSystem.heros)
                {
                    if (!hero.IsDie)
                    {
                        SetTeamScore(hero.MyTeamType, 1);
                        ddSystem.photonView.RPC("RpcPVPSetTeamScore", RpcTarget.AllViaServer, (int)hero.MyTeamType, 1);
                        break;
                    }
                }

                GameOver();
            }
            else
            {
                BagSystem killerBag = ddSystem.bagMgr.GetBagSystem(killerHero.NetId);
                // Half the money, rounded down. With 7, 3 is removed and 3 coins drop, leaving 4;
                // with 1, nothing is removed or dropped.
                int deadMoney = Mathf.FloorToInt(killerBag.GetMoney() / 2);

                // The amount is taken from the bag through the server-side add with a negative
                // value, before the matching coins are spawned.
                killerBag.AddMoneyOnServer(-deadMoney);
                //drop coin
                for (int i = 0; i < deadMoney; i++)
                {
                    // One coin per unit of money, all at the dead character's localPosition, so
                    // the dropped total matches what was removed.
                    ddSystem.itemDropSys.coin_dropSys.GetCoin(dead_info.theDead.localPosition);
                }
            }


            return true;
        }

    }

}
