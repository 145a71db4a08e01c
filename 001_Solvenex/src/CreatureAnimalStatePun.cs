/*
 * Extends the shared entity state with a creature's current animator state, and can build itself
 * from an existing EntityStatePun by copying that object's base fields.
 */
using System.Collections;
using UnityEngine;
using Photon.Pun;

using ND;

using PhotonHashtable = ExitGames.Client.Photon.Hashtable;

namespace Solvenex
{
    [OPS.Obfuscator.Attribute.DoNotUseClassForFakeCode]
    [OPS.Obfuscator.Attribute.DoNotObfuscateClass]
    [OPS.Obfuscator.Attribute.DoNotObfuscateMethodBody]
    public class CreatureAnimalStatePun : EntityStatePun
    {
        public int animator_cur_state;


        public CreatureAnimalStatePun()
        {
        }

        /// <summary>
        /// Copies seven base fields one by one. Fields not assigned here, including
        /// animator_cur_state, keep their defaults.
        /// </summary>
        public CreatureAnimalStatePun(EntityStatePun entity_state)
        {
            this.rootDir = entity_state.rootDir;
            this.noumenon_y = entity_state.noumenon_y;
            this.ent_pos = entity_state.ent_pos;
            this.sync_seed = entity_state.sync_seed;
            this.extraObj_attack_id = entity_state.extraObj_attack_id;
            this.extraObj_attack_pos = entity_state.extraObj_attack_pos;
            this.extraObj_isFollow = entity_state.extraObj_isFollow;
        }
    }
}
