/*
 * Extends the shared entity state with a creature's animation speed and states, stats, alive flag
 * and current health. Both constructors allocate a fresh CreatureProperty, so creatureProperty is
 * set after construction. The second constructor also copies base fields from an existing
 * EntityStatePun.
 */
using System.Collections;
using UnityEngine;
using Photon.Pun;

using ND;

using PhotonHashtable = ExitGames.Client.Photon.Hashtable;
using CodeStage.AntiCheat.ObscuredTypes;

namespace Solvenex
{
    [OPS.Obfuscator.Attribute.DoNotUseClassForFakeCode]
    [OPS.Obfuscator.Attribute.DoNotObfuscateClass]
    [OPS.Obfuscator.Attribute.DoNotObfuscateMethodBody]
    public class CreatureStatePun : EntityStatePun
    {
        public float anim_speed_factor;
        public int animator_cur_state;
        public int animator_last_state;
        public CreatureProperty creatureProperty;
        /// <summary>
        /// The backing value is an ObscuredBool, and isAlive converts it to and from a plain bool.
        /// A new state starts alive.
        /// </summary>
        private ObscuredBool isAlive_secret = (ObscuredBool)true;
        public bool isAlive
        {
            get => this.isAlive_secret;
            set => this.isAlive_secret = (ObscuredBool)value;
        }

        /// <summary>
        /// Starts at 1, matching the default MaxHP of 1.
        /// </summary>
        public int currentHp = 1;

        public CreatureStatePun()
        {
            this.creatureProperty = new CreatureProperty();
        }

        public CreatureStatePun(EntityStatePun entity_state)
        {
            this.rootDir = entity_state.rootDir;
            this.noumenon_y = entity_state.noumenon_y;
            this.ent_pos = entity_state.ent_pos;
            this.sync_seed = entity_state.sync_seed;
            this.extraObj_attack_id = entity_state.extraObj_attack_id;
            this.extraObj_attack_pos = entity_state.extraObj_attack_pos;
            this.extraObj_isFollow = entity_state.extraObj_isFollow;
            // The source's stats are not copied. A default CreatureProperty is created instead, so
            // stats have to be set afterwards.
            this.creatureProperty = new CreatureProperty();
        }
    }
}
