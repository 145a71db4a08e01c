/*
 * Holds reward data set in the Inspector: reward entries, per-award reward ID lists and a fallback
 * reward. Awake publishes the scene's instance through a static property. The only stored state is
 * the fallback-reward cooldown, kept in PlayerPrefs under "GetDafaultRewardTime" as a date string
 * and read back by IsHadDefaultReward.
 */
namespace Solvenex
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using UnityEngine;

    public class DailyTaskRewardsMgr : MonoBehaviour
    {
        //UI 
        public List<RewardInfo> rewardsList;
        public List<Daily_Award_RewardIDList> dailyAwardRewardsIDList;
        public int TotalRewardsCount { get; protected set; }
        public List<int> UnlockRewardsList { get; protected set; }

        //有獎勵的數量
        public int DailyAwardCount { get; protected set; }
        public List<int> UnlockAwardsList { get; protected set; }

        //Class
        private DDSystem ddSystem;

        //最低保障獎勵
        public RewardInfo defaultReward;

        //Static
        public static DailyTaskRewardsMgr Instance { get; protected set; }

        private void Awake()
        {
            // Whichever instance runs Awake last becomes Instance.
            Instance = this;
            // Needs a GameObject named "system" that carries DDSystem; without it GetComponent is
            // called on null and throws.
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        }

        public void LoadData()
        {

        }

        public void UnlockRewardCount(int count)
        {
            this.DailyAwardCount = count;
        }

        public List<RewardInfo> TryGetReward()
        {
            return new List<RewardInfo>();
        }

        public bool IsHadDefaultReward()
        {
            // With no saved key, the 1970 default makes the gap thousands of days, so the result
            // is false.
            DateTime recordDateTime = DateTime.Parse(PlayerPrefs.GetString("GetDafaultRewardTime", "1970/1/1"));
            // TimeSpan.Days truncates: saved at midnight and checked 2 days 23 hours later gives
            // 2, still true; 3 days 1 hour later gives 3, so false.
            if ((DateTime.Now - recordDateTime).Days < 3) { return true; }
            return false;
        }

        private void SetGetDafaultRewardTime()
        {
            DateTime today = DateTime.Now;
            // ToShortDateString drops the time of day, so the cooldown counts from midnight of the
            // day it was saved.
            string getDafaultRewardTime = today.ToShortDateString().ToString();
            PlayerPrefs.SetString("GetDafaultRewardTime", getDafaultRewardTime);
        }

        public enum DailyTaskRewardType
        {
            HairCut,
            Eyes,
            FaceFeature,
            Weapon,
            Armor,
            Coin
        }

        /// <summary>
        /// Serializable so Unity can show and save these lists in the Inspector.
        /// </summary>
        [Serializable]
        public struct Daily_Award_RewardIDList
        {
            public List<int> rewardIdList;
        }

        [Serializable]
        public struct RewardInfo {
            public int rewardID;
            public Sprite icon;
            public string item_name;
            public DailyTaskRewardType rewardType;
            public Sex sex;
            public DictionaryOfGameLanguageAndString description;
        }
    }
}
