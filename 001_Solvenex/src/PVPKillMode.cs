/*
 * Runs a PVP mode scored by kills, in which heroes start with 70 to 120 HP. Each death that passes
 * the base handler raises the killer's team score by one and broadcasts it to every client. While
 * the match is running, a coroutine takes the dead hero out of play, clears its bag, resets its
 * equipment and revives it at a reborn position after ReviveTime. AddKillerNum applies a score,
 * ends the game at max_kill_num and updates the killer's kill display.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class PVPKillMode : PVPMode
    {
        public int max_kill_num = 4;
        protected override void Start()
        {
            base.Start();
            initMinHp = 70;
            initMaxHp = 120;
        }

        protected override void InitModePara()
        {
            base.InitModePara();
        }

        protected override void InitDropSys()
        {
            base.InitDropSys();
            potionFilter.Add("Blind Potion");

            activePropsFilter.Add("LostPendent");

            passivePropsFilter.Add("Luxury Backpack");
        }

        protected override void Update()
        {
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
            if (!base.HeroBeKiller(dead_info)) {
                return false;
            }
            Hero hero = dead_info.theDead.GetComponent<Hero>();
            if (dead_info.killer != null) {
                Hero killer = dead_info.killer.GetComponent<Hero>();
                // The new score is the team's current score plus one, so a team on 3 moves to 4,
                // which reaches the default limit of 4.
                SetTeamScore(killer.MyTeamType, GetTeamScore(killer.MyTeamType) + 1);
                ddSystem.photonView.RPC("RpcPVPKiller_AddKillerNum", Photon.Pun.RpcTarget.All, killer.MyTeamType, dead_info.killer.name, GetTeamScore(killer.MyTeamType));
            }
            
            // A death after the match has ended starts no revive coroutine.
            if (!isEndMode) {
                StartCoroutine(HeroDeadAndRebornTimer(hero));
            }
            return true;
        }

        private System.Collections.IEnumerator HeroDeadAndRebornTimer(Hero hero)
        {
            hero.StartCanNotBeAttacked(true);
            hero.IgnoreInput(true);
            // The 1.7 s wait passes before the hero is moved away to (100, 100) and reset to idle.
            yield return new WaitForSeconds(1.7f);
            hero.transform.localPosition = new Vector3(100, 100, 0);
            yield return new WaitForEndOfFrame();
            hero.ToIdleState();
            ddSystem.bagMgr.ClearBagListPartyMode(hero);
            hero.PVPModeRebornChangeEquip();

            yield return new WaitForSeconds(ReviveTime());
            // SetPlayerRebornPosition returns the spot it used, and that spot is taken out of
            // usingPlayerPosition at the end of this coroutine.
            Vector3 localPos = positionDataMgr.SetPlayerRebornPosition(hero);
            if (hero.IsOwner)
            {
                hero.ShowReviveEffect(true);
                hero.RebornPVP(hero.Attribute.HP);
                yield return new WaitForSeconds(2f);
                hero.ShowReviveEffect(false);
            }

            hero.StartCanNotBeAttacked(true);
            hero.IgnoreInput(false);
            positionDataMgr.usingPlayerPosition.Remove(localPos);
        }
        public void AddKillerNum(Creature.TeamType team_type, string killer_name, int score)
        {
            SetTeamScore(team_type, score);
            // A score at or above max_kill_num ends the game; the kill display is still updated
            // afterwards.
            if (score >= max_kill_num) {
                GameOver();
            }
            UIMgr.Instance.gameUI.GetCharacterStatus(killer_name).transform.GetComponentInChildren<UI_PVPKillerInfo>().AddKillNum(score);
        }
    }
}
