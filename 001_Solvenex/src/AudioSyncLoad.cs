/*
 * When enabled, overwrites entries in the shared AudioMgr clip table: clip i replaces the value
 * whose key is the name of category i.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class AudioSyncLoad : MonoBehaviour
    {
        public List<AudioCategory> aduioCategory_list;
        public List<AudioClip> audioClip_list;

        public void OnEnable()
        {
            DDSystem ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            for (int i = 0;i < audioClip_list.Count; ++i)
            {
                AudioCategory category = aduioCategory_list[i];
                // A name missing from the keys gives -1, which the list indexer rejects with an
                // exception.
                int index = ddSystem.audioMgr.clip_dict_keys.IndexOf(category.ToString());
                ddSystem.audioMgr.clip_dict_values[index] = audioClip_list[i];
            }
        }
    }
}
