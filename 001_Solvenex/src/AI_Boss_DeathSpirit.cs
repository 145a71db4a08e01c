/*
 * Runs a two-player-aware boss encounter in three stages: an intro cutscene, a cooldown-driven
 * fight, and a thrown sickle that hands the fight to a second-phase body. StartAnim starts
 * FlyToBossAnim_1, which turns on one soul-fly object per hero. Each call to FlyToBossAnim_1_End
 * or FlyToBossAnim_2_End adds to a counter, and the next step starts once that counter reaches the
 * hero count. PaintingEnd starts the AI after half a second. Update then makes decisions on the
 * master client only. An attack starts an animation, and its Evt callback sends a Photon RPC with
 * a position or seed so every client spawns the same hazards.
 */
using DrareRix;
using OPS.Obfuscator.Attribute;
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using Solvenex;
using UnityEngine;

namespace Solvenex
{
    public class AI_Boss_DeathSpirit : BossAI
    {
        /// <summary>
        /// Lower-left and upper-right corners of the arena in world units. They bound the movement
        /// grid built in Start, the position clamp in Update, the lightning spawn area, and the
        /// fallback point in getSuitMoveP.
        /// </summary>
        public Vector2 LB_corner = new Vector2(9f, -4.35f);
        public Vector2 RT_corner = new Vector2(43f, 0f);
        private DDSystem ddSystem;
        private Monster monster;
        private MonsterAnim monsterAnim;
        /// <summary>
        /// Found under the boss's own hierarchy in Start. Its damage value is copied into every
        /// gate, lightning strike and explosion this boss spawns.
        /// </summary>
        private DamageInfo m_damageInfo;
        /// <summary>
        /// Latch set the first frame Update sees the monster dead, so the death cleanup runs only
        /// once.
        /// </summary>
        private bool isBossDied;
        private DeathSprite_State m_state;
        /// <summary>
        /// Counts down the time left in the current state. Battle lasts 3–5 s, and Rest lasts
        /// 0.5–1.5 s or 0.6–1.5 s depending on which branch entered it.
        /// </summary>
        private float m_state_timer;
        /// <summary>
        /// Grid of candidate standing points filled once in Start. getSuitMoveP samples it, and
        /// OnEventNearbyExplosion walks it in order.
        /// </summary>
        private List<Vector2> move_points_list;
        /// <summary>
        /// Living creatures under the hero layer, rebuilt at most once per second by
        /// UpdateAttackTargetList and read by all four cast checks.
        /// </summary>
        private List<Creature> attack_target_list;
        private bool isStartAI;
        public List<GameObject> soulFly_list;
        public GameObject astonish_tip_prefab;
        /// <summary>
        /// Counts FlyToBossAnim_1_End calls, compared against the number of heroes.
        /// </summary>
        private int flyAnim1_over_num;
        public GameObject wall_obj;
        /// <summary>
        /// Counts FlyToBossAnim_2_End calls, compared against the number of heroes.
        /// </summary>
        private int flyAnim2_over_num;
        /// <summary>
        /// Hero lines indexed in step with evilEarlDialog_list. Each entry maps the current game
        /// language to the text shown.
        /// </summary>
        public List<DictionaryOfGameLanguageAndString> heroDialog_list;
        public List<DictionaryOfGameLanguageAndString> evilEarlDialog_list;
        private CameraEffectCtrl cameraEffectCtrl;
        public GameObject sickle_prefab;
        public Monster death_spirit_p2;
        /// <summary>
        /// Creature the boss currently chases. Chosen in UpdateBattleMove and also used by the Rest
        /// branch to decide facing.
        /// </summary>
        private Transform move_target;
        private float reset_move_target_timer;
        /// <summary>
        /// Three movement modes checked in UpdateBattleMove, in this priority. isMoveToP walks to
        /// move_2_p. isMoveAway backs off for moveAway_timer seconds. With neither set, the boss
        /// approaches move_target. isNeedResetMoveP asks for a new move_2_p on the next call.
        /// </summary>
        private bool isMoveToP;
        private bool isNeedResetMoveP;
        private bool isMoveAway;
        private float moveAway_timer;
        private Vector2 move_2_p;
        private float reset_target_list_timer;
        /// <summary>
        /// Each attack has an interval and a countdown timer. A timer only ticks while the
        /// animation allows an attack. Once a timer reaches zero it stays there, and a cast is
        /// retried every frame until a target qualifies.
        /// </summary>
        private float sickle_slash_interval;
        private float sickle_slash_timer;
        private float evil_bullet_gate_interval;
        private float evil_bullet_gate_timer;
        private float evil_lightning_interval;
        private float evil_lightning_timer;
        /// <summary>
        /// Counts lightning strikes so that every fourth one lands on a hero.
        /// </summary>
        private int lightning_step;
        private float nearby_explosion_interval;
        private float nearby_explosion_timer;
        public GameObject evil_bullet_gate_prefab;

        /// <summary>
        /// Landing point for the thrown sickle. It is saved and restored with the rest of the
        /// state.
        /// </summary>
        Vector3 target_pos = new Vector3(47.5f, 0f, 0);
        float cam_max_size = 8f;
        /// <summary>
        /// Fixed spawn points of the two bullet gates. The boss casts that attack only when it
        /// stands more than 1.5 units from both.
        /// </summary>
        Vector3 gate_1_pos = new Vector3(31.6f, -0.2f);
        Vector3 gate_2_pos = new Vector3(37.2f, -0.2f);

        /// <summary>
        /// In Update, Ready does nothing. Rest idles but can still cast. Battle moves and casts.
        /// </summary>
        private enum DeathSprite_State
        {
            Ready,
            Rest,
            Battle
        }

        /// <summary>
        /// Caches components, builds the movement grid and seeds the attack timers. Update and the
        /// cast methods depend on these fields being set here.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            this.monster = base.GetComponent<Monster>();
            this.monsterAnim = base.GetComponent<MonsterAnim>();
            this.ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            this.m_damageInfo = base.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();

            this.move_points_list = new List<Vector2>();
            // Columns step 1 unit from x 9 to 43, giving 35 columns. Rows step 0.3 from y -4.35
            // while staying at or below 0, giving about 15 rows (-4.35 up to -0.15). Float
            // accumulation can shift the last row slightly.
            for (float i = this.LB_corner.x; i <= this.RT_corner.x; i++)
            {
                for (float j = this.LB_corner.y; j <= this.RT_corner.y; j += 0.3f)
                {
                    // Leaves out the four arena corners. A point is skipped when it is within 1
                    // unit of a side edge and within 0.5 of the top or bottom. For example, (10,
                    // -4.05) is skipped, but (11, -4.05) and (10, -3.75) are kept. That leaves
                    // about 509 points.
                    if ((Mathf.Abs(this.LB_corner.x - i) <= 1f || Mathf.Abs(this.RT_corner.x - i) <= 1f)
                        && (Mathf.Abs(this.LB_corner.y - j) <= 0.5f || Mathf.Abs(this.RT_corner.y - j) <= 0.5f))
                    {
                        continue;
                    }
                    this.move_points_list.Add(new Vector2(i, j));
                }
            }
            this.attack_target_list = new List<Creature>();
            this.sickle_slash_interval = 2.5f;
            this.evil_bullet_gate_interval = 9f;
            this.evil_lightning_interval = 8f;
            this.nearby_explosion_interval = 2.5f;
            // First casts are staggered by drawing each start delay at random within the unscaled
            // interval. The scaling below happens afterwards, so it only affects later cooldowns.
            this.sickle_slash_timer = UnityEngine.Random.Range(0f, this.sickle_slash_interval);
            this.evil_bullet_gate_timer = UnityEngine.Random.Range(0f, this.evil_bullet_gate_interval);
            this.evil_lightning_timer = UnityEngine.Random.Range(0f, this.evil_lightning_interval);
            this.nearby_explosion_timer = UnityEngine.Random.Range(0f, this.nearby_explosion_interval);

