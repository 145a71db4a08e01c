/*
 * Keeps one ReviveUI per hero name under this object and sets their drawing order by where downed
 * heroes stand.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex
{
    public class ReviveUIMgr : MonoBehaviour{
        /// <summary>
        /// Created in Start, so AddReviveUI must not run before Start.
        /// </summary>
        private Dictionary<string,ReviveUI> reviveUI_list;

        void Start(){
            reviveUI_list = new Dictionary<string,ReviveUI>();
        }

        public void AddReviveUI(Hero hero){
            String keyName = hero.name;
            // A second hero with the same name reuses the first hero's UI.
            if(reviveUI_list.ContainsKey(keyName)){//有这个英雄的UI
                return;
            }
            GameObject UI = Instantiate(Resources.Load("UI/Game/ReviveUI") as GameObject);
            UI.transform.SetParent(transform);
            UI.transform.localScale = Vector3.one;
            ReviveUI ru = UI.GetComponent<ReviveUI>();
            ru.SetBeSaver(hero);
            reviveUI_list.Add(keyName,ru);
        }

        public ReviveUI GetReviveUI(string hero_name){
            // An unknown name throws KeyNotFoundException.
            return reviveUI_list[hero_name];
        }

        public int GetChildIndex(Hero hero)
        {
            // Starts at 3 and drops by one for every other dead hero standing lower. For example,
            // a hero with two downed heroes below it gets sibling index 1 and is drawn behind
            // them.
            int cur_len = 3;//该郎类型UI能接受的最大数
            List<Hero>  heros = GameObject.Find("system").GetComponent<DDSystem>().heros;
            foreach(Hero h in heros)
            {
                if(h != hero && !h.IsAlive && hero.transform.localPosition.y > h.transform.localPosition.y){
                    cur_len--;//一个顺序下只能存在一个UI实体
                }
            }
            return cur_len;
        }

        //通知所有还在UI树上的UI拯救成功
        public void HideAll(){
            foreach(ReviveUI ui in reviveUI_list.Values){
                ui.ReviveSucceed();
            }
        }
    }
}
