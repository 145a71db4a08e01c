/*
 * Drives the main camera every frame. Depending on game mode it follows one hero, or frames every
 * living hero and zooms to fit them; it can also run a timed victory zoom, a PVP entry zoom, a
 * stage-change slide or a scripted fixed-direction move. Start registers this component with
 * DDSystem and picks a CameraFollowType, and Update then dispatches: a camera act comes first,
 * then a stage transition, then normal following. beginStageTransition slides the camera out and
 * asks the stage controller to change stage; beginToNextStage later places the camera offset from
 * the first hero so UpdateStageTransition can slide it back in. The cam_min/max bounds are
 * assigned from outside and clamp the follow targets, and shake and blur calls are passed to
 * CameraEffectCtrl.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using OPS.Obfuscator.Attribute;

namespace Solvenex {
	public class CameraCtrl : MonoBehaviour {
		/// <summary>
		/// Camera bounds are public but not serialized, so other code must set them; the follow
		/// routines clamp their target to them, and only the PVP routine also clamps the upper y
		/// bound.
		/// </summary>
		[System.NonSerialized]
		public float cam_min_x;
		[System.NonSerialized]
		public float cam_max_x;
		[System.NonSerialized]
		public float cam_min_y;
		[System.NonSerialized]
		public float cam_max_y;

		// ========================= define ========================= 
		private DDSystem ddSystem;
		private CameraEffectCtrl camEffectCtrl;

		private bool isStopCamFollow;

		/// <summary>
		/// Set once the followed hero is seen dead; while it is true, the timer counts down 3.5
		/// seconds before the camera switches to the first living hero in ddSystem.heros.
		/// </summary>
		private bool isFocusHeroDieAndFocusAnotherOne;
		private float focusHeroDieAndFocusAnotherOne_timer;

		// use for one player mode
		private Hero focus_hero;

		// use for multi player mode
		private List<Hero> focus_hero_list;
		private float target_camera_size;
		/// <summary>
		/// The multi-player modes wait until the hero count reaches the expected count, then take
		/// one snapshot of focus_hero_list and set this flag.
		/// </summary>
		private bool isInit;
		/// <summary>
		/// Parallel lists: delete_player_timer[i] holds the seconds left before
		/// delete_player_list[i] leaves the framing set, so entries must be added and removed at
		/// the same index together.
		/// </summary>
		private List<Hero> delete_player_list;
		private List<float> delete_player_timer;

		// victory show
		private bool isVictoryShowing;
		private float victory_show_timer;
		private Vector2 victory_pos;
		private Transform victory_target;
		/// <summary>
		/// For the first 2 seconds the size eases toward 2.5 and the time scale toward 0.1; after
		/// that the size eases toward 6 and the time scale back to 1, both at rate 4.
		/// </summary>
		private const float victory_show_duration = 2f;
		private const float victory_cam_size = 2.5f;
		private const float victory_cam_speed = 4f;
		private const float victory_cam_size_after = 6;
		private const float victory_time_scale = 0.1f;

		[System.NonSerialized]
		public float cam_move_speed = 6;
		/// <summary>
		/// Within this distance the follow speed falls off linearly: at 0.6 units with speed 6 the
		/// camera moves at 3 units per second, so it settles smoothly instead of overshooting.
		/// </summary>
		private float cam_speedup_dis = 1.2f;

		[System.NonSerialized]
		public Vector2 follow_offset = Vector2.zero;

		public bool isPVPModeEnterShowing; // 镜头切换到pvp 并带动特效
		private float pvpModEnter_show_timer;
		private const float pvpModeEnter_show_duration = 2.5f;
		private const float pvpModeEnter_cam_size = 13f;
		[System.NonSerialized]
		public float StartPVPMode_cam_size_after = 8f;
		private const float pvpModeEnter_cam_scale = 2f;
		private const float pvpModeEnter_cam_speed = 2f;
		private const float pvpModeEnter_cam_size_after = 6f;
		private const float pvpModeEnter_time_scale = 0.1f;
		private bool isStartPvPModeShowing; // 是否是表示开始的镜头切换

		private CameraFollowType cameraFollowType;

		// stage_transition
		private Vector2 stage_transition_speed = Vector2.zero;
		/// <summary>
		/// Length in seconds of the outgoing slide; the speed used is 20 / transition_half, so the
		/// camera travels about 20 units before the stage change begins.
		/// </summary>
		private float transition_half = 0.3f;

		// camAct
		private bool isCamAct;
		private DIR camAct_move_dir;
		private float camAct_move_speed;
		private float camAct_move_timer;

		public enum CameraFollowType {
			OnePlayerMode = 0,
			MultiPlayerMode_PVE,
			MultiPlayerMode_PVP,
		}

		// ========================= system function ========================= 
		// Start is called before the first frame update
		void Start() {
			// Other components reach the camera through ddSystem.camCtrl, which is assigned here.
			ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
			ddSystem.camCtrl = this;
			camEffectCtrl = GetComponent<CameraEffectCtrl>();

			// PVE in online multi-player or single-player uses one-hero follow; other PVE game
			// types frame all heroes, and any non-PVE mode uses PVP framing.
			if(GameSettingMgr.singleton.gameMode == GameMode.PVE) {
				if(GameSettingMgr.singleton.gameType == GameType.OnlineMutilPlayer || GameSettingMgr.singleton.gameType == GameType.SingelPlayer) {
					cameraFollowType = CameraFollowType.OnePlayerMode;
				} else {
					focus_hero_list = new List<Hero>();
					cameraFollowType = CameraFollowType.MultiPlayerMode_PVE;
				}
			} else {
				focus_hero_list = new List<Hero>();
				cameraFollowType = CameraFollowType.MultiPlayerMode_PVP;
			}
		}

		// Update is called once per frame
		void Update() {
			// Nothing moves until a local hero exists, the game is playing and every client has
			// finished loading the scene.
			if(!ddSystem.IsHadLocalHero())
				return;
			if(!GameStateController.getsSingleton().isPlaying())
				return;
			if(ddSystem.stageCtrl != null && !ddSystem.stageCtrl.isEveryClientsLoadSceneOver) {
				return;
			}

			if(isStopCamFollow) {
				return;
			}

			// A scripted camera act overrides both stage transitions and following until it ends.
			if(isCamAct) {
				UpdateCamAct();
				return;
			}

			if(!stage_transition) {
				UpdateFollowCharacter();
			} else {
				UpdateStageTransition();
			}
		}
		// ========================= sub function ========================= 
		public void StopCamFollow() {
			isStopCamFollow = true;
		}

		public void StartCamFollow() {
			isStopCamFollow = false;
		}

		public void resetPosition() {
		}

		private void UpdateFollowCharacter() {
			// One-player mode also plays the victory show through UpdateVictoryPVP.
			if(cameraFollowType == CameraFollowType.OnePlayerMode) {
				if(isVictoryShowing) {
					UpdateVictoryPVP();
				} else {
					OnePlayerMove();
				}
			} else if(cameraFollowType == CameraFollowType.MultiPlayerMode_PVE) {
				MultiPlayerMove_PVE();
			} else if(cameraFollowType == CameraFollowType.MultiPlayerMode_PVP) {
				if(isVictoryShowing) {
					UpdateVictoryPVP();
				} else if(isPVPModeEnterShowing) {
					UpdateStartPVPModeCameraMove();
				} else {
					MultiPlayerMove_PVP();
				}
			}
		}

		private void OnePlayerMove() {
			Hero hero = ddSystem.GetLocalPlayer();
			if(hero == null)
				return;

			if(hero.IsAlive) {
				focus_hero = hero;
				isFocusHeroDieAndFocusAnotherOne = false;
			} else {
				// The local hero is dead: keep looking at the last focused hero for 3.5 seconds,
				// then jump to the first living hero in the list. If none is alive, focus stays on
				// the dead one.
				if(focus_hero != null) {
					if(!focus_hero.IsAlive && !isFocusHeroDieAndFocusAnotherOne) {
						isFocusHeroDieAndFocusAnotherOne = true;
						focusHeroDieAndFocusAnotherOne_timer = 3.5f;
					}

					if(isFocusHeroDieAndFocusAnotherOne) {
						focusHeroDieAndFocusAnotherOne_timer -= Time.deltaTime;
						if(focusHeroDieAndFocusAnotherOne_timer < 0) {
							isFocusHeroDieAndFocusAnotherOne = false;
							foreach(Hero h in ddSystem.heros) {
								if(h.IsAlive) {
									focus_hero = h;
									break;
								}
							}
						}
					}
				}
			}

			if(focus_hero == null)
				return;

			Vector2 target_pos = Vector2.zero;
			target_pos = focus_hero.transform.position;
			target_pos += follow_offset;
			// The target is raised 1.5 units above the hero; only the lower y bound is applied
			// here.
			target_pos.y += 1.5f;
			if(target_pos.y < cam_min_y) {
				target_pos.y = cam_min_y;
			}

			if(target_pos.x < cam_min_x) {
				target_pos.x = cam_min_x;
			} else if(target_pos.x > cam_max_x) {
				target_pos.x = cam_max_x;
			}

			// A 0.1 dead zone stops jitter. At 100 units or more the camera does not move at all.
			float dis = Vector2.Distance(target_pos, transform.localPosition);
			if(dis < 0.1f)
				return;
			Vector2 dir = target_pos - (Vector2)transform.localPosition;
			dir = dir.normalized;
			if(dis < 100) {
				if(dis < cam_speedup_dis) {
					float my_move_speed = cam_move_speed * (dis / cam_speedup_dis);
					transform.Translate(dir * Time.deltaTime * my_move_speed);
				} else {
					transform.Translate(dir * Time.deltaTime * cam_move_speed);
				}
			}
		}

		private void MultiPlayerMove_PVE() {
			if(!isInit) {
				if(ddSystem.heros.Count == GameSettingMgr.singleton.type_list.Count) {
					focus_hero_list = new List<Hero>();
					foreach(Hero h in ddSystem.heros) {
						if(h == null)
							continue;
						focus_hero_list.Add(h);
					}
					delete_player_list = new List<Hero>();
					delete_player_timer = new List<float>();
					isInit = true;
				}
				return;
			}

			// The min corner starts very large and the max corner very negative, so the first hero
			// sets both; heroes at x 2 and 8 give min x 2 and max x 8.
			Vector2 target_pos = new Vector2(2147483647,2147483647);
			Vector2 target_pos_max = new Vector2(-2147483647, -2147483647);
			// With no framed heroes, the frame collapses to focus_hero, which the removal step
			// below sets when the last hero leaves.
			if(focus_hero_list.Count <= 0) {
				target_pos = target_pos_max = focus_hero.transform.position;
			} else {
                // Living heroes missing from the framing set are re-added and their pending
                // removal is cancelled; the index is read before Remove so the timer list stays
                // aligned.
                foreach (Hero h in ddSystem.heros)
                {
                    if (h == null)
						continue;
                    if (!h.IsAlive)
                        continue;
                    if (!focus_hero_list.Contains (h))
                    {
						focus_hero_list.Add (h);
						if (delete_player_list.Contains (h)) {
							int index = delete_player_list.IndexOf (h);
							delete_player_list.Remove (h);
							delete_player_timer.RemoveAt (index);
						}
                    }
                }

				foreach(Hero h in focus_hero_list) {
					if(h == null)
						continue;
					// A dead hero gets a 3.5 second grace and still counts in the frame until it
					// expires, so the camera doesn't snap away at the moment of death.
					if(!h.IsAlive && !delete_player_list.Contains(h)) {
						delete_player_list.Add(h);
						delete_player_timer.Add(3.5f);
					}

					Vector3 pos = h.transform.position;
					if(pos.x < target_pos.x)
						target_pos.x = pos.x;
					if(pos.x > target_pos_max.x)
						target_pos_max.x = pos.x;

					if(pos.y < target_pos.y)
						target_pos.y = pos.y;
					if(pos.y > target_pos_max.y)
						target_pos_max.y = pos.y;
				}
			}

			// At most one expired entry is removed per frame, the last one found; other expired
			// entries go on later frames.
			int size = delete_player_list.Count;
			int remove_index = -1;
			for(int i = 0; i < size; i++) {
				delete_player_timer[i] -= Time.deltaTime;
				if(delete_player_timer[i] <= 0) {
					// When the expiring hero is the last one framed, it becomes focus_hero so the
					// empty-list branch still has a position to use.
					if(focus_hero_list.Count == 1) {
						focus_hero = delete_player_list[i];
					}
					remove_index = i;
				}
			}
			if(remove_index != -1) {
				focus_hero_list.Remove(delete_player_list[remove_index]);
				delete_player_list.RemoveAt(remove_index);
				delete_player_timer.RemoveAt(remove_index);
			}

			// The camera aims at the middle of the bounding box: min x 2 and max x 8 give x 5,
			// then the 1.5 lift and the clamps apply.
			target_pos = (target_pos + target_pos_max) / 2;
			target_pos += follow_offset;
			target_pos.y += 1.5f;
			if(target_pos.y < cam_min_y) {
				target_pos.y = cam_min_y;
			}

			if(target_pos.x < cam_min_x) {
				target_pos.x = cam_min_x;
			} else if(target_pos.x > cam_max_x) {
				target_pos.x = cam_max_x;
			}

			float dis = Vector2.Distance(target_pos, transform.localPosition);
			if(dis > 0.1f) {
				Vector2 dir = target_pos - (Vector2)transform.localPosition;
				dir = dir.normalized;
				if(dis < cam_speedup_dis) {
					float my_move_speed = cam_move_speed * (dis / cam_speedup_dis);
					transform.Translate(dir * Time.deltaTime * my_move_speed);
				} else {
					transform.Translate(dir * Time.deltaTime * cam_move_speed);
				}
			}

			// The zoom comes from the spread of the heroes: a 12-unit x spread gives off_x 1.2 and
			// size 6.84. A 5.4-unit y spread gives off_y 1.5, which is damped to 1.25. The size
			// never goes below 5.7 and is capped at 8.
			float dis_x = Mathf.Abs(target_pos.x - target_pos_max.x);
			float dis_y = Mathf.Abs(target_pos.y - target_pos_max.y);
			float cam_size_out = Camera.main.orthographicSize;
			float off_x = dis_x / 10;
			float off_y = dis_y / 3.6f;
			if(off_y > 1) {
				off_y = 1 + (off_y - 1) * 0.5f;
			}
			float rate = 1;
			if(off_x > 1 && off_x > rate) {
				rate = off_x;
			}
			if(off_y > 1 && off_y > rate) {
				rate = off_y;
			}
			cam_size_out = 5.7f * rate;
			if(cam_size_out > 8) {
				cam_size_out = 8;
			}

			// Size eases by the remaining gap times deltaTime and snaps once it is within 0.1.
			if(Mathf.Abs(Camera.main.orthographicSize - cam_size_out) > 0.1f) {
				Camera.main.orthographicSize = Camera.main.orthographicSize + (cam_size_out - Camera.main.orthographicSize) * Time.deltaTime;
			} else {
				Camera.main.orthographicSize = cam_size_out;
			}

			// Run after the camera has moved, so heroes are kept inside the updated view.
			AvoidOutOfCamera();
		}

		/// <summary>
		/// Works like the PVE version but waits for player_num heroes, gives dead heroes a 1.5
		/// second grace, clamps both y bounds and leaves the zoom alone.
		/// </summary>
		private void MultiPlayerMove_PVP() {
			if(!isInit) {
				if(ddSystem.heros.Count == GameSettingMgr.singleton.player_num) {
					focus_hero_list = new List<Hero>();
					foreach(Hero h in ddSystem.heros) {
						focus_hero_list.Add(h);
					}
					delete_player_list = new List<Hero>();
					delete_player_timer = new List<float>();
					isInit = true;
				}
				return;
			}

			Vector2 target_pos = new Vector2(2147483647, 2147483647);
			Vector2 target_pos_max = new Vector2(-2147483647, -2147483647);
			if(focus_hero_list.Count <= 0) {
				target_pos = target_pos_max = focus_hero.transform.position;
			} else {
				foreach(Hero h in ddSystem.heros) {
					if(!h.IsAlive)
						continue;
					if(!focus_hero_list.Contains(h)) {
						focus_hero_list.Add(h);
						if(delete_player_list.Contains(h)) {
							int index = delete_player_list.IndexOf(h);
							delete_player_list.Remove(h);
							delete_player_timer.RemoveAt(index);
						}
					}
				}

				foreach(Hero h in focus_hero_list) {
					if(h == null)
						continue;
					if(!h.IsAlive && !delete_player_list.Contains(h)) {
						delete_player_list.Add(h);
						delete_player_timer.Add(1.5f);
					}

					Vector3 pos = h.transform.position;
					if(pos.x < target_pos.x)
						target_pos.x = pos.x;
					if(pos.x > target_pos_max.x)
						target_pos_max.x = pos.x;

					if(pos.y < target_pos.y)
						target_pos.y = pos.y;
					if(pos.y > target_pos_max.y)
						target_pos_max.y = pos.y;
				}
			}

			int size = delete_player_list.Count;
			int remove_index = -1;
			for(int i = 0; i < size; i++) {
				delete_player_timer[i] -= Time.deltaTime;
				if(delete_player_timer[i] <= 0) {
					if(focus_hero_list.Count == 1) {
						focus_hero = delete_player_list[i];
					}
					remove_index = i;
				}
			}
			if(remove_index != -1) {
				focus_hero_list.Remove(delete_player_list[remove_index]);
				delete_player_list.RemoveAt(remove_index);
				delete_player_timer.RemoveAt(remove_index);
			}

			target_pos = (target_pos + target_pos_max) / 2;
			target_pos += follow_offset;
			target_pos.y += 1.5f;
			if(target_pos.y < cam_min_y) {
				target_pos.y = cam_min_y;
			} else if(target_pos.y > cam_max_y) {
				target_pos.y = cam_max_y;
			}

			if(target_pos.x < cam_min_x) {
				target_pos.x = cam_min_x;
			} else if(target_pos.x > cam_max_x) {
				target_pos.x = cam_max_x;
			}

			float dis = Vector2.Distance(target_pos, transform.localPosition);
			if(dis > 0.1f) {
				Vector2 dir = target_pos - (Vector2)transform.localPosition;
				dir = dir.normalized;
				if(dis < cam_speedup_dis) {
					float my_move_speed = cam_move_speed * (dis / cam_speedup_dis);
					transform.Translate(dir * Time.deltaTime * my_move_speed);
				} else {
					transform.Translate(dir * Time.deltaTime * cam_move_speed);
				}
			}

			AvoidOutOfCamera();
		}

		/// <summary>
		/// Only while input is on the GAME layer. The half-width is 10 scaled by size/5.7 in PVE
		/// (size 8 gives about 14.04) and a fixed 14 otherwise; a living hero past either edge
		/// loses outward move offset and outward dash speed, but is not pushed back.
		/// </summary>
		public void AvoidOutOfCamera() {
			if(cameraFollowType != CameraFollowType.MultiPlayerMode_PVE && cameraFollowType != CameraFollowType.MultiPlayerMode_PVP)
				return;
			float cur_cam_size = Camera.main.orthographicSize;
			if(ddSystem.inputCtrl.inputLayer == InputController.InputLayer.GAME) {
				float cur_cam_border_l;
				float cur_cam_border_r;
				if(GameSettingMgr.singleton.gameMode == GameMode.PVE) {
					cur_cam_border_l = Camera.main.transform.position.x - 10 * (cur_cam_size / 5.7f);
					cur_cam_border_r = Camera.main.transform.position.x + 10 * (cur_cam_size / 5.7f);
				} else {
					cur_cam_border_l = Camera.main.transform.position.x - 14;
					cur_cam_border_r = Camera.main.transform.position.x + 14;
				}

				for(int i = 0; i < ddSystem.heros.Count; i++) {
					Hero hero = ddSystem.heros[i];
					if(hero != null && hero.IsAlive) {
						if(hero.transform.position.x < cur_cam_border_l) {
							if(hero.moveHandler.offset_x < 0) {
								hero.moveHandler.offset_x = 0;
							}

							// With no dash_dir, the sign of dashFront_speed times the facing gives
							// the dash direction; otherwise the x of dash_dir decides it.
							if((hero.dash_dir == Vector2.zero && hero.dashFront_speed * hero.getDir() < 0) ||
								(hero.dash_dir.x < 0)) {
								hero.dashFront_speed = 0;
							}
						}

						if(hero.transform.position.x > cur_cam_border_r) {
							if(hero.moveHandler.offset_x > 0) {
								hero.moveHandler.offset_x = 0;
							}

							if((hero.dash_dir == Vector2.zero && hero.dashFront_speed * hero.getDir() > 0) ||
								(hero.dash_dir.x > 0)) {
								hero.dashFront_speed = 0;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// This overload holds a fixed point; the Transform overload tracks a moving target.
		/// </summary>
		public void StartVictoryPVP(Vector3 v_pos) {
			isVictoryShowing = true;
			victory_show_timer = 0f;
			victory_pos = v_pos;
			victory_target = null;
		}

		public void StartVictoryPVP(Transform v_target) {
			isVictoryShowing = true;
			victory_show_timer = 0f;
			victory_target = v_target;
			victory_pos = v_target.position;
		}

		/// <summary>
		/// Counts in fixedDeltaTime, which does not shrink with Time.timeScale, so the show keeps
		/// its pace while it slows time to 0.1.
		/// </summary>
		private void UpdateVictoryPVP() {
			victory_show_timer += Time.fixedDeltaTime;
			float cur_cam_size = Camera.main.orthographicSize;
			float target_cam_size = cur_cam_size;
			if(victory_show_timer < victory_show_duration) {
				if(Mathf.Abs(victory_cam_size - cur_cam_size) > 0.01f) {
					// Each call closes a fixed share of the gap: with a 0.02 step and speed 4, 8
					// percent of the remaining size difference.
					target_cam_size = cur_cam_size + (victory_cam_size - cur_cam_size) * Time.fixedDeltaTime * victory_cam_speed;
				}
				if(Mathf.Abs(victory_time_scale - Time.timeScale) > 0.01f) {
					Time.timeScale += (victory_time_scale - Time.timeScale) * Time.fixedDeltaTime * victory_cam_speed;
				}
			} else {
				if(Mathf.Abs(victory_cam_size_after - cur_cam_size) > 0.01f) {
					target_cam_size = cur_cam_size + (victory_cam_size_after - cur_cam_size) * Time.fixedDeltaTime * victory_cam_speed;
				}
				// Time scale snaps to exactly 1 once within 0.01, so normal speed is restored
				// exactly.
				if(Mathf.Abs(1 - Time.timeScale) > 0.01f) {
					Time.timeScale += (1 - Time.timeScale) * Time.fixedDeltaTime * victory_cam_speed;
				} else {
					Time.timeScale = 1;
				}
			}
			Camera.main.orthographicSize = target_cam_size;

			// A tracked target is followed 1 unit above its position; a fixed point gets no lift.
			if(victory_target != null) {
				victory_pos = victory_target.position;
				victory_pos.y += 1;
			}

			if(Vector2.Distance(victory_pos, transform.position) > 0.01f) {
				Vector3 ori_pos = transform.position;
				Vector3 tar_pos = ori_pos;
				// Eases 1.5 times faster than the size and keeps z so the camera stays in front of
				// the scene.
				tar_pos = ori_pos + ((Vector3)victory_pos - ori_pos) * Time.fixedDeltaTime * victory_cam_speed * 1.5f;
				tar_pos.z = ori_pos.z;
				transform.position = tar_pos;
			}
		}

		/// <summary>
		/// Also sets isPVPModeEnterShowing, which UpdateFollowCharacter checks in PVP mode in place
		/// of normal framing.
		/// </summary>
		public void StartPVPModeCameraMove(bool isStartShowing = false) {
			isPVPModeEnterShowing = true;
			pvpModEnter_show_timer = 0f;
			isStartPvPModeShowing = isStartShowing;
		}

		private void UpdateStartPVPModeCameraMove() {
			pvpModEnter_show_timer += Time.fixedDeltaTime;
			float cur_cam_size = Camera.main.orthographicSize;
			float target_cam_size = cur_cam_size;
			// The normal show zooms out toward 13 for 2.5 seconds and then in toward 6; the start
			// variant only eases toward StartPVPMode_cam_size_after.
			if(!isStartPvPModeShowing) {
				if(pvpModEnter_show_timer < pvpModeEnter_show_duration) {
					if(Mathf.Abs(pvpModeEnter_cam_size - cur_cam_size) > 0.01f) {
						target_cam_size = cur_cam_size + (pvpModeEnter_cam_size - cur_cam_size) * Time.fixedDeltaTime * pvpModeEnter_cam_speed;
					}
				} else {
					if(Mathf.Abs(pvpModeEnter_cam_size_after - cur_cam_size) > 0.01f) {
						target_cam_size = cur_cam_size + (pvpModeEnter_cam_size_after - cur_cam_size) * Time.fixedDeltaTime * pvpModeEnter_cam_speed;
					} else {
						// The show ends only once the size is within 0.01 of its final value, and
						// then PVP framing resumes.
						isPVPModeEnterShowing = false;
					}
				}
			} else {
				if(Mathf.Abs(StartPVPMode_cam_size_after - cur_cam_size) > 0.01f) {
					target_cam_size = cur_cam_size + (StartPVPMode_cam_size_after - cur_cam_size) * Time.fixedDeltaTime * pvpModeEnter_cam_speed;
				} else {
					isPVPModeEnterShowing = false;
				}
			}
			Camera.main.orthographicSize = target_cam_size;
		}
		// ========================= other function ========================= 
		private bool stage_transition = false;
		private DIR stage_transition_dir;
		private float stage_transition_timer;
		private bool get_next_stage;
		private bool to_next_stage;
		/// <summary>
		/// Sets a unit vector for the exit direction, resets both phase flags, hides the game UI
		/// and starts a 0.5 second fade-out.
		/// </summary>
		public void beginStageTransition(DIR dir) {
			stage_transition = true;
			stage_transition_dir = dir;
			stage_transition_timer = 0;
			stage_transition_speed = Vector2.zero;
			if(stage_transition_dir == DIR.LEFT) {
				stage_transition_speed.x = -1;
			} else if(stage_transition_dir == DIR.RIGHT) {
				stage_transition_speed.x = 1;
			} else if(stage_transition_dir == DIR.UP) {
				stage_transition_speed.y = 1;
			} else if(stage_transition_dir == DIR.DOWN) {
				stage_transition_speed.y = -1;
			}

			get_next_stage = false;
			to_next_stage = false;

			if(UIMgr.Instance) {
				UIMgr.Instance.gameUI.Hide();
				UIMgr.Instance.potionTipMgr.HideAll();
				UIMgr.Instance.tipBoxMgr.HideAll();
				UIMgr.Instance.bloodEdg.Hide();
				UIMgr.Instance.tipBoxMgr.HideAll();
			}

			camEffectCtrl.FadeOutCamera(0.5f);
		}

		/// <summary>
		/// Outgoing phase (to_next_stage false): slide for transition_half seconds, then trigger
		/// the stage change once. Incoming phase: move toward the first hero until arrival.
		/// </summary>
		private void UpdateStageTransition() {
			stage_transition_timer += Time.deltaTime;
			if(!to_next_stage) {
				if(stage_transition_timer < transition_half) {
					transform.Translate(stage_transition_speed * Time.deltaTime * (20 / transition_half));
				} else {
					if(!get_next_stage) {
						get_next_stage = true;
						// get_next_stage keeps this from running again while the timer keeps
						// growing. The camera is parked at x 30, y 50 until beginToNextStage
						// repositions it.
						ddSystem.stageCtrl.beginStageChange();
						Vector3 my_pos = transform.position;
						my_pos.x = 30;
						my_pos.y = 50;
						transform.position = my_pos;
					}
				}
			} else {
				// The hero list may be empty or stale after the stage change, so it is rebuilt.
				if(ddSystem.heros == null || ddSystem.heros.Count <= 0 || ddSystem.heros[0] == null) {
					ddSystem.RefreshHeroList();
				}

				if(ddSystem.heros.Count <= 0) {
					return;
				}

				Vector2 target_pos = ddSystem.heros[0].transform.position;
				target_pos.y += 1.5f;
				if(target_pos.y < cam_min_y) {
					target_pos.y = cam_min_y;
				}

				if(target_pos.x < cam_min_x) {
					target_pos.x = cam_min_x;
				} else if(target_pos.x > cam_max_x) {
					target_pos.x = cam_max_x;
				}

				float dis = Vector2.Distance(target_pos, transform.position);
				// The slide ends on arrival or once the target lies behind the camera along the
				// travel direction, which stops it from turning back after overshooting.
				if(dis < 0.1f ||
					(stage_transition_dir == DIR.LEFT && target_pos.x > transform.position.x) ||
					(stage_transition_dir == DIR.RIGHT && target_pos.x < transform.position.x) ||
					(stage_transition_dir == DIR.UP && target_pos.y < transform.position.y) ||
					(stage_transition_dir == DIR.DOWN && target_pos.y > transform.position.y)) {
					to_next_stage = false;
					stage_transition = false;
					return;
				}
				Vector2 dir = target_pos - (Vector2)transform.position;
				dir = dir.normalized;
				if(dis < cam_speedup_dis) {
					float my_move_speed = 60 * (dis / cam_speedup_dis);

					float dt = Time.deltaTime;
					// deltaTime is clamped to 0.05 so one long frame moves the camera at most 3
					// units at speed 60.
					if(dt > 0.05f)
						dt = 0.05f;
					transform.Translate(dir * dt * my_move_speed);
				} else {
					float dt = Time.deltaTime;
					if(dt > 0.05f)
						dt = 0.05f;
					transform.Translate(dir * dt * 60);
				}
			}
		}

		/// <summary>
		/// Arriving direction is the reverse of the way the hero left: leaving LEFT arrives moving
		/// RIGHT. The camera starts offset against that direction, for example 10 units above the
		/// hero (plus the 1.5 lift) for DOWN, and then slides in.
		/// </summary>
		public void beginToNextStage() {
			stage_transition = true;
			to_next_stage = true;
			DIR dir_out = DIR.LEFT;
			if(ddSystem.stageCtrl.cur_stage.lasted_activated_stageWay == null) {
				dir_out = ddSystem.stageCtrl.cur_stage.entry_way.inputToMove;
			} else {
				dir_out = ddSystem.stageCtrl.cur_stage.lasted_activated_stageWay.inputToMove;
			}
			if(dir_out == DIR.LEFT) {
				stage_transition_dir = DIR.RIGHT;
			} else if(dir_out == DIR.UP) {
				stage_transition_dir = DIR.DOWN;
			} else if(dir_out == DIR.DOWN) {
				stage_transition_dir = DIR.UP;
			}

			Vector3 offset = Vector3.zero;
			if(stage_transition_dir == DIR.LEFT) {
				offset.x = 15;
			} else if(stage_transition_dir == DIR.RIGHT) {
				offset.x = -15;
			} else if(stage_transition_dir == DIR.UP) {
				offset.y = -10;
			} else if(stage_transition_dir == DIR.DOWN) {
				offset.y = 10;
			}
			Vector3 pos_new = transform.localPosition;

			if(ddSystem.heros == null || ddSystem.heros.Count <= 0 || ddSystem.heros[0] == null) {
				ddSystem.RefreshHeroList();
			}

			if(ddSystem.heros.Count > 0) {
				Hero hero = ddSystem.heros[0];
				pos_new = offset + hero.transform.localPosition;
				pos_new.y += 1.5f;
				pos_new.z = -10;
			}
			// Clamps skip the side the camera comes from, so the starting point may lie outside
			// the bounds on that side.
			if(stage_transition_dir != DIR.UP && pos_new.y < cam_min_y) {
				pos_new.y = cam_min_y;
			}
			if(stage_transition_dir != DIR.RIGHT && pos_new.x < cam_min_x) {
				pos_new.x = cam_min_x;
			}
			if(stage_transition_dir != DIR.LEFT && pos_new.x > cam_max_x) {
				pos_new.x = cam_max_x;
			}

			transform.localPosition = pos_new;

			// game ui
			if(!SceneManager.GetActiveScene().name.Contains("chapter")) {
				UIMgr.Instance.gameUI.Show();
				UIMgr.Instance.bloodEdg.Show();
			}

			if(camEffectCtrl != null)
				camEffectCtrl.FadeInCamera(0.8f);
		}

		/// <summary>
		/// Moves the camera in move_dir at move_speed for move_time seconds, bypassing the bounds
		/// and following.
		/// </summary>
		public void beginCamAct(DIR move_dir, float move_speed, float move_time) {
			isCamAct = true;
			camAct_move_dir = move_dir;
			camAct_move_speed = move_speed;
			camAct_move_timer = move_time;
		}

		public void StopCamAct() {
			isCamAct = false;
		}

		private void UpdateCamAct() {
			if(!isCamAct) {
				return;
			}
			Vector3 ori_pos = transform.localPosition;
			if(camAct_move_dir == DIR.LEFT) {
				ori_pos.x -= camAct_move_speed * Time.deltaTime;
			} else if(camAct_move_dir == DIR.RIGHT) {
				ori_pos.x += camAct_move_speed * Time.deltaTime;
			} else if(camAct_move_dir == DIR.UP) {
				ori_pos.y += camAct_move_speed * Time.deltaTime;
			} else if(camAct_move_dir == DIR.DOWN) {
				ori_pos.y -= camAct_move_speed * Time.deltaTime;
			}

			transform.localPosition = ori_pos;

			// The move on the last frame still happens before the act ends, so total travel is
			// about speed times time plus one frame.
			camAct_move_timer -= Time.deltaTime;
			if(camAct_move_timer < 0) {
				isCamAct = false;
			}
		}

		// ========================= eventhandler ========================= 
		[DoNotRename]
		public void Shake() {
			// The effect controller is fetched again if missing, in case this runs before Start.
			if(camEffectCtrl == null) {
				camEffectCtrl = GetComponent<CameraEffectCtrl>();
			}
			camEffectCtrl.shakeCam(0.15f, 0.1f);
		}

		public void SoftShake() {
			if(camEffectCtrl == null) {
				camEffectCtrl = GetComponent<CameraEffectCtrl>();
			}
			camEffectCtrl.shakeCam(0.12f, 0.05f);
		}

		public void Shake(float shakeTime, float amount) {
			if(camEffectCtrl == null) {
				camEffectCtrl = GetComponent<CameraEffectCtrl>();
			}
			camEffectCtrl.shakeCam(shakeTime, amount);
		}

		public void blurCamera(bool isBlur) {
			camEffectCtrl.blurCamera(isBlur);
		}

		public void blurMotionCamera(float blurMotion_time) {
			if(camEffectCtrl == null) {
				camEffectCtrl = GetComponent<CameraEffectCtrl>();
			}
			camEffectCtrl.blurMotionCamera(blurMotion_time);
		}

		public void blurTiltShiftHdr(float blurTiltShiftHdr_time) {
			camEffectCtrl.blurTiltShiftHdr(blurTiltShiftHdr_time);
		}
	}
}
