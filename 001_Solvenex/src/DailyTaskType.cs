/*
 * Lists the daily task kinds. DailyTaskMgr keys its on/off table by every value here, stores each
 * combination as these values cast to int and casts them back, and GetDailyTypeCount returns how
 * many names there are.
 */
namespace Solvenex
{
    public partial class DailyTaskMgr
    {
        public enum DailyTaskType
        {
            KindMerchant,
            DoubleAttack,
            PriceFluctuation,
            LifeCurse,
            BloodthirstyCurse,
            DarknessFalling,
            BlessOrCurse,
            BecomeWolf,
            KnivesParty,
            FamilyEquipment,
            FamilyTreasure,
            IncurableDisease,
            MPSurplus,
            ChestKill,
            Thunderstorm,
            Rockfalll,
            Predator,
            Vegetarian,
            Foison,
            DinosaurMaster,
            WeaponMaster,
            SlipperyParty,
            Sacrifice,
            SuperBomber,
            IamVampair,
            ElfsKing,
        }
    }
}
