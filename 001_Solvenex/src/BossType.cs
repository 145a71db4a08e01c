/*
 * Names each boss as an enum member whose integer value counts from zero in declaration order, so
 * Goblin_King_Tank is 0.
 */
namespace Solvenex
{
    public enum BossType
    {
        Goblin_King_Tank,
        Slime_King,
        Goblin_King_Fortress,
        The_Puppy,
        Devil_Spider,
        Big_Head,
        Cyclops,
        MoleShark,
        Great_Golem,
        Death_Lord,
        Death_Lord_II,
        Ghost_General,
        Death_Dragon,
        Bloody_Yaksha,
        Crazy_Yaksha,
        Beettarius_C,
        Beettarius_D,
        Beettarius_CD,
        DemonLord,
        Evil_Earl,
        TreasureHunter,
        Death_Spirit,
        Fish_Guard,
        Wood_Knight,
        Asura,
        Mad_King,
        Cyclops_ChristmasParty,
        Nightmare,
        Goblin_King_Fortress_NewYear,
        Red_Dragon,
        AdventurerGBA,
        AthenaGBA,
        BloodWolfGBA,
        GBA,
        FishPrincess,
        FishPet,
        FishPrincessWithPet_CD,
        PigKing,
        PigKingRed,
        IceCyclops,
        RockReal,
        RuinKing,
        Lilith,
        TheGod,
        IceElement,
        Rollingmon,
        Bull,
        Hideyoshi,
        /// <summary>
        /// Goblin_Fort is last at 48. Adding members after it leaves every existing value
        /// unchanged, while inserting one earlier shifts all values below the insertion point.
        /// </summary>
        Goblin_Fort
    }
}
