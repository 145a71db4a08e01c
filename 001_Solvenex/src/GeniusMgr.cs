/*
 * Root of the talent trees: keeps the soul balance and the total number of upgrades across all
 * trees, both held as ObscuredInt, and drives the trees below it. LoadGeniusData and GetGeniusData
 * move the whole state to and from nested dictionaries of trees and talents. RecoverGeniusToSoul
 * prices a saved state back into souls. TakeEffect applies every visible talent to a hero,
 * RecoverSoul works out the balance left after death, and GameRoundUp unlocks the fourth tree and
 * passes the round down. recordMgr and ddSystem must be set before UpgradeLevel runs.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Sirenix.OdinInspector;
using CodeStage.AntiCheat.ObscuredTypes;

namespace Solvenex
{
    /// <summary>
    /// 天赋树根节点
    /// </summary>
    public class GeniusMgr : MonoBehaviour,Observer
    {
        private ObscuredInt level_secret;
        /// <summary>
        /// 天赋累计升级次数
        /// </summary>
        public int level
        {
            get
            {
                return level_secret;
            }
            set
            {
                level_secret = value;
            }
        }

        private ObscuredInt soul_num_secret = 0;

        /// <summary>
        /// 同步的天赋列表
        /// </summary>
        public List<Genius> sync_genius_list;

        /// <summary>
        /// 回复灵魂百分比
        /// </summary>
        [NonSerialized]
        public int recover_soul_percent = 100;

        /// <summary>
        /// 死亡后回复最低灵魂数
        /// </summary>
        [NonSerialized]
        public int recover_mini_soul=0;
        
        /// <summary>
        /// 升级所需灵魂增加比例
        /// </summary>
        public int soulOfLevelRatio = 2;

        private int soul_num {
            get
            {
                return soul_num_secret;
            }
            set
            {
                soul_num_secret = value;
            }
        }

        public int SoulNum
        {
            get
            {
                return soul_num;
            }
            set
            {
                soul_num = value;
            }
        }

        private Hero owner;

        [NonSerialized]
        public RecordMgr recordMgr;

        private DDSystem ddSystem;

        private void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            recordMgr = transform.parent.GetComponent<RecordMgr>();
            GameRoundUpSub.GetInstance().addObserver(this);
        }

        public void ReadSoulFromBagSystem()
        {
            if (owner == null)
            {
                return;
            }
            // Without a bag for this hero the current balance is kept.
            if (!ddSystem.bagMgr.IsHadBag(owner.NetId))
            {
                return;
            }
            soul_num = ddSystem.bagMgr.GetBagSystem(owner.NetId).GetSoul();
            Debug.LogWarning("ReadSoulFromBagSystem " + soul_num);
        }

        public void LoadGeniusData(object genius_list_obj)
        {
            Dictionary<string, object> geniusBaseDict = genius_list_obj as Dictionary<string, object>;
            level = Convert.ToInt32(geniusBaseDict["level"]);
            SoulNum = Convert.ToInt32(geniusBaseDict["soul"]);
            List<object> tree_list = geniusBaseDict["tree_list"] as List<object>;
            // Only the first three entries are read, and a locked tree is left as it is in the
            // scene.
            for (int i = 0; i < tree_list.Count; i++)
            {
                //只加载前三棵天赋树
                if (i >= 3)
                {
                    break;
                }
                if (Convert.ToBoolean((tree_list[i] as Dictionary<string, object>)["isUnLock"]))
                {
                    transform.GetChild(i).GetComponent<GeniusTree>().SetTreeInfo(tree_list[i]);
                }
            }
            if (recordMgr == null)
            {
                recordMgr = transform.parent.GetComponent<RecordMgr>();
            }
            if (ddSystem == null)
            {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }
            // Only the owning record reports the total level to the four treasure hunter
            // achievements.
            if (recordMgr.IsOwner())
            {
                ddSystem.achievementMgr.SaveAchievementConstInPrefs(AchievementType.Rookie_Treasure_Hunter, level);
                ddSystem.achievementMgr.SaveAchievementConstInPrefs(AchievementType.Senior_Treasure_Hunter, level);
                ddSystem.achievementMgr.SaveAchievementConstInPrefs(AchievementType.Professional_Treasure_Hunter, level);
                ddSystem.achievementMgr.SaveAchievementConstInPrefs(AchievementType.Master_Treasure_Hunter, level);
            }
        }

        public object GetGeniusData()
        {
            Dictionary<string, object> geniusBaseDict = new Dictionary<string, object>();
            // The clamps to 110 upgrades and 10000 souls change the live values as well as the
            // saved copy.
            if (level > 110)
            {
                level = 110;
            }
            if (SoulNum > 10000)
            {
                SoulNum = 10000;
            }
            geniusBaseDict.Add("level", level);
            geniusBaseDict.Add("soul", SoulNum);

            List<object> tree_list = new List<object>();
            // Every tree is written, locked ones included, so list positions match child indices
            // on load.
            for (int i = 0; i < transform.childCount; i++)
            {
                object treeInfo = transform.GetChild(i).GetComponent<GeniusTree>().GetTreeInfo();
                tree_list.Add(treeInfo);
            }
            geniusBaseDict.Add("tree_list", tree_list);
            return geniusBaseDict;
        }

        public int RecoverGeniusToSoul(object genius_list_obj)
        {
            Dictionary<string, object> geniusBaseDict = genius_list_obj as Dictionary<string, object>;
            int soul = Convert.ToInt32(geniusBaseDict["soul"]);
            List<object> tree_list = geniusBaseDict["tree_list"] as List<object>;
            for (int i = 0; i < tree_list.Count; i++)
            {
                if (Convert.ToBoolean((tree_list[i] as Dictionary<string, object>)["isUnLock"]))
                {
                    int treeSoul = transform.GetChild(i).GetComponent<GeniusTree>().RecoverGeniusToSoul(tree_list[i]);
                    soul += treeSoul;
                }
            }
            int world_level = Convert.ToInt32(geniusBaseDict["level"]);
            // Adds back the surcharge paid on each upgrade: the upgrade made at total level i cost
            // i * soulOfLevelRatio extra, so level 3 with ratio 2 adds 0 + 2 + 4 = 6.
            for (int i = 0; i < world_level; i++)
            {
                soul += i* soulOfLevelRatio;
            }
            return soul;
        }

        [OPS.Obfuscator.Attribute.DoNotRenameAttribute]
        public void TakeEffect(Hero h)
        {
            if (ddSystem==null)
            {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }
            if (recordMgr == null)
            {
                recordMgr = transform.parent.GetComponent<RecordMgr>();
            }
            owner = h;

            // Only talents whose tree and own object are both active are applied.
            for (int i = 0; i < transform.childCount; i++)
            {
                Transform tree = transform.GetChild(i);
                if (tree.gameObject.activeSelf)
                {
                    for (int j = 0; j < tree.childCount; j++)
                    {
                        Transform genius_trans = tree.GetChild(j);
                        if (genius_trans.gameObject.activeSelf)
                        {
                            Genius genius = genius_trans.GetComponent<Genius>();
                            if (genius != null)
                            {
                                genius.TakeEffect(owner);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 得到死亡回复的灵魂数
        /// </summary>
        /// <returns></returns>
        public int RecoverSoul()
        {
            // recover_soul_percent is the share of the balance taken on death, capped at 100%.
            float soulPercent = recover_soul_percent / 100f;
            if (soulPercent > 1)
            {
                soulPercent = 1;
            }
            int curSoulnum = SoulNum;
            int recover = curSoulnum;
            // A balance at or below recover_mini_soul is left as it is and returned.
            if (curSoulnum > recover_mini_soul)
            {
                int recoverSoulNum = 0;
                if (curSoulnum > 1)
                {
                     // With 50 souls, 40% and a minimum of 10, 20 souls are taken and 30 remain;
                     // at 100% all 50 would go, and the result is raised back to the minimum of
                     // 10.
                     recoverSoulNum = Mathf.FloorToInt(SoulNum * soulPercent);
                }
                else
                {
                    // A balance of 1 or less is taken in full, whatever the percentage.
                    recoverSoulNum = curSoulnum;
                }
                recover = curSoulnum - recoverSoulNum;
                if(recover< recover_mini_soul)
                {
                    recover = recover_mini_soul;
                }
                // The new balance is written back and also returned.
                SoulNum =  recover; 
            }
            return recover;
        }

        public void onNotify(ObEvent obEvent)
        {
        }
        /// <summary>
        /// 某genius升级
        /// </summary>
        /// <param name="tree_index"></param>
        /// <param name="genius_index"></param>
        public void GeniusLevelUp(int tree_index, int genius_index)
        {
            // tree_index and genius_index are child positions; no affordability check is made
            // here.
            Genius genius = transform.GetChild(tree_index).GetChild(genius_index).GetComponent<Genius>();
            genius.LevelUp();
        }

        public void UpgradeLevel()
        {
            // This total raises the price of every later upgrade through LevelUpSoul.
            level++;
            if (recordMgr.IsOwner())
            {
                ddSystem.achievementMgr.SaveAchievementConstInPrefs(AchievementType.Rookie_Treasure_Hunter, level);
                ddSystem.achievementMgr.SaveAchievementConstInPrefs(AchievementType.Senior_Treasure_Hunter, level);
                ddSystem.achievementMgr.SaveAchievementConstInPrefs(AchievementType.Professional_Treasure_Hunter, level);
                ddSystem.achievementMgr.SaveAchievementConstInPrefs(AchievementType.Master_Treasure_Hunter, level);
            }
        }
        /// <summary>
        /// 每一关可以提升的
        /// </summary>
        public void GameRoundUp()
        {
            if (recordMgr == null)
            {
                recordMgr = transform.parent.GetComponent<RecordMgr>();
            }
            //第二轮开启第四棵天赋树
            if (recordMgr.gameRound == 2)
            {
                // Round 2 unlocks the fourth tree, so the manager needs at least four child trees.
                transform.GetChild(3).gameObject.SetActive(true);
            }
            // Every tree gets the round, active or not, so the caps of locked trees are raised as
            // well.
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).GetComponent<GeniusTree>().GameRoundUp(recordMgr.gameRound);
            }
        }

        private void OnDestroy()
        {
            ClearSelfFromSub();
        }

        public void ClearSelfFromSub()
        {
            GameRoundUpSub.GetInstance().removeObserver(this);
        }
    }
}
