/*
 * Holds a creature's stats as plain integer fields. The copy constructor duplicates all five
 * fields from another instance.
 */
using Photon.Pun;

using ND;

using PhotonHashtable = ExitGames.Client.Photon.Hashtable;

namespace Solvenex
{
    [OPS.Obfuscator.Attribute.DoNotUseClassForFakeCode]
    [OPS.Obfuscator.Attribute.DoNotObfuscateClass]
    [OPS.Obfuscator.Attribute.DoNotObfuscateMethodBody]
    public class CreatureProperty
    {
        /// <summary>
        /// Starts at 1 rather than 0, so a default-built property never reports a zero maximum.
        /// </summary>
        public int MaxHP = 1;
        public int Attack;
        public int Defence;
        public int Critical;
        public int WhiteHp;


        public CreatureProperty()
        {
        }

        /// <summary>
        /// The argument must not be null, since every field is read from it.
        /// </summary>
        public CreatureProperty(CreatureProperty c)
        {
            this.MaxHP = c.MaxHP;
            this.Attack = c.Attack;
            this.Defence = c.Defence;
            this.Critical = c.Critical;
            this.WhiteHp = c.WhiteHp;
        }
    }
}
