/*
 * Coordinates one side area of a stage. Child components register themselves in its fields and
 * list, and SubBranchActive wakes them in a fixed order: the monsters resume their AI, active
 * air-wall awards start their death check, and the dark cover fades out. After that it applies its
 * camera limits. Awake adds the current level and stage index to the object's name, and the gate
 * and monster components use that name as their profile key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
namespace Solvenex
{
    public class SubBranch : MonoBehaviour
    {
        DDSystem ddSystem;
        [NonSerialized]
        public SubBranch_Monsters sub_branch_monster;
        [NonSerialized]
        public SubBranch_DarkCover sub_branch_darkCover;
        [NonSerialized]
        public List<AirWallAward> airWallAward_list = new List<AirWallAward>();
        /// <summary>
        /// A value of -100 marks a limit as unset; any other value overrides both the camera
        /// controller and the current stage record.
        /// </summary>
        public float cam_min_x = -100, cam_max_x = -100, cam_min_y = -100;
        private void Awake()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            // Awake runs before the children's Start, so the children read the renamed name when
            // they register and look up profile data.
            transform.name = transform.name + "_" + ddSystem.stageCtrl.level.ToString() + "_" + ddSystem.stageCtrl.stageIndex.ToString() ;
        }

        public void SubBranchActive()
        {
            if (sub_branch_monster != null)
            {
                sub_branch_monster.BranchActive();
            }
            for (int i = 0; i < airWallAward_list.Count; i++)
            {
                // Awards whose object is inactive are skipped and do not start checking from this
                // call.
                if (airWallAward_list[i] != null && airWallAward_list[i].gameObject.activeInHierarchy)
                {
                    airWallAward_list[i].BeginCheckEnemiesOver();
                }
            }
            if (sub_branch_darkCover != null)
            {
                sub_branch_darkCover.BranchActive();
            }
            ResetCameranOffset();
        }
        public void ResetCameranOffset()
        {
            Debug.LogWarning("ResetCameranOffset");
            SetCameraOffset();
            // Limits are applied at once, again after 1 second and again after 4 seconds in total,
            // so any change made to them in that window is overwritten.
            StartCoroutine(SetCamOffsetAgain());
        }
        IEnumerator SetCamOffsetAgain()
        {
            yield return new WaitForSeconds(1f);
            SetCameraOffset();
            yield return new WaitForSeconds(3f);
            SetCameraOffset();
        }
        void SetCameraOffset()
        {
            if (cam_min_x != -100)
            {
                ddSystem.camCtrl.cam_min_x = cam_min_x;
                ddSystem.stageCtrl.cur_stage.camera_min_x = cam_min_x;
            }
            if (cam_max_x != -100)
            {
                ddSystem.camCtrl.cam_max_x = cam_max_x;
                ddSystem.stageCtrl.cur_stage.camera_max_x = cam_max_x;
            }
            if (cam_min_y != -100)
            {
                ddSystem.camCtrl.cam_min_y = cam_min_y;
                ddSystem.stageCtrl.cur_stage.camera_min_y = cam_min_y;
            }
        }
    }
}
