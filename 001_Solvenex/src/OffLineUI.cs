/*
 * Offline screen component holding its menu, member slots, key tips and texts, with input and
 * continue flags.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace Solvenex {
    public class OffLineUI : MonoBehaviour
    {
        public List<GameObject> menu_list;
        private int current_index;
        private int menu_count;
        public List<LobbyMemberUnit> member_list;

        DDSystem ddSystem;
        UIMgr uiMgr;

        public KeyTipsUI keyTipsUI;

        public TextMeshProUGUI tips_text;
        public TextMeshProUGUI name_text;

        private bool isCanInput = true;

        /// <summary>
        /// NonSerialized keeps this public flag out of Unity's saved data.
        /// </summary>
        [System.NonSerialized]
        public bool isCanContinues = true;
    }
}
