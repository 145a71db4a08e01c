namespace Solvenex
{
    /// <summary>
    /// These are const strings, so assemblies referencing them embed the values and need rebuilding
    /// after a change. The EffectMgr member maps to a path ending in EffectsMgr, so the member and
    /// path names differ.
    /// </summary>
    public class GameConst
    {
        /// <summary>
        /// 自动排序脚本挂载点
        /// </summary>
        public const string SortingOrderCtrl = "system/SingleSystem";

        /// <summary>
        /// 动作管理模块
        /// </summary>
        public const string ActionMgr = "system/ActionMgr";

        /// <summary>
        /// 装备管理模块
        /// </summary>
        public const string EquipmentMgr = "system/EquipmentMgr";

        /// <summary>
        /// 属性管理模块
        /// </summary>
        public const string AttributesMgr = "system/AttributesMgr";

        /// <summary>
        /// UI界面根节点
        /// </summary>
        public const string UIRoot = "UI_Root";

        /// <summary>
        /// 药剂管理模块
        /// </summary>
        public const string PotionMgr = "system/PotionMgr";

        /// <summary>
        /// 角色特效管理模块
        /// </summary>
        public const string EffectMgr = "system/EffectsMgr";

        /// <summary>
        /// 金币管理模块
        /// </summary>
        public const string CoinMgr = "system/CoinMgr";

        /// <summary>
        /// 道具管理模块
        /// </summary>
        public const string PropsMgr = "system/PropsMgr";

        /// <summary>
        /// 背包数据管理模块
        /// </summary>
        public const string BagSystem= "system/BagSystem";

        /// <summary>
        /// 道具掉落系统模块
        /// </summary>
        public const string ItemDropSys = "system/ItemDropSys";



    }
}