            // The game setting multiplies every cooldown. For example, with CD_Interval 0.5 the
            // sickle slash interval becomes 1.25 s.
            this.sickle_slash_interval *= GameSettingMgr.singleton.CD_Interval;
            this.evil_bullet_gate_interval *= GameSettingMgr.singleton.CD_Interval;
            this.evil_lightning_interval *= GameSettingMgr.singleton.CD_Interval;
            this.nearby_explosion_interval *= GameSettingMgr.singleton.CD_Interval;
        }

        /// <summary>
        /// Entry point of the intro cutscene. The rest of the chain is driven by the counters in
        /// FlyToBossAnim_1_End and FlyToBossAnim_2_End.
        /// </summary>
        public override void StartAnim()
        {
            base.StartAnim();
            base.StartCoroutine("FlyToBossAnim_1");
            return;
        }

        /// <summary>
        /// Blocks input, stops the clouds and hides the game UI. It then polls every 0.1 s until
        /// every client has loaded the scene, so all heroes are present before they are frozen and
        /// given an astonished bubble.
        /// </summary>
        private IEnumerator FlyToBossAnim_1()
        {
            this.ddSystem.inputCtrl.IgnoreInput(true);
            yield return new WaitForSeconds(0.5f);
            this.ddSystem.inputCtrl.IgnoreInput(true);
            yield return new WaitForSeconds(0.5f);
            this.ddSystem.inputCtrl.IgnoreInput(true);
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            CloudView cloudView = FindObjectOfType<CloudView>();
            if (cloudView != null)
            {
                cloudView.IsStopCloud = true;
            }
            UIMgr.Instance.gameUI.Hide();
            while (true)
            {
                if (this.ddSystem.stageCtrl.isEveryClientsLoadSceneOver)
                {
                    break;
                }
                yield return new WaitForSeconds(0.1f);
            }
            foreach (Hero i in this.ddSystem.heros)
            {
                // A long sync-position timer while the cutscene moves heroes. FlyToBossAnim_2_End,
                // StopPainting and PaintingEnd's callers set it back to 0.
                i.ResetSyncPosTimer = 40f;
                i.ToIdleState();
                // Reuses an existing bubble when the cutscene runs again, and creates one only if
                // it is missing.
                Transform dialogBox_astonish = i.tip.transform.Find("dialogBox_astonish");
                GameObject assObj;
                if (dialogBox_astonish == null)
                {
                    assObj = GameObject.Instantiate<GameObject>(this.astonish_tip_prefab);
                    GameObjectProcessor.ChangeObjectSortingLayer(assObj, "Effect", null, -1);
                    // Removing the clone suffix lets later Find("dialogBox_astonish") calls, in
                    // this method, StopPainting and PaintingEnd, locate the bubble by its exact
                    // name.
                    assObj.transform.name = assObj.transform.name.Replace("(Clone)", "");
                    assObj.transform.parent = i.tip;
                    assObj.transform.localPosition = Vector3.zero;
                }
                else
                {
                    assObj = dialogBox_astonish.gameObject;
                }
                assObj.GetComponent<Animator>().Play("dialogBox_appear");
            }
            // Item ownership is cleared for the cutscene. StopPainting and PaintingEnd give it
            // back with ChangeAllBagItemOwnerToBagOwner.
            this.ddSystem.bagMgr.ChangeAllBagItemOwnerToNull();
            // Soul-fly objects are matched to heroes by index, so soulFly_list needs at least as
            // many entries as there are heroes.
            for (int i = 0; i < this.ddSystem.heros.Count; i++)
            {
                if (this.soulFly_list[i] != null)
                {
                    this.soulFly_list[i].SetActive(true);
                }
            }
            yield break;
        }

        /// <summary>
        /// Each call adds one. When the count reaches the hero count, the second leg starts. A call
        /// made after that point also starts it again, because the test is greater-or-equal and the
        /// counter is never reset here.
        /// </summary>
        public void FlyToBossAnim_1_End()
        {
            this.flyAnim1_over_num++;
            if (this.flyAnim1_over_num >= this.ddSystem.heros.Count)
            {
                base.StartCoroutine("FlyToBossAnim_2");
            }
            return;
        }

        /// <summary>
        /// Pans the camera right for 0.8 s, then detaches it and places it below the arena at (10,
        /// -15). CheckCamera then sweeps it back up while every soul-fly begins its second flight.
        /// </summary>
        private IEnumerator FlyToBossAnim_2()
        {
            yield return new WaitForEndOfFrame();
            this.ddSystem.camCtrl.beginCamAct(DIR.RIGHT, 40f, 0.8f);
            yield return new WaitForSeconds(0.8f);
            this.ddSystem.camCtrl.StopCamFollow();
            Camera.main.transform.position = new Vector3(10f, -15f, -10f);
            base.StartCoroutine("CheckCamera");
            for (int i = 0; i < this.ddSystem.heros.Count; i++)
            {
                this.soulFly_list[i].GetComponent<SoulFlyAnim>().StartFlyToBossAnim_2();
            }
            yield break;
        }

