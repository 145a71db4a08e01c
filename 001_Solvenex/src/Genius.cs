/*
 * Base behaviour for one talent node: its level and cap, its localized name and intro, its soul
 * cost per level, and the parent links that decide when it may be shown. Each node sits under a
 * tree object whose parent holds the GeniusMgr. The manager owns the soul balance and the count of
 * all upgrades, and members find it lazily because they can run before Start. Levels are saved and
 * restored as small dictionaries with index, level and maxLevel keys. Subclasses override
 * TakeEffect, Intro and GameRoundUp to apply their own effects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

namespace Solvenex
{
    /// <summary>
    /// 天赋节点
	/// 天赋的效果在子类里实现
	/// 这个脚本仅仅是天赋基类
    /// </summary>
    public class Genius:MonoBehaviour
    {
        /// <summary>
        /// 天赋名称
        /// </summary>
        public DictionaryOfGameLanguageAndString genius_name;

        public string Name
        {
            get
            {
                return genius_name[GameSettingMgr.singleton.language];
            }
        }

        /// <summary>
        /// 天赋介绍
        /// </summary>
        public DictionaryOfGameLanguageAndString genius_intro;

        public virtual string Intro
        {
            get
            {
                // Stored text may contain a literal backslash-n pair, which is turned into a real
                // line break; the subclasses' intro code splits on these breaks.
                return genius_intro[GameSettingMgr.singleton.language].Replace("\\n", "\n");
            }
        }

        /// <summary>
        /// 序号
        /// </summary>
        public int index;

        private ObscuredInt level;

        public int Level
        {
            get
            {
                return level;
            }
            set
            {
                level = value;
            }
        }

        [SerializeField]
        private ObscuredInt max_level;

        public int MaxLevel
        {
            get
            {
                return max_level;
            }

            // Only this class and its subclasses can change the cap, as the round-based caps do.
            protected set
            {
                max_level = value;
            }
        }
        /// <summary>
        /// 升级需要的灵魂量
        /// </summary>
        [SerializeField]
        protected List<ObscuredInt> levelup_soul_num;

        /// <summary>
        /// 父节点
        /// </summary>
        public List<Genius> parent_list;

        public List<Genius> child_list;

        protected GeniusMgr geniusMgr;

        protected virtual void Start()
        {
            if (geniusMgr == null)
            {
                // The manager is two levels up: node, then tree, then manager.
                geniusMgr = transform.parent.parent.GetComponent<GeniusMgr>();
            }
        }

        protected virtual void Update()
        {

        }

        [OPS.Obfuscator.Attribute.DoNotRenameAttribute]
        public virtual void TakeEffect()
        {
            // At Level 0 this overload applies nothing; the hero overload has no such check.
            if (Level == 0)
            {
                return;
            }
            if (geniusMgr == null)
            {
                geniusMgr = transform.parent.parent.GetComponent<GeniusMgr>();
            }
        }
        
        [OPS.Obfuscator.Attribute.DoNotRenameAttribute]
        public virtual void TakeEffect(Hero h)
        {
            if (geniusMgr == null)
            {
                geniusMgr = transform.parent.parent.GetComponent<GeniusMgr>();
            }
        }

        public void SetGenuisInfo(object info_obj)
        {
            // Loading a saved entry also makes the node visible, even when the entry holds no
            // level.
            gameObject.SetActive(true);
            Dictionary<string, object> genius_dict = info_obj as Dictionary<string, object>;
            if (genius_dict.ContainsKey("level"))
            {
                Level = System.Convert.ToInt32(genius_dict["level"]);
            }
            if (genius_dict.ContainsKey("maxLevel"))
            {
                MaxLevel = System.Convert.ToInt32(genius_dict["maxLevel"]);
            }
            // The cap may not pass the number of cost entries, so a saved maxLevel of 20 with 15
            // costs becomes 15.
            if (MaxLevel > levelup_soul_num.Count)
            {
                MaxLevel = levelup_soul_num.Count;
            }
        }

        public object GetGeniusInfo()
        {
            Dictionary<string, object> genius_dict = new Dictionary<string, object>();
            genius_dict.Add("index", index);
            genius_dict.Add("level", Level);
            genius_dict.Add("maxLevel", MaxLevel);
            return genius_dict;
        }
        /// <summary>
        /// 升级需要的灵魂
        /// </summary>
        /// <returns></returns>
        public int LevelUpSoul()
        {
            if (geniusMgr == null)
            {
                geniusMgr = transform.parent.parent.GetComponent<GeniusMgr>();
            }
            // -1 marks a capped talent. IsCanLevelUp tests the level first, because a balance of 0
            // or more would pass a comparison with -1.
            if (Level >= MaxLevel)
            {
                return -1;
            }

            // Levels past the cost list reuse its last entry. Each upgrade already made across all
            // trees adds soulOfLevelRatio to the base cost: costs {10, 20, 30}, Level 1, manager
            // level 5 and ratio 2 give 20 + 10 = 30.
            int soulCount = Level >= levelup_soul_num.Count ? levelup_soul_num[levelup_soul_num.Count-1] : levelup_soul_num[Level];
            //如果总等级为0
            if (geniusMgr.level <= 0)
            {
                return soulCount;
            }
            //如果不为0，则每一级需要的灵魂数量叠加
            else
            {
                return soulCount + geniusMgr.level * geniusMgr.soulOfLevelRatio;
            }
        }

        /// <summary>
        /// 能否可以升级
        /// </summary>
        /// <returns></returns>
        public bool IsCanLevelUp()
        {
            if (geniusMgr == null)
            {
                geniusMgr = transform.parent.parent.GetComponent<GeniusMgr>();
            }
            return Level < MaxLevel && geniusMgr.SoulNum >= LevelUpSoul();
        }

        public virtual void LevelUp()
        {
            if (geniusMgr == null)
            {
                geniusMgr = transform.parent.parent.GetComponent<GeniusMgr>();
            }
            // The cost is taken before either level rises, so it is priced at the current levels.
            // No balance check is made here, so callers should use IsCanLevelUp first.
            geniusMgr.SoulNum -= LevelUpSoul();
            geniusMgr.UpgradeLevel();
            Level++;
            //隐藏的天赋升级后显示
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }
        }

        public bool IsCanShow()
        {
            // Root nodes can always be shown; other nodes need the object of every parent to be
            // active.
            if (parent_list == null || parent_list.Count == 0)
            {
                return true;
            }
            for (int i = 0; i < parent_list.Count; i++)
            {
                if (!parent_list[i].gameObject.activeSelf)
                {
                    return false;
                }
            }
            return true;
        }

        public int RecoverToSoul(object info_obj)
        {
            Dictionary<string, object> genius_dict = info_obj as Dictionary<string, object>;
            int genius_level = Convert.ToInt32(genius_dict["level"]);
            int soulCount = 0;
            // Sums only the base costs of the levels held, e.g. 10 + 20 = 30 for level 2;
            // GeniusMgr.RecoverGeniusToSoul adds back the surcharge for the manager's level.
            for (int i=0;i< genius_level; i++)
            {
                soulCount += levelup_soul_num[i];
            }
            return soulCount;
        }
        /// <summary>
        /// 每一关可以提升的
        /// </summary>
        /// <param name="gameRound"></param>
        public virtual void GameRoundUp(int gameRound)
        {
        }


        public virtual void GeniusEnd()
        {
        }

        /// <summary>
        /// 直接把天赋升到最大等级
        /// </summary>
        public void TestLevelUp()
        {
            if (geniusMgr == null)
            {
                geniusMgr = transform.parent.parent.GetComponent<GeniusMgr>();
            }
            // Spends no souls but still counts each step in the manager's total, as LevelUp does.
            for (int i = Level; i < MaxLevel; i++)
            {
                geniusMgr.UpgradeLevel();
                Level++;
            }

            //隐藏的天赋升级后显示
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// 得到父节点序号
        /// </summary>
        /// <returns></returns>
        public int GetParentTreeIndex()
        {
            // Gives the tree's position among its siblings, the same child index GeniusMgr uses to
            // reach it.
            return transform.parent.GetSiblingIndex();
        }
    } 
}
