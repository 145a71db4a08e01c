/*
 * On its first Update, assigns a randomly chosen hero as master of the summoned monster on the
 * same GameObject. The hero comes from the DDSystem on the object named "system".
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using OPS.Obfuscator.Attribute;
using MyBox;
using BuildDataCache;
using Photon;
using Photon.Pun;
using ND;

namespace Solvenex
{
    /// <summary>
    /// 
    /// 在光站时，可能存在师徒
    /// 需要随机一个英雄作为师傅
    /// 
    /// </summary>
    public class SetRandomHeroAsMaster : MonoBehaviour
    {
        /// <summary>
        /// Ensures init_ runs only once: the first frame sets it.
        /// </summary>
        bool isInit = false;

        void Update()
        {
            if (!isInit)
            {
                isInit = true;
                init_();
            }
        }

        void init_()
        {
            DDSystem ddSystem = GameObject.Find("system").GetComponent<DDSystem>();

            AI_CharacterSummon_Monster monster = GetComponent<AI_CharacterSummon_Monster>();

            if (monster != null)
            {
                int index = UnityEngine.Random.Range(0, ddSystem.heros.Count);

                Hero hero = ddSystem.heros[index];

                monster.master = hero;
            }
        }
    }
}
