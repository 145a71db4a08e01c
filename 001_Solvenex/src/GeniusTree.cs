/*
 * Saves and restores one tree of talents as a dictionary with an isUnLock flag and a genius_list,
 * and passes round changes down to its talents. Talent entries carry their child index, so
 * restoring and pricing look nodes up by that index, not by list position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// 天赋树
    /// </summary>
    public class GeniusTree: MonoBehaviour
    {

        public object GetTreeInfo()
        {
            Dictionary<string, object> geniusTreeDict = new Dictionary<string, object>();
            // Unlock state is the tree object's active flag, and a locked tree writes an empty
            // list.
            geniusTreeDict.Add("isUnLock",gameObject.activeSelf);
            List<object> genuis_list = new List<object>();
            if (gameObject.activeSelf)
            {
                for (int i = 0; i < transform.childCount; i++)
                {
                    GameObject genius_obj = transform.GetChild(i).gameObject;
                    // Hidden talents are not saved, so on load they keep their state from the
                    // scene.
                    if (genius_obj.activeSelf)
                    {
                        object geniusInfo = genius_obj.GetComponent<Genius>().GetGeniusInfo();
                        genuis_list.Add(geniusInfo);

                    }
                }
            }

            geniusTreeDict.Add("genius_list", genuis_list);
            return geniusTreeDict;
        }

        public int RecoverGeniusToSoul(object tree_obj)
        {
            int soul = 0;
            List<object> genius_list = (tree_obj as Dictionary<string, object>)["genius_list"] as List<object>;
            for (int i = 0; i < genius_list.Count; i++)
            {
                int genius_index = Convert.ToInt32((genius_list[i] as Dictionary<string, object>)["index"]);
                // Each entry is priced by the talent at its saved index.
                int geniusSoul = transform.GetChild(genius_index).GetComponent<Genius>().RecoverToSoul(genius_list[i]);
                soul += geniusSoul;
            }
            return soul;
        }

        public void SetTreeInfo(object tree_obj)
        {
            gameObject.SetActive(true);
            List<object> genius_list = (tree_obj as Dictionary<string, object>)["genius_list"] as List<object>;
            for (int i = 0; i < genius_list.Count; i++)
            {
                int genius_index = Convert.ToInt32((genius_list[i] as Dictionary<string, object>)["index"]);
                // Indices past the last child are skipped, so extra saved entries are ignored.
                if (transform.childCount > genius_index)
                {
                    transform.GetChild(genius_index).GetComponent<Genius>().SetGenuisInfo(genius_list[i]);
                }
            }
        }
        /// <summary>
        /// 每一关可以提升的
        /// </summary>
        /// <param name="gameRound"></param>
        public void GameRoundUp(int gameRound)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                // Every child must carry a Genius component.
                transform.GetChild(i).GetComponent<Genius>().GameRoundUp(gameRound);
            }
        }
    }
}
