/*
 * Holds PVP settings for a stage, set in the Inspector. When InitPara is called it copies them
 * into the current PVPMode and points a PVP_PositionDataMgr at position lists stored as children
 * of this object. Start must have run first, because InitPara reads ddsystem.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class PVP_InitPara_Ctrl : MonoBehaviour
    {
        public bool isEmptyHand;
        public PVPMode.EquipmentRulePVP armor_rule;
        public int curHP;
        public int minHP = 50;
        public int maxHP = 120;
        public float melee_weapon_speed_add = 2f;
        public float range_weapon_speed_add = 3f;
        public bool destoyItemAtFlying;
        public bool isCanBeAttackedOnGround;
        public bool isCanDeleteItemOnGround = true;
        public float cameraSize;

        public bool isCanCreateTreasure;
        public float createTreasureInterval = 30;
        public List<GameObject> treasureList;
        public bool isCanCreateMonster;
        public float createMonsterInterval = 30;
        public float firstCreateMonsterInterval = 10;
        public bool oneMonsterPerTime;
        public List<GameObject> monsterList;

        DDSystem ddsystem;

        // Start is called before the first frame update
        void Start()
        {
            ddsystem = GameObject.Find("system").GetComponent<DDSystem>();
        }

        public void InitPara(PVP_PositionDataMgr positionDataMgr)
        {
            PVPMode pvpMode = ddsystem.pvpMgr.pvpMode;
            pvpMode.SetEquipmentRule(armor_rule);
            pvpMode.initCurHp = curHP;
            pvpMode.initMinHp = minHP;
            pvpMode.initMaxHp = maxHP;
            pvpMode.isEmptyHand = isEmptyHand;
            pvpMode.melee_weapon_speed_add = melee_weapon_speed_add;
            pvpMode.range_weapon_speed_add = range_weapon_speed_add;
            pvpMode.isCanBeAttackedOnGround = isCanBeAttackedOnGround;
            pvpMode.destroyItemAtFlying = destoyItemAtFlying;

            pvpMode.isCanCreateMonster = isCanCreateMonster;
			// Monster timing is copied only when monster creation is on; otherwise the mode keeps
			// its previous values.
			if (isCanCreateMonster)
			{
                pvpMode.oneMonsterPerTime = oneMonsterPerTime;
                pvpMode.create_monster_interval = createMonsterInterval;
                pvpMode.firstCreateMonsterTime = firstCreateMonsterInterval;
            }

            pvpMode.isCanCreateTreasure = isCanCreateTreasure;
            pvpMode.isCanDeleteItemOnGround = isCanDeleteItemOnGround;
			// Likewise, the treasure list and interval are copied only when treasure creation is
			// on.
			if (isCanCreateTreasure)
			{
                pvpMode.treasureList = treasureList;
                pvpMode.create_treature_interval = createTreasureInterval;
            }

            // The camera list is replaced only when this object has a CameraPositionList child;
            // otherwise the manager keeps the list found in its own Start.
            if (transform.Find("CameraPositionList"))
				positionDataMgr.cameraPositionList = this.transform.Find("CameraPositionList"); 
			Debug.LogWarning(transform.Find("CameraPositionList")?.ToString()+" "+positionDataMgr.cameraPositionList);

            // These three are assigned even when the child is missing, which leaves them null.
            positionDataMgr.playerBornPositionList = this.transform.Find("PlayerBornPositionList");
            positionDataMgr.playerRebornPositionList = this.transform.Find("PlayerRebornPositionList");
            positionDataMgr.treasurePositionList = this.transform.Find("TreasureBornPositionList");

            // A cameraSize of zero or less leaves the camera controller's value unchanged.
            if (cameraSize > 0)
            {
                ddsystem.camCtrl.StartPVPMode_cam_size_after = cameraSize;
            }
        }
    }
}