        /// <summary>
        /// Moves the camera at 30 units/s right and 70 units/s up for at most 3 s, and restores
        /// follow once x passes 16. Starting from x 10, it needs 6 units, about 0.2 s, during which
        /// y rises about 14 to around -1.
        /// </summary>
        private IEnumerator CheckCamera()
        {
            float timer = 0f;
            while (timer < 3f)
            {
                Vector3 cam_pos = Camera.main.transform.position;
                cam_pos.x += 30 * Time.deltaTime;
                cam_pos.y += 70 * Time.deltaTime;
                Camera.main.transform.position = cam_pos;
                if (cam_pos.x > 16f)
                {
                    this.ddSystem.camCtrl.StartCamFollow();
                    break;
                }
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            yield break;
        }

        /// <summary>
        /// Runs once every hero's second flight has finished. The wall is put back on the Entity
        /// sorting layer, the dialog starts, and the hero sync timers go back to 0 so normal
        /// position sync resumes.
        /// </summary>
        public void FlyToBossAnim_2_End()
        {
            this.flyAnim2_over_num++;
            if (this.flyAnim2_over_num >= this.ddSystem.heros.Count)
            {
                GameObjectProcessor.ChangeObjectSortingLayer(this.wall_obj, "Entity", null, -1);
                base.StartCoroutine("StartAnimProcess");
                foreach (Hero i in this.ddSystem.heros)
                {
                    i.ResetSyncPosTimer = 0;
                    i.ResetSyncPosUsingLerpTimer = 0;
                }
            }
            return;
        }

        /// <summary>
        /// After 1 s, resumes the clouds and alternates lines. The boss speaks for 3 s, then the
        /// first hero answers with the same-index line for 3 s if one exists. The boss list sets
        /// the number of rounds, so extra hero lines are never shown.
        /// </summary>
        private IEnumerator StartAnimProcess()
        {
            yield return new WaitForSeconds(1f);
            CloudView cloudView = FindObjectOfType<CloudView>();
            if (cloudView != null)
            {
                cloudView.IsStopCloud = false;
            }
            Hero hero_1 = this.ddSystem.heros[0];
            for (int dialog_index = 0; dialog_index < evilEarlDialog_list.Count; dialog_index++)
            {
                this.monsterAnim.idle();
                this.monster.Talking(this.evilEarlDialog_list[dialog_index][GameSettingMgr.singleton.language]);
                yield return new WaitForSeconds(3f);
                this.monster.EndTalking();
                if (dialog_index < this.heroDialog_list.Count)
                {
                    hero_1.Talking(this.heroDialog_list[dialog_index][GameSettingMgr.singleton.language]);
                    yield return new WaitForSeconds(3f);
                    hero_1.EndTalking();
                }
            }
        }

        /// <summary>
        /// Cancels every intro coroutine and puts the scene into its fight layout. Heroes are
        /// reparented, reset and stripped of their bubbles. Soul-fly objects are destroyed, and bag
        /// ownership is restored.
        /// </summary>
        public override void StopPainting()
        {
            base.StopPainting();
            base.StopCoroutine("FlyToBossAnim_1");
            base.StopCoroutine("FlyToBossAnim_2");
            base.StopCoroutine("StartAnimProcess");
            base.StopCoroutine("CheckCamera");
            CloudView cloudView = FindObjectOfType<CloudView>();
            if (cloudView != null)
            {
                cloudView.IsStopCloud = false;
            }
            this.monster.EndTalking();
            foreach (Hero i in this.ddSystem.heros)
            {
                Vector3 old_pos = i.transform.localPosition;
                // Only heroes outside the hero layer, or left of local x 28, are moved to the
                // spawn point near (30.5, -0.5). Heroes already in the fight area keep their
                // positions.
                if (i.transform.parent != this.ddSystem.stageCtrl.cur_stage.hero_layer || old_pos.x < 28f)
                {
                    Vector3 reborn_p2 = new Vector3(30.5f, -0.5f, 0);
                    reborn_p2.x += UnityEngine.Random.Range(0.5f, 0.5f);
                    reborn_p2.y += UnityEngine.Random.Range(0.5f, 0.5f);
                    i.transform.position = reborn_p2;
                }
                i.transform.parent = this.ddSystem.stageCtrl.cur_stage.hero_layer;
                i.transform.localRotation = Quaternion.Euler(Vector3.zero);
                i.ShadowTransform.gameObject.SetActive(true);
                i.ShadowTransform.transform.localPosition = Vector3.zero;
                i.EndTalking();
                i.ToIdleState();
                i.ResetSyncPosTimer = 0;
                i.ResetSyncPosUsingLerpTimer = 0;
                // Expects the bubble created in FlyToBossAnim_1 to still exist under each hero's
                // tip.
                Destroy(i.tip.transform.Find("dialogBox_astonish").gameObject);
            }
            this.ddSystem.bagMgr.ChangeAllBagItemOwnerToBagOwner();
            foreach (GameObject i in this.soulFly_list)
            {
                i.transform.parent = null;
                Destroy(i);
            }
            // Fixes the camera on the arena. Once cameraEffectCtrl is assigned here, Update snaps
            // the camera back to this point every frame that it is not shaking.
            Camera.main.transform.position = new Vector3(34.2f, 1.9f, -10);
            cameraEffectCtrl = Camera.main.GetComponent<CameraEffectCtrl>();
            Debug.LogWarning("StopCamAct");
        }

        /// <summary>
        /// Ends the cutscene normally. It schedules the AI start, frees the camera, restores clouds
        /// and bag ownership, and scatters loose props and non-hero objects within ±1.5 units of
        /// local (29, 0) so nothing is left at the intro spot. It then removes bubbles and soul-fly
        /// objects.
        /// </summary>
        [DoNotRenameAttribute]
        public override void PaintingEnd()
        {
            base.PaintingEnd();
            base.StartCoroutine(DelayStartAI());
            this.ddSystem.camCtrl.StopCamFollow();
            CloudView cloudView = FindObjectOfType<CloudView>();
            if (cloudView != null)
            {
                cloudView.IsStopCloud = false;
            }
            this.ddSystem.bagMgr.ChangeAllBagItemOwnerToBagOwner();
            Vector3 new_pos = new Vector3(29, 0, 0);
            foreach (Transform i in this.ddSystem.stageCtrl.cur_stage.props_layer)
            {
                new_pos = new Vector3(29f, 0f, 0);
                new_pos.x += Random.Range(-1.5f, 1.5f);
                new_pos.y += Random.Range(-1.5f, 1.5f);
                i.transform.localPosition = new_pos;
            }
            foreach (Transform i in this.ddSystem.stageCtrl.cur_stage.hero_layer)
            {
                if (i.GetComponent<Hero>() == null)
                {
                    new_pos = new Vector3(29f, 0f, 0);
                    new_pos.x += Random.Range(-1.5f, 1.5f);
                    new_pos.y += Random.Range(-1.5f, 1.5f);
                    i.transform.localPosition = new_pos;
                }
            }
            GameObjectProcessor.ChangeObjectSortingLayer(this.wall_obj, "Entity", null, -1);
            Debug.LogWarning("PaintingEnd");
            foreach (Hero i in this.ddSystem.heros)
            {
                if (i != null)
                {
                    Destroy(i.tip.transform.Find("dialogBox_astonish").gameObject);
                }
            }
            foreach (GameObject i in this.soulFly_list)
            {
                i.transform.parent = null;
                Destroy(i);
            }
        }

        /// <summary>
        /// Turns the AI on half a second later. m_state_timer starts at whatever it holds, 0 unless
        /// restored, so the first Battle frame usually expires at once and switches to Rest.
        /// </summary>
        private IEnumerator DelayStartAI()
        {
            yield return new WaitForSeconds(0.5f);
            this.isStartAI = true;
            this.m_state = DeathSprite_State.Battle;
            yield break;
        }

        /// <summary>
        /// Plays the death animation and makes heroes immune. ChangeBossUI makes living heroes
        /// attackable again when phase two begins.
        /// </summary>
        public override void BossDie()
        {
            base.BossDie();
            this.monsterAnim.die();
            for (int i = 0; i < this.ddSystem.heros.Count; i++)
            {
                if (this.ddSystem.heros[i] != null)
                {
                    this.ddSystem.heros[i].SetIsCanBeAttacked(false);
                }
            }
        }

        /// <summary>
        /// Spawns a sickle at the weapon bone, mirrored horizontally by the boss's facing, and
        /// hands it to SickleMoveProcess.
        /// </summary>
        [DoNotRenameAttribute]
        private void BornSickle()
        {
            GameObject sickle_obj = GameObject.Instantiate<GameObject>(this.sickle_prefab);
            Transform tf = base.transform.Find("noumenon/hand/finger/weapon");
            sickle_obj.transform.position = tf.position;
            Vector3 scale = sickle_obj.transform.localScale;
            scale.x *= this.monster.getDir();
            sickle_obj.transform.localScale = scale;
            base.StartCoroutine(SickleMoveProcess(sickle_obj));
        }

        /// <summary>
        /// Throws the sickle to target_pos, drops it, pans and shakes the camera, then raises the
        /// second-phase body. After 13.5 s more, the boss UI is switched and the phase-two AI is
        /// started.
        /// </summary>
        private IEnumerator SickleMoveProcess(GameObject sickle_obj)
        {
            yield return new WaitForEndOfFrame();
            // Flight time is the horizontal gap over 7 units/s. For example, a sickle at x 33 has
            // a gap of 14.5 and flies for about 2.07 s. A gap of zero or less skips the flight
            // loop entirely.
            float dis = this.target_pos.x - sickle_obj.transform.position.x;
            Transform sickle_noumenon = sickle_obj.transform.Find("noumenon");
            Transform sickle_shadow = sickle_obj.transform.Find("shadow");
            Vector3 shadowScale = sickle_shadow.transform.localScale;
            // Runs alongside the flight. After a 1 s delay, the camera drifts toward (38.2, 1) at
            // 2 units/s.
            base.StartCoroutine(MoveCameraProcess(new Vector2(38.2f, 1), 2f, 1));
            float x_speed = 7f;
            float fly_timer = 0f;
            float fly_time = dis / x_speed;
            while (fly_timer < fly_time)
            {
                if (sickle_obj.transform.position.x > 6)
                {
                    sickle_shadow.gameObject.SetActive(false);
                }
                Vector3 move_dir = target_pos - sickle_obj.transform.position;
                // Tripling y before normalizing spends more of the fixed 7 units/s on closing the
                // vertical gap. The sickle levels out with the target early and then travels
                // mostly horizontally.
                move_dir.y *= 3.0f;
                move_dir.z = 0;
                move_dir = move_dir.normalized;
                move_dir *= x_speed;
                sickle_obj.transform.position += move_dir * Time.deltaTime;
                Vector3 sickle_pos = sickle_noumenon.transform.localPosition;
                // The body rises on a half sine over the flight while the root moves. Its peak is
                // half the horizontal gap at the midpoint, for example 7.25 units for a gap of
                // 14.5.
                sickle_pos.y = Mathf.Sin(Mathf.PI * fly_timer / fly_time) * dis * 0.5f;
                sickle_noumenon.transform.localPosition = sickle_pos;
                sickle_noumenon.Rotate(0, 0, this.monster.getDir() * 600 * Time.deltaTime);

                // Shadow width follows |cos| of the spin angle but is held at a minimum of
                // 1.7/2.2, about 0.77. At 0° the width is full, and at 90° it is about 0.77 of the
                // original.
                float rotate_rotio = sickle_noumenon.localRotation.eulerAngles.z / 360;
                float scaleRotio = Mathf.Max(2.2f * Mathf.Abs(Mathf.Cos(rotate_rotio * Mathf.PI * 2)), 1.7f) / 2.2f;
                scaleRotio = scaleRotio > 0.5f ? scaleRotio : 0.5f;
                Vector3 new_shadowScale = shadowScale;
                new_shadowScale.x = shadowScale.x * scaleRotio;
                sickle_shadow.transform.localScale = new_shadowScale;

                fly_timer += Time.deltaTime;
                // Stops the flight early when within 0.1 units of the target, even if the flight
                // time has not run out.
                if (MyMath.Distance(target_pos, sickle_obj.transform.position) < 0.1f)
                {
                    Debug.LogWarning("arrive");
                    break;
                }

                yield return new WaitForEndOfFrame();
            }
            fly_timer = 0f;
            fly_time = 2f;
            // Fall phase. For 2 s the body drifts right at 1 unit/s and drops at 7 units/s, about
            // 2 units across and 14 down, while still spinning.
            while (fly_timer < fly_time)
            {
                Vector3 pos = sickle_noumenon.transform.position;
                pos.x += 1f * Time.deltaTime;
                pos.y -= 7f * Time.deltaTime;
                sickle_noumenon.transform.position = pos;
                sickle_noumenon.Rotate(0, 0, this.monster.getDir() * 600 * Time.deltaTime);
                fly_timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            // Arguments are target, speed and delay. The camera starts back toward (34.2, 1.8) at
            // 1 unit/s only after 8 s.
            base.StartCoroutine(MoveCameraProcess(new Vector2(34.2f, 1.8f), 1f, 8f));
            yield return new WaitForSeconds(0.5f);
            // Three shakes of growing length and strength (0.3, 0.5 and 0.7 s), each paired with a
            // joystick rumble of the same duration.
            this.ddSystem.camCtrl.Shake(0.300f, 0.050f);
            this.ddSystem.joystickCtrl.ShakeJoystick(0.300f, 0.45f, 0.45f);
            yield return new WaitForSeconds(0.8f);
            this.ddSystem.camCtrl.Shake(0.500f, 0.07f);
            this.ddSystem.joystickCtrl.ShakeJoystick(0.500f, 0.65f, 0.65f);
            yield return new WaitForSeconds(1.2f);
            this.ddSystem.camCtrl.Shake(0.700f, 0.1f);
            this.ddSystem.joystickCtrl.ShakeJoystick(0.700f);
            yield return new WaitForSeconds(1f);
            this.death_spirit_p2.GetComponent<AI_Boss_DeathSpiritFinal_MainBody>().Born();
            yield return new WaitForSeconds(13f);
            ChangeBossUI();
            yield return new WaitForSeconds(0.5f);
            this.death_spirit_p2.GetComponent<AI_Boss_DeathSpiritFinal_MainBody>().StartAI();
            yield break;
        }

        /// <summary>
        /// Waits delay seconds, then moves the camera toward to_pos by move_spd per second in x and
        /// y only. Converting to Vector2 drops z, so the camera keeps its depth. The move stops
        /// within 0.1 units or after 5 s, so at speed 2 it covers at most 10 units.
        /// </summary>
        private IEnumerator MoveCameraProcess(Vector3 to_pos, float move_spd, float delay)
        {
            yield return new WaitForSeconds(delay);
            float temp_timer = 0f;
            while (true)
            {
                Vector2 move_dir = to_pos - Camera.main.transform.position;
                move_dir = move_dir.normalized * move_spd * Time.deltaTime;
                Camera.main.transform.position += (Vector3)move_dir;
                if (MyMath.Distance(to_pos, Camera.main.transform.position) < 0.1f)
                {
                    break;
                }
                temp_timer += Time.deltaTime;
                if (temp_timer > 5f)
                {
                    break;
                }
                yield return new WaitForEndOfFrame();
            }
            yield break;
        }

        /// <summary>
        /// Switches the tracked boss in the stage controller and the boss UI to the phase-two body.
        /// It then re-enables damage for living heroes and returns input to the game layer, or to
        /// the game-over menu if the game has ended.
        /// </summary>
        private void ChangeBossUI()
        {
            BossStageCtrl bossStageCtrl = GameObject.Find("BossStageCtrl").GetComponent<BossStageCtrl>();
            List<Monster> boss_list = new List<Monster>();
            boss_list.Add(this.death_spirit_p2);
            UIMgr uimgr = GameObject.Find("UI_Root").GetComponent<UIMgr>();
            bossStageCtrl.ChanegBoss(boss_list);
            uimgr.bossUICtrl.ChangeBoss(boss_list);
            for (int i = 0; i < this.ddSystem.heros.Count; i++)
            {
                if (this.ddSystem.heros[i].IsAlive)
                {
                    this.ddSystem.heros[i].SetIsCanBeAttacked(true);
                }
            }
            if (GameSettingMgr.singleton.isGameOver)
            {
                this.ddSystem.inputCtrl.inputLayer = InputController.InputLayer.OverMenu;
            }
            else
            {
                this.ddSystem.inputCtrl.inputLayer = InputController.InputLayer.GAME;
            }
        }

        // Update is called once per frame
        private void Update()
        {
            // The checks run in order: the network view must be active, the AI must have started,
            // and the boss must not already be marked dead. Death handling below runs on every
            // client, before the master-client check.
            if (!this.photonView.isActived)
            {
                return;
            }
            if (!this.isStartAI)
            {
                return;
            }
            if (this.isBossDied)
            {
                return;
            }
            if (!this.monster.IsAlive)
            {
                this.isBossDied = true;
                // Gates are parented to temp_objs_layer in OnEventBornEvilGate, which is why
                // searching that layer finds them all here.
                Skill_Evil_Buillet_Gate[] gates = this.ddSystem.stageCtrl.cur_stage.temp_objs_layer.GetComponentsInChildren<Skill_Evil_Buillet_Gate>();
                foreach (Skill_Evil_Buillet_Gate i in gates)
                {
                    if (i != null)
                    {
                        i.DestorySelf();
                    }
                }
                for (int i = 0; i < this.ddSystem.heros.Count; i++)
                {
                    if (this.ddSystem.heros[i] != null)
                    {
                        this.ddSystem.heros[i].SetIsCanBeAttacked(false);
                    }
                }
                return;
            }
            // Runs on every client. It keeps the camera pinned to the arena except during a shake.
            if (cameraEffectCtrl != null)
            {
                if (!cameraEffectCtrl.IsShaking)
                {
                    Camera.main.transform.position = new Vector3(34.2f, 1.9f, -10);
                }
            }

            // Only the master client picks states, moves and casts. Other clients receive hazards
            // through the RPCs sent from the Evt callbacks.
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            if (this.ddSystem.isHerosDie())
            {
                return;
            }
            if (this.m_state == DeathSprite_State.Ready)
            {
                return;
            }
            // Rest keeps casting attacks but does not move. When the idle animation is playing and
            // the target is behind the boss, it turns around. When the timer runs out, Battle
            // begins for 3–5 s.
            if (this.m_state == DeathSprite_State.Rest)
            {
                this.monsterAnim.idle();
                UpdateCastSickleSlash();
                UpdateCastEvilBulletGate();
                UpdateNearbyExplosion();
                UpdateCastEvilLightning();
                if (this.monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.idle")
                    && this.move_target != null
                    && (this.move_target.position.x - this.transform.position.x) * this.monster.getDir() < 0)
                {
                    this.monster.moveHandler.needTurn = true;
                }
                this.m_state_timer -= Time.deltaTime;
                if (this.m_state_timer < 0f)
                {
                    this.m_state = DeathSprite_State.Battle;
                    this.m_state_timer = UnityEngine.Random.Range(3f, 5f);
                }
            }
            else if (this.m_state == DeathSprite_State.Battle)
            {
                // Battle moves and casts. When its timer runs out, the boss rests for 0.5–1.5 s.
                UpdateBattleMove();
                UpdateCastSickleSlash();
                UpdateCastEvilBulletGate();
                UpdateNearbyExplosion();
                UpdateCastEvilLightning();
                this.m_state_timer -= Time.deltaTime;
                if (this.m_state_timer < 0f)
                {
                    this.m_state = DeathSprite_State.Rest;
                    this.m_state_timer = UnityEngine.Random.Range(0.5f, 1.5f);
                }
            }
            // Keeps the boss inside the arena widened by 2 units in x and 0.5 in y, which is x 7
            // to 45 and y -4.85 to 0.5 with the default corners.
            UpdateAttackTargetList();
            Vector3 new_pos = this.transform.position;
            if (new_pos.x <= this.LB_corner.x - 2f)
            {
                new_pos.x = this.LB_corner.x - 2f;
            }
            else if (new_pos.x >= this.RT_corner.x + 2f)
            {
                new_pos.x = this.RT_corner.x + 2f;
            }
            if (new_pos.y <= this.LB_corner.y - 0.5f)
            {
                new_pos.y = this.LB_corner.y - 0.5f;
            }
            else if (new_pos.y >= this.RT_corner.y + 0.5f)
            {
                new_pos.y = this.RT_corner.y + 0.5f;
            }
            this.transform.position = new_pos;
        }

        /// <summary>
        /// Every 1–2 s, or whenever there is no target, the target is reconsidered. A dead one is
        /// dropped, an empty slot is filled with the nearest transform in the hero layer, and
        /// otherwise the boss may switch to a random transform within 6 units. Steering only
        /// happens while monsterAnim.move() returns true, and is written into the move handler as x
        /// and y offsets.
        /// </summary>
        private void UpdateBattleMove()
        {
            this.reset_move_target_timer -= Time.deltaTime;
            if (this.reset_move_target_timer < 0f || this.move_target == null)
            {
                if (this.reset_move_target_timer < 0f && this.move_target != null)
                {
                    Creature creature = this.move_target.GetComponent<Creature>();
                    if (creature != null && !creature.IsAlive)
                    {
                        this.move_target = null;
                    }
                }
                this.reset_move_target_timer = UnityEngine.Random.Range(1f, 2f);
                if (this.move_target == null)
                {
                    this.move_target = MyAI.getNearestTransform(this.ddSystem.stageCtrl.cur_stage.hero_layer, this.transform);
                }
                else
                {
                    Transform rtf = MyAI.getRandomTransformDiscovered(this.ddSystem.stageCtrl.cur_stage.hero_layer, this.transform, 6f);
                    if (rtf != null)
                    {
                        this.move_target = rtf;
                    }
                }
            }
            if (this.move_target == null)
            {
                return;
            }
            if (this.isNeedResetMoveP)
            {
                this.isNeedResetMoveP = false;
                this.isMoveToP = true;
                // Wants a point less than 8 units from the target and more than 3 from the boss.
                this.move_2_p = getSuitMoveP(this.move_target, 8f, 3f);
            }
            if (this.monsterAnim.move())
            {
                if (this.isMoveToP)
                {
                    float dis = MyMath.DistanceYHalf(this.move_2_p, this.transform.position);
                    Vector2 dir = this.move_2_p - (Vector2)this.transform.position;
                    // Weighting y by 4 before normalizing favours vertical travel. For example, a
                    // gap of (4, 1) becomes (4, 4), which steers at 45° instead of about 14°.
                    dir.y *= 4f;
                    dir = dir.normalized * this.monster.MoveSpeed * 1.2f;
                    this.monster.moveHandler.offset_x = dir.x;
                    this.monster.moveHandler.offset_y = dir.y;
                    if ((this.move_target.position.x - this.transform.position.x) * this.monster.getDir() < 0f)
                    {
                        this.monster.moveHandler.needTurn = true;
                    }
                    // Within 0.3 units the point counts as reached. There is a 60% chance to rest
                    // 0.6–1.5 s facing the target. Otherwise the next call approaches the target
                    // directly.
                    if (dis < 0.3f)
                    {
                        this.isMoveToP = false;
                        if (UnityEngine.Random.Range(0, 10) < 6)
                        {
                            this.m_state = DeathSprite_State.Rest;
                            this.m_state_timer = UnityEngine.Random.Range(0.6f, 1.5f);
                            turnToTransform(move_target);
                        }
                    }
                }
                else if (this.isMoveAway)
                {
                    Vector2 dir = (Vector2)(this.move_target.position - this.transform.position);
                    // Negating only x makes the boss back away horizontally while still closing in
                    // vertically. After 1–2 s there is a 50% chance to pick a new point to walk
                    // to.
                    dir.x *= -1f;
                    dir = dir.normalized * this.monster.MoveSpeed * 1f;
                    this.monster.moveHandler.offset_x = dir.x;
                    this.monster.moveHandler.offset_y = dir.y;
                    if ((this.move_target.position.x - this.transform.position.x) * this.monster.getDir() < 0f)
                    {
                        this.monster.moveHandler.needTurn = true;
                    }
                    this.moveAway_timer -= Time.deltaTime;
                    if (this.moveAway_timer < 0f)
                    {
                        this.isMoveAway = false;
                        this.moveAway_timer = 0f;
                        if (UnityEngine.Random.Range(0, 10) < 5)
                        {
                            this.isNeedResetMoveP = true;
                        }
                    }
                }
                else
                {
                    float dis = MyMath.DistanceYHalf(this.move_target.position, this.transform.position);
                    Vector2 dir = (Vector2)(this.move_target.position - this.transform.position);
                    dir.y *= 4f;
                    dir = dir.normalized * this.monster.MoveSpeed * 0.85f;
                    this.monster.moveHandler.offset_x = dir.x;
                    this.monster.moveHandler.offset_y = dir.y;
                    if ((this.move_target.position.x - this.transform.position.x) * this.monster.getDir() < 0f)
                    {
                        this.monster.moveHandler.needTurn = true;
                    }
                    // Within 2 units the boss either picks a new point, which happens 40% of the
                    // time and always when blocked, or backs off for 1–2 s.
                    if (dis < 2f)
                    {
                        if (UnityEngine.Random.Range(0, 10) < 4 || this.monster.moveHandler.isBlock())
                        {
                            this.isNeedResetMoveP = true;
                        }
                        else
                        {
                            this.isMoveAway = true;
                            this.moveAway_timer = UnityEngine.Random.Range(1f, 2f);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws up to 10 random grid points. It accepts the first one that is more than 2 units
        /// and less than away_2_targe_max from the target, more than away_2_self_min from the boss,
        /// and offset more than twice as far in x as in y. If none fits, it returns the arena
        /// centre, (26, -2.175) for the default corners.
        /// </summary>
        private Vector2 getSuitMoveP(Transform target, float away_2_targe_max, float away_2_self_min)
        {
            Vector2 re_p = Vector2.zero;
            for (int i = 0; i < 10; i++)
            {
                int index = UnityEngine.Random.Range(0, this.move_points_list.Count);
                re_p = this.move_points_list[index];
                float away_2_target = MyMath.DistanceYHalf(target.position, re_p);
                float x_away_2_target = Mathf.Abs(target.position.x - re_p.x);
                float y_away_2_target = Mathf.Abs(target.position.y - re_p.y);
                float away_2_self = MyMath.DistanceYHalf(this.transform.position, re_p);
                if (away_2_target < away_2_targe_max && away_2_target > 2f && away_2_self > away_2_self_min && (x_away_2_target > y_away_2_target * 2f))
                {
                    return re_p;
                }
            }
            return (this.LB_corner + this.RT_corner) / 2f;
        }

        /// <summary>
        /// Rebuilds the list at most once a second from every living Creature under the hero layer,
        /// not only heroes.
        /// </summary>
        private void UpdateAttackTargetList()
        {
            if (this.reset_target_list_timer > 0f)
            {
                this.reset_target_list_timer -= Time.deltaTime;
                return;
            }
            this.reset_target_list_timer = 1f;
            this.attack_target_list.Clear();
            for (int i = 0; i < this.ddSystem.stageCtrl.cur_stage.hero_layer.childCount; i++)
            {
                Transform tf = this.ddSystem.stageCtrl.cur_stage.hero_layer.GetChild(i);
                if (tf == null)
                {
                    continue;
                }
                Creature creature = tf.GetComponent<Creature>();
                if (creature == null || !creature.IsAlive)
                {
                    continue;
                }
                this.attack_target_list.Add(creature);
            }
        }

        /// <summary>
        /// Picks a random target as many times as the list is long. Because picks can repeat, a
        /// valid target may be missed in a given frame. The slash fires when a target is 1–4 units
        /// away horizontally and within 0.3 vertically. The next cooldown is the interval scaled by
        /// 0.8–1.2, for example 2.0–3.0 s at 2.5 s.
        /// </summary>
        private void UpdateCastSickleSlash()
        {
            if (!this.monsterAnim.isCanAtk())
            {
                return;
            }
            if (this.sickle_slash_timer > 0f)
            {
                this.sickle_slash_timer -= Time.deltaTime;
                return;
            }
            for (int i = 0; i < this.attack_target_list.Count; i++)
            {
                int index = UnityEngine.Random.Range(0, this.attack_target_list.Count);
                Creature target = this.attack_target_list[index];
                if (target == null || !target.IsAlive)
                {
                    continue;
                }
                float x_dis = Mathf.Abs(target.transform.position.x - this.transform.position.x);
                float y_dis = Mathf.Abs(target.transform.position.y - this.transform.position.y);
                if (x_dis > 1f && x_dis < 4f && y_dis < 0.3f)
                {
                    this.sickle_slash_timer = this.sickle_slash_interval * UnityEngine.Random.Range(0.8f, 1.2f);
                    turnToTransform(target.transform);
                    this.monsterAnim.attack0();
                    break;
                }
            }
        }

        /// <summary>
        /// Needs any living target, but the range test is on the boss's own distance from both gate
        /// points. After casting, the boss turns to face the arena's centre x.
        /// </summary>
        private void UpdateCastEvilBulletGate()
        {
            if (!this.monsterAnim.isCanAtk())
            {
                return;
            }
            if (this.evil_bullet_gate_timer > 0f)
            {
                this.evil_bullet_gate_timer -= Time.deltaTime;
                return;
            }
            for (int i = 0; i < this.attack_target_list.Count; i++)
            {
                int index = UnityEngine.Random.Range(0, this.attack_target_list.Count);
                Creature target = this.attack_target_list[index];
                if (target == null || !target.IsAlive)
                {
                    continue;
                }
                float gate_1_dis = MyMath.DistanceYHalf(this.transform.position, gate_1_pos);
                float gate_2_dis = MyMath.DistanceYHalf(this.transform.position, gate_2_pos);
                if (gate_1_dis > 1.5f && gate_2_dis > 1.5f)
                {
                    this.evil_bullet_gate_timer = this.evil_bullet_gate_interval * UnityEngine.Random.Range(0.8f, 1.2f);
                    this.monsterAnim.attack1();
                    if (((this.LB_corner.x + this.RT_corner.x) / 2f - this.transform.position.x) * this.monster.getDir() < 0f)
                    {
                        this.monster.moveHandler.needTurn = true;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Runs on the master only. It sends one random seed and the boss damage to every client,
        /// so each client builds gates with the same seeds.
        /// </summary>
        [DoNotRenameAttribute]
        private void EvtBornEvilGate()
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            photonView.RPC("OnEventBornEvilGate", RpcTarget.All, UnityEngine.Random.Range(int.MinValue, int.MaxValue), this.m_damageInfo.damage);
        }

        /// <summary>
        /// Casts when a sampled living target is more than 2 units away horizontally. The strike
        /// position is chosen later in EvtBornLightning.
        /// </summary>
        private void UpdateCastEvilLightning()
        {
            if (!this.monsterAnim.isCanAtk())
            {
                return;
            }
            if (this.evil_lightning_timer > 0f)
            {
                this.evil_lightning_timer -= Time.deltaTime;
                return;
            }
            for (int i = 0; i < this.attack_target_list.Count; i++)
            {
                int index = UnityEngine.Random.Range(0, this.attack_target_list.Count);
                Creature target = this.attack_target_list[index];
                if (target == null || !target.IsAlive)
                {
                    continue;
                }
                float dis = Mathf.Abs(target.transform.position.x - this.transform.position.x);
                if (dis > 2f)
                {
                    this.evil_lightning_timer = this.evil_lightning_interval * UnityEngine.Random.Range(0.8f, 1.2f);
                    this.monsterAnim.skill();
                    break;
                }
            }
        }

        /// <summary>
        /// The position is chosen on the master and sent as is. Every fourth strike lands on a
        /// random hero's spot, or on the boss if that slot is null. Other strikes take x from 7 to
        /// 45. Outside the inner x band, y stays 0.8 inside the arena (-3.55 to -0.8). Inside the
        /// band, y may go 0.2 beyond it (-4.55 to 0.2).
        /// </summary>
        [DoNotRenameAttribute]
        private void EvtBornLightning()
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            Vector2 born_p = Vector2.zero;
            this.lightning_step++;
            if (this.lightning_step % 4 == 0)
            {
                int hero_index = UnityEngine.Random.Range(0, this.ddSystem.heros.Count);
                if (this.ddSystem.heros[hero_index] != null)
                {
                    born_p = this.ddSystem.heros[hero_index].transform.position;
                }
                else
                {
                    born_p = this.transform.position;
                }
            }
            else
            {
                born_p.x = UnityEngine.Random.Range(this.LB_corner.x - 2f, this.RT_corner.x + 2f);
                if (born_p.x <= this.LB_corner.x || born_p.x >= this.RT_corner.x)
                {
                    born_p.y = UnityEngine.Random.Range(this.LB_corner.y + 0.8f, this.RT_corner.y - 0.8f);
                }
                else
                {
                    born_p.y = UnityEngine.Random.Range(this.LB_corner.y - 0.2f, this.RT_corner.y + 0.2f);
                }
            }
            photonView.RPC("OnEventBornLightning", RpcTarget.All, born_p, this.m_damageInfo.damage);
        }

        private void UpdateNearbyExplosion()
        {
            if (!this.monsterAnim.isCanAtk())
            {
                return;
            }
            if (this.nearby_explosion_timer > 0f)
            {
                this.nearby_explosion_timer -= Time.deltaTime;
                return;
            }
            for (int i = 0; i < this.attack_target_list.Count; i++)
            {
                int index = UnityEngine.Random.Range(0, this.attack_target_list.Count);
                Creature target = this.attack_target_list[index];
                if (target == null || !target.IsAlive)
                {
                    continue;
                }
                float x_dis = Mathf.Abs(target.transform.position.x - this.transform.position.x);
                float y_dis = Mathf.Abs(target.transform.position.y - this.transform.position.y);
                if (x_dis < 2.5f && y_dis < 0.4f)
                {
                    this.nearby_explosion_timer = this.nearby_explosion_interval * UnityEngine.Random.Range(0.8f, 1.2f);
                    turnToTransform(target.transform);
                    this.monsterAnim.attack2();
                    break;
                }
            }
        }

        /// <summary>
        /// Sends only a seed. Each client derives the same explosion pattern from it in
        /// OnEventNearbyExplosion.
        /// </summary>
        [DoNotRenameAttribute]
        private void EvtBornNearbyExplosion()
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            photonView.RPC("OnEventNearbyExplosion", RpcTarget.All, UnityEngine.Random.Range(int.MinValue, int.MaxValue));
        }

        /// <summary>
        /// Seeding Unity's shared random generator makes every client's 20% rolls over the grid
        /// choose the same points. The grid is built the same way on each client, so this holds.
        /// The global generator stays seeded afterwards. Six blasts ring the boss, placed by
        /// facing, and about 100 of the roughly 509 grid points also explode.
        /// </summary>
        [PunRPC]
        protected void OnEventNearbyExplosion(int seed)
        {
            UnityEngine.Random.InitState(seed);
            int dir = this.monster.getDir();
            Vector3[] born_p_arr = new Vector3[6];
            born_p_arr[0] = new Vector3(1.5f * dir, 0) + this.transform.position;
            born_p_arr[1] = new Vector3(0.75f * dir, 0.4f) + this.transform.position;
            born_p_arr[2] = new Vector3(0.75f * dir, -0.4f) + this.transform.position;
            born_p_arr[3] = new Vector3(-0.75f * dir, 0.4f) + this.transform.position;
            born_p_arr[4] = new Vector3(-0.75f * dir, -0.4f) + this.transform.position;
            born_p_arr[5] = new Vector3(-1.5f * dir, 0) + this.transform.position;
            for (int index = 0; index < 6; index++)
            {
                OnEventBornEvilExplosion(born_p_arr[index], this.m_damageInfo.damage);
            }
            for (int i = 0; i < this.move_points_list.Count; i++)
            {
                int rd = UnityEngine.Random.Range(0, 100);
                if (rd < 20)
                {
                    OnEventBornEvilExplosion(this.move_points_list[i], this.m_damageInfo.damage);
                }
            }
        }

        /// <summary>
        /// Takes a pooled or created effect by name from the effects manager, places it, and stamps
        /// the given damage and the enemy damage tag on it. It is called locally, not through the
        /// network.
        /// </summary>
        private void OnEventBornEvilExplosion(Vector2 born_p, int explosion_damage)
        {
            GameObject ins_obj = ddSystem.effectsMgr.getEffectByName("demon_power_explode");
            ins_obj.transform.position = born_p;
            DamageInfo dmgInfo = ins_obj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            dmgInfo.damage = explosion_damage;
            dmgInfo.tag = "eDamage_collider";
        }

        /// <summary>
        /// Runs on every client with the master's position and damage.
        /// </summary>
        [PunRPC]
        protected void OnEventBornLightning(Vector2 born_p, int lightning_damage)
        {
            GameObject ins_obj = ddSystem.effectsMgr.getEffectByName("lightning_evil");
            ins_obj.transform.position = born_p;
            DamageInfo lightning_dmgInfo = ins_obj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            lightning_dmgInfo.damage = lightning_damage;
            lightning_dmgInfo.tag = "eDamage_collider";
        }

        /// <summary>
        /// Builds two stationary gates at the fixed points under temp_objs_layer, owned by this
        /// view as an Enemy. The second gate uses seed+1000, which gives it a different pattern
        /// that still matches across clients. Near int.MaxValue, this sum wraps around in C#'s
        /// default unchecked arithmetic.
        /// </summary>
        [PunRPC]
        protected void OnEventBornEvilGate(int seed, int bullet_damage)
        {
            GameObject gate_1 = GameObject.Instantiate<GameObject>(this.evil_bullet_gate_prefab);
            gate_1.transform.position = this.gate_1_pos;
            gate_1.transform.parent = this.ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            Skill_Evil_Buillet_Gate gate_1_cmp = gate_1.GetComponent<Skill_Evil_Buillet_Gate>();
            gate_1_cmp.BroadcastMessage("MsgSetupOwner", base.photonView.ViewID);
            gate_1_cmp.BroadcastMessage("MsgSetupOwnerType", Creature.CreatureType.Enemy);
            gate_1_cmp.setSeed(seed);
            gate_1_cmp.move_speed = 0f;
            DamageInfo gate_1_dmgInfo = gate_1.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            gate_1_dmgInfo.damage = bullet_damage;
            gate_1_dmgInfo.tag = "eDamage_collider";

            GameObject gate_2 = GameObject.Instantiate<GameObject>(this.evil_bullet_gate_prefab);
            gate_2.transform.position = this.gate_2_pos;
            gate_2.transform.parent = this.ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            Skill_Evil_Buillet_Gate gate_2_cmp = gate_2.GetComponent<Skill_Evil_Buillet_Gate>();
            gate_2_cmp.BroadcastMessage("MsgSetupOwner", base.photonView.ViewID);
            gate_2_cmp.BroadcastMessage("MsgSetupOwnerType", Creature.CreatureType.Enemy);
            gate_2_cmp.setSeed(seed + 1000);
            gate_2_cmp.move_speed = 0f;
            DamageInfo gate_2_dmgInfo = gate_2.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            gate_2_dmgInfo.damage = bullet_damage;
            gate_2_dmgInfo.tag = "eDamage_collider";
        }

        /// <summary>
        /// Requests a turn when the target lies on the opposite side from the current facing, which
        /// is when the product of the facing and the x gap is negative.
        /// </summary>
        private void turnToTransform(Transform t)
        {
            if (this.monster.getDir() * (t.position.x - this.transform.position.x) < 0f)
            {
                this.monster.moveHandler.needTurn = true;
            }
        }

        /// <summary>
        /// Stores the state machine, the cutscene counters, the movement flags and every attack
        /// timer under string keys. RestoreState reads the same keys back. move_target, the target
        /// list and the intervals are not stored, and the list is rebuilt by the one-second
        /// refresh.
        /// </summary>
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("isBossDied", this.isBossDied);
            saveDict.SetAttribute("m_state", (int)this.m_state);
            saveDict.SetAttribute("m_state_timer", this.m_state_timer);
            saveDict.SetAttribute("isStartAI", this.isStartAI);
            saveDict.SetAttribute("flyAnim1_over_num", this.flyAnim1_over_num);
            saveDict.SetAttribute("flyAnim2_over_num", this.flyAnim2_over_num);
            saveDict.SetAttribute("target_pos", this.target_pos);
            saveDict.SetAttribute("reset_move_target_timer", this.reset_move_target_timer);
            saveDict.SetAttribute("isMoveToP", this.isMoveToP);
            saveDict.SetAttribute("isNeedResetMoveP", this.isNeedResetMoveP);
            saveDict.SetAttribute("isMoveAway", this.isMoveAway);
            saveDict.SetAttribute("moveAway_timer", this.moveAway_timer);
            saveDict.SetAttribute("move_2_p", (Vector3)this.move_2_p);
            saveDict.SetAttribute("reset_target_list_timer", this.reset_target_list_timer);
            saveDict.SetAttribute("sickle_slash_timer", this.sickle_slash_timer);
            saveDict.SetAttribute("evil_bullet_gate_timer", this.evil_bullet_gate_timer);
            saveDict.SetAttribute("evil_lightning_timer", this.evil_lightning_timer);
            saveDict.SetAttribute("lightning_step", this.lightning_step);
            saveDict.SetAttribute("nearby_explosion_timer", this.nearby_explosion_timer);
        }

        /// <summary>
        /// Reads back the keys written by SetSaveState. The state enum is restored through an int,
        /// and move_2_p through a Vector3 whose z is dropped.
        /// </summary>
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("isBossDied", out this.isBossDied);
            int m_state;
            saveDict.TryGetAttribute("m_state", out m_state);
            this.m_state = (DeathSprite_State)m_state;
            saveDict.TryGetAttribute("m_state_timer", out this.m_state_timer);
            saveDict.TryGetAttribute("isStartAI", out this.isStartAI);
            saveDict.TryGetAttribute("flyAnim1_over_num", out this.flyAnim1_over_num);
            saveDict.TryGetAttribute("flyAnim2_over_num", out this.flyAnim2_over_num);
            saveDict.TryGetAttribute("target_pos", ref this.target_pos);
            saveDict.TryGetAttribute("reset_move_target_timer", out this.reset_move_target_timer);
            saveDict.TryGetAttribute("isMoveToP", out this.isMoveToP);
            saveDict.TryGetAttribute("isNeedResetMoveP", out this.isNeedResetMoveP);
            saveDict.TryGetAttribute("isMoveAway", out this.isMoveAway);
            saveDict.TryGetAttribute("moveAway_timer", out this.moveAway_timer);
            Vector3 move_2_p = default(Vector3);
            saveDict.TryGetAttribute("move_2_p", ref move_2_p);
            this.move_2_p = move_2_p;
            saveDict.TryGetAttribute("reset_target_list_timer", out this.reset_target_list_timer);
            saveDict.TryGetAttribute("sickle_slash_timer", out this.sickle_slash_timer);
            saveDict.TryGetAttribute("evil_bullet_gate_timer", out this.evil_bullet_gate_timer);
            saveDict.TryGetAttribute("evil_lightning_timer", out this.evil_lightning_timer);
            saveDict.TryGetAttribute("lightning_step", out this.lightning_step);
            saveDict.TryGetAttribute("nearby_explosion_timer", out this.nearby_explosion_timer);
        }
    }
}
