/*
 * Drives a shadow copy of a networked hero that replays the hero's state about one second late. On
 * its first Update it finds the hero through Photon by network id, clones the hero's animator
 * controller, weapons and sprites, and takes the hero's team. Each later frame it records a
 * Hero_Memory snapshot of the hero's animation state, position, damage values, body height and
 * facing, ages the queued snapshots, and applies and removes those older than one second. It also
 * re-copies the controller, clothes sprites or weapons when the hero's differ, and hides itself
 * while the hero's clothes are hidden outside special actions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using OPS.Obfuscator.Attribute;
namespace Solvenex
{
    public class Hero_Phatom : MonoBehaviour
    {
        public Material hero_phantom_material;
        /// <summary>
        /// Hash of the animator bool parameter, computed once and shared by every instance; it is
        /// used both to read the hero's value and to write the copy's.
        /// </summary>
        private static int sp_move_hash = Animator.StringToHash("sp_move");
        private DDSystem ddSystem;
        [System.NonSerialized]
        public Transform hero_transform;
        public int hero_net_id;
        private Animator hero_animator;
        private DamageInfo hero_damageInfo;
        private Extra_DamageObject hero_extraObj;
        private Transform hero_noumenon;
        private Entity hero_ent;
        private SpriteRenderer hero_clothes_sr;
        private Transform hero_lWeapon;
        private Transform hero_rWeapon;
        private HeroAnim hero_anim;

        private Animator phantom_animator;
        private DamageInfo phantom_damageInfo;
        private Extra_DamageObject phantom_extraObj;
        private Transform phantom_noumenon;
        private Entity phantom_ent;
        private SpriteRenderer phantom_clothes_sr;
        private Transform phantom_lWeapon;
        private Transform phantom_rWeapon;

        /// <summary>
        /// Snapshots in recording order: index 0 is the oldest and is replayed first, and new ones
        /// are appended at the end.
        /// </summary>
        private List<Hero_Memory> hero_memories;
        /// <summary>
        /// Blocks here are taken from the end of the list before a new block is allocated.
        /// </summary>
        private List<Hero_Memory> hero_memories_reusable;
        private float changeAnimatorTimer = 0.5f;   //动画切换计数器

        private bool isChangingAnimator;
        /// <summary>
        /// False until the first Update, which runs InitPhatom instead of the normal per-frame
        /// work.
        /// </summary>
        private bool isInit;

        /// <summary>
        /// Caches the copy's own components by fixed child paths (noumenon, body/clothes,
        /// Lhand/Lweapon, Rhand/Rweapon), so those paths must exist in the prefab.
        /// </summary>
        private void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            phantom_animator = GetComponent<Animator>();
            phantom_damageInfo = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            phantom_extraObj = GetComponent<Extra_DamageObject>();
            phantom_noumenon = transform.Find("noumenon");
            phantom_ent = GetComponent<Entity>();
            phantom_clothes_sr = transform.Find("noumenon/body/clothes").GetComponent<SpriteRenderer>();
            phantom_lWeapon = transform.Find("noumenon/Lhand/Lweapon");
            phantom_rWeapon = transform.Find("noumenon/Rhand/Rweapon");
            // The particle list needs at least two entries; the one at index 1 starts when the
            // copy spawns.
            GetComponent<ParticlePlayEvent>().particle_System[1].Play();

            GetComponent<Animator>().Play("idle", 0, 0);
            // Updating the animator right after Play applies the idle pose at once rather than on
            // the next animator pass.
            GetComponent<Animator>().Update(Time.deltaTime);
        }
        private void InitPhatom()
        {
            isInit = true;

            // Resolves the hero through its PhotonView id and replaces the transform set at spawn;
            // that view must exist by the copy's first Update.
            hero_transform = PhotonView.Find(hero_net_id).transform;
            hero_animator = hero_transform.GetComponent<Animator>();
            hero_damageInfo = hero_transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            hero_extraObj = hero_transform.GetComponent<Extra_DamageObject>();
            hero_noumenon = hero_transform.Find("noumenon");
            hero_ent = hero_transform.GetComponent<Entity>();
            hero_clothes_sr = hero_transform.Find("noumenon/body/clothes").GetComponent<SpriteRenderer>();
            hero_lWeapon = hero_transform.Find("noumenon/Lhand/Lweapon");
            hero_rWeapon = hero_transform.Find("noumenon/Rhand/Rweapon");
            hero_anim = hero_transform.GetComponent<HeroAnim>();



            hero_memories = new List<Hero_Memory>();
            hero_memories_reusable = new List<Hero_Memory>();

            phantom_damageInfo.attacker_team_type = hero_transform.GetComponent<Creature>().MyTeamType;

            Vector3 initPos = hero_transform.position;
            // This 0.02 raise matches the one added to every recorded position, so the starting
            // height and the replayed heights agree.
            initPos.y += 0.02f;
            transform.position = initPos;
            transform.parent = ddSystem.stageCtrl.cur_stage.other_layer;

            if (phantom_animator == null)
            {
                phantom_animator = GetComponent<Animator>();
            }
            phantom_animator.Play("idle", 0, 0.0f);
            phantom_animator.Update(Time.deltaTime);

            // 清空武器
            ResetWeaponPos();

            // 更改动画机
            phantom_animator.runtimeAnimatorController = Instantiate(hero_animator.runtimeAnimatorController);
            // Instantiate appends "(Clone)" to the name. Copying the hero's name back keeps the
            // name check in Update from seeing the two controllers as different and swapping again
            // every frame.
            phantom_animator.runtimeAnimatorController.name = hero_animator.runtimeAnimatorController.name;

            // 刷新武器
            RefreshWeapon();
            RefreshArmor();
        }
        void Update()
        {
            if (!isInit)
            {
                InitPhatom();
                return;
            }

            if (!isInit) return;
            if(hero_transform == null) return;

            // 如果游戏暂停
            if (Time.deltaTime == 0f) return;

            if (phantom_ent.isWatingDestroySelf)
            {
                return;
            }

            // While the hero's clothes renderer is inactive or disabled and the hero is not in a
            // special action, the copy hides its children and returns before recording or aging
            // snapshots. The queue therefore pauses and resumes where it stopped.
            if (!hero_clothes_sr.gameObject.activeInHierarchy || !hero_clothes_sr.enabled)
            {
                if (!hero_anim.isSpecialAction())
                {
                    // 隐藏所有子物体
                    for (int visual_child_index = 0; visual_child_index < transform.childCount; visual_child_index++)
                    {
                        transform.GetChild(visual_child_index).gameObject.SetActive(false);
                    }
                    return;
                }
            }




            // 显示所有子物体
            for (int visual_child_index = 0; visual_child_index < transform.childCount; visual_child_index++)
            {
                transform.GetChild(visual_child_index).gameObject.SetActive(true);
            }


            // 时间增长
            for (int i = 0; i < hero_memories.Count; i++)
            {
                hero_memories[i].pass_timer += Time.deltaTime;
            }
            Hero_Memory cur_mem = null;
            if (hero_memories_reusable.Count == 0)
            {
                // 创建记忆块
                cur_mem = new Hero_Memory();
            }
            else
            {
                cur_mem = hero_memories_reusable[hero_memories_reusable.Count - 1];
                hero_memories_reusable.RemoveAt(hero_memories_reusable.Count - 1);
            }
            if (cur_mem != null)
            {
                cur_mem.isCanReused = false;
                cur_mem.pass_timer = 0;

                // 记录状态
                cur_mem.action_hash = hero_animator.GetCurrentAnimatorStateInfo(0).fullPathHash;
                cur_mem.sp_move = hero_animator.GetBool(sp_move_hash);
                Vector3 curPos = hero_transform.position;
                // The same 0.02 raise as in InitPhatom is added at record time, so replay can
                // assign the position directly.
                curPos.y += 0.02f;
                cur_mem.position = curPos;
                cur_mem.extra_obj = hero_extraObj.extra_damageObject;
                cur_mem.damageInfo_damage = hero_damageInfo.damage;
                cur_mem.damageInfo_hardvalue = hero_damageInfo.hard_value;
                cur_mem.damageInfo_damageWidth = hero_damageInfo.damage_width;
                cur_mem.damageInfo_backdist = hero_damageInfo.back_dis;
                cur_mem.damageInfo_fellDownDist = hero_damageInfo.fell_dowm_dis;
                cur_mem.damageInfo_attackEeffect = hero_damageInfo.attack_effect;
                cur_mem.noumenon_height = hero_noumenon.localPosition.y;
                cur_mem.face_dir = hero_ent.getDir();
                hero_memories.Add(cur_mem);
            }
            // 还原状态
            while (hero_memories.Count > 0 && hero_memories[0].pass_timer > 1)
            {
                Hero_Memory temp_mem = hero_memories[0];
                // Animation, position and damage are copied only while the first child is active;
                // body height and facing below are applied either way.
                if (transform.GetChild(0).gameObject.activeInHierarchy)
                {
                    // A state change is asked for only when the copy is not already in the
                    // recorded state, so the same state is not requested again each frame.
                    if (phantom_animator.GetCurrentAnimatorStateInfo(0).fullPathHash != temp_mem.action_hash)
                    {
                        changeToState(temp_mem.action_hash);
                    }

                    phantom_animator.SetBool(sp_move_hash, temp_mem.sp_move);
                    transform.position = temp_mem.position;
                    phantom_extraObj.extra_damageObject = temp_mem.extra_obj;
                    // The copy's hits are weaker than the hero's. Damage is scaled by 0.4 and hard
                    // value by 0.3, both truncated toward zero, so damage 25 becomes 10 and hard
                    // value 7 becomes 2. Knockback is scaled by 0.3 and fall-down distance by 0.8.
                    phantom_damageInfo.damage = (int)(temp_mem.damageInfo_damage * 0.4f);
                    phantom_damageInfo.hard_value = (int)(temp_mem.damageInfo_hardvalue * 0.3f);
                    phantom_damageInfo.damage_width = temp_mem.damageInfo_damageWidth;
                    phantom_damageInfo.back_dis = temp_mem.damageInfo_backdist * 0.3f;
                    phantom_damageInfo.fell_dowm_dis = temp_mem.damageInfo_fellDownDist * 0.8f;
                    phantom_damageInfo.attack_effect = temp_mem.damageInfo_attackEeffect;
                }

                // Only the y of the noumenon's local position takes the recorded body height; x
                // and z keep their current values.
                Vector3 temp_pos = phantom_noumenon.localPosition;
                temp_pos.y = temp_mem.noumenon_height;
                phantom_noumenon.localPosition = temp_pos;
                phantom_ent.changeDir(temp_mem.face_dir);

                // Removing from the front keeps index 0 as the oldest remaining snapshot for the
                // loop condition.
                hero_memories.RemoveAt(0);
            }


            // 使之与双生体保持同步
            // 检测动画机
            if (!phantom_animator.runtimeAnimatorController.name.Equals(hero_animator.runtimeAnimatorController.name) && !isChangingAnimator)
            {
                phantom_animator.Play("idle", 0, 0.0f);
                // Update(0) applies the idle pose without advancing time, before the weapons are
                // reset and the controller replaced.
                phantom_animator.Update(0);

                // 清空武器
                ResetWeaponPos();

                // 更改动画机
                phantom_animator.runtimeAnimatorController = (AnimatorOverrideController)Instantiate(hero_animator.runtimeAnimatorController);
                phantom_animator.runtimeAnimatorController.name = hero_animator.runtimeAnimatorController.name;

                // 刷新武器
                RefreshWeapon();
                // Rebind rebuilds the animator's bindings against the new controller and the
                // freshly copied weapon objects.
                phantom_animator.Rebind();
            }
            

            // 检测皮肤
            if (!hero_clothes_sr.sprite.name.Equals(phantom_clothes_sr.sprite.name))
            {
                RefreshArmor();
            }

            // 检测武器
            bool need_refresh_weapon = false;
            for (int i = 0; i < phantom_lWeapon.childCount; i++)
            {
                bool has_same = false;
                Transform child_transform = phantom_lWeapon.GetChild(i);
                for (int j = 0; j < hero_lWeapon.childCount; j++)
                {
                    if (child_transform.name.Equals(hero_lWeapon.GetChild(j).name))
                    {
                        has_same = true;
                        break;
                    }
                }
                if (!has_same)
                {
                    need_refresh_weapon = true;
                    break;
                }
            }
            if (!need_refresh_weapon)
            {
                for (int i = 0; i < phantom_rWeapon.childCount; i++)
                {
                    bool has_same = false;
                    Transform child_transform = phantom_rWeapon.GetChild(i);
                    for (int j = 0; j < hero_rWeapon.childCount; j++)
                    {
                        if (child_transform.name.Equals(hero_rWeapon.GetChild(j).name))
                        {
                            has_same = true;
                            break;
                        }
                    }
                    if (!has_same)
                    {
                        need_refresh_weapon = true;
                        break;
                    }
                }
            }
            if (need_refresh_weapon)
            {
                // 刷新武器
                RefreshWeapon();
            }
        }

        private IEnumerator ChangeAnimatorTimer()
        {

            phantom_animator.Play("idle", 0, 0.0f);
            phantom_animator.Update(0);

            // 清空武器
            ResetWeaponPos();

            // 更改动画机
            phantom_animator.runtimeAnimatorController = (AnimatorOverrideController)Instantiate(hero_animator.runtimeAnimatorController);
            phantom_animator.runtimeAnimatorController.name = hero_animator.runtimeAnimatorController.name;

            // 刷新武器
            RefreshWeapon();
            phantom_animator.Rebind();

            isChangingAnimator = false;

            yield return new WaitForEndOfFrame();
            isChangingAnimator = false;
        }

        /// <summary>
        /// 刷新武器，即销毁本身武器，复制出主角武器
        /// </summary>
        private void RefreshWeapon()
        {
            // Children are detached before Destroy because Destroy removes them only at the end of
            // the frame. Detaching lowers childCount at once, and i-- keeps the index on the child
            // that slid into this slot. Example with Leffect, sword, shield: index 0 keeps
            // Leffect, index 1 removes sword, then shield moves to index 1 and is removed next.
            for (int i = 0; i < phantom_lWeapon.childCount; i++)
            {
                Transform child_transform = phantom_lWeapon.GetChild(i);
                if (!child_transform.name.Equals("Leffect"))
                {
                    child_transform.parent = null;
                    Destroy(child_transform.gameObject);
                    i--;
                }
            }
            for (int i = 0; i < phantom_rWeapon.childCount; i++)
            {
                Transform child_transform = phantom_rWeapon.GetChild(i);
                if (!child_transform.name.Equals("Reffect"))
                {
                    child_transform.parent = null;
                    Destroy(child_transform.gameObject);
                    i--;
                }
            }

            phantom_animator.Play("idle", 0, 0.0f);
            phantom_animator.Update(Time.deltaTime);

            // 清空武器
            ResetWeaponPos();

            for (int i = 0; i < hero_lWeapon.childCount; i++)
            {
                Transform child_transform = hero_lWeapon.GetChild(i);
                if (!child_transform.name.Equals("Leffect"))
                {
                    GameObject obj = Instantiate(child_transform.gameObject);
                    // Dropping Instantiate's "(Clone)" suffix is what lets the same-name weapon
                    // check in Update match this clone.
                    obj.transform.name = child_transform.name;
                    obj.transform.parent = phantom_lWeapon;
                    // Each weapon sits at its holder's origin and takes the hero's local rotation
                    // and scale.
                    obj.transform.localPosition = Vector3.zero;
                    obj.transform.localRotation = child_transform.localRotation;
                    obj.transform.localScale = child_transform.localScale;
                }
            }
            for (int i = 0; i < hero_rWeapon.childCount; i++)
            {
                Transform child_transform = hero_rWeapon.GetChild(i);
                if (!child_transform.name.Equals("Reffect"))
                {
                    GameObject obj = Instantiate(child_transform.gameObject);
                    obj.transform.name = child_transform.name;
                    obj.transform.parent = phantom_rWeapon;
                    obj.transform.localPosition = Vector3.zero;
                    obj.transform.localRotation = child_transform.localRotation;
                    obj.transform.localScale = child_transform.localScale;
                }
            }
            // 武器重复plus-silhouette材质
            SpriteRenderer[] wepen_Arr_l = phantom_lWeapon.GetComponentsInChildren<SpriteRenderer>();
            for (int i = 0; i < wepen_Arr_l.Length; i++)
            {
                wepen_Arr_l[i].material = hero_phantom_material;
            }
            SpriteRenderer[] wepen_Arr_r = phantom_rWeapon.GetComponentsInChildren<SpriteRenderer>();
            for (int i = 0; i < wepen_Arr_r.Length; i++)
            {
                wepen_Arr_r[i].material = hero_phantom_material;
            }
        }
        /// <summary>
        /// 刷新皮肤，使双生体与主角相同
        /// </summary>
        private void RefreshArmor()
        {
            // Pairs renderers by "parent name/object name" and copies the sprite, enabled flag and
            // active state from hero to copy. Both arrays leave out inactive objects, so an
            // inactive renderer on the copy is not found here and stays inactive. If several hero
            // renderers share a key, the last one wins.
            SpriteRenderer[] hero_sr_Arr = hero_transform.GetComponentsInChildren<SpriteRenderer>();
            SpriteRenderer[] phantom_sr_Arr = transform.GetComponentsInChildren<SpriteRenderer>();
            for (int i = 0; i < phantom_sr_Arr.Length; i++)
            {
                string str1 = phantom_sr_Arr[i].transform.parent.name + "/" + phantom_sr_Arr[i].transform.name;
                for (int j = 0; j < hero_sr_Arr.Length; j++)
                {
                    string str2 = hero_sr_Arr[j].transform.parent.name + "/" + hero_sr_Arr[j].transform.name;
                    if (str1.Equals(str2))
                    {
                        phantom_sr_Arr[i].sprite = hero_sr_Arr[j].sprite;
                        phantom_sr_Arr[i].enabled = hero_sr_Arr[j].enabled;
                        phantom_sr_Arr[i].gameObject.SetActive(hero_sr_Arr[j].gameObject.activeSelf);
                    }
                }
            }
        }

        // 清空武器
        public void ResetWeaponPos()
        {
            // Zeroes only x and y of both weapon holders' local positions and keeps z.
            Vector3 pos = phantom_lWeapon.localPosition;
            pos.x = 0;
            pos.y = 0;
            phantom_lWeapon.localPosition = pos;

            pos = phantom_rWeapon.localPosition;
            pos.x = 0;
            pos.y = 0;
            phantom_rWeapon.localPosition = pos;
        }

        public void ClearMemory()
        {
            // Drops every queued snapshot, so the copy replays nothing until a second of new
            // history has built up. CloakOfShadows calls this before a stage change.
            hero_memories.Clear();
        }

        /// <summary>
        /// Maps a recorded full-path hash to a state of the copy's own animator by comparing it
        /// with the hashes of known base-layer paths, including those nested under attack and
        /// skill. Returns at once while isChangingAnimator is set.
        /// </summary>
        private void changeToState(int action_hash)
        {
            if (isChangingAnimator) return;
            

            if (action_hash == Animator.StringToHash("Base Layer.idle"))
            {
                // Cross-fades over 0.1 s, but only when layer 0 is not already in a transition, so
                // a running transition finishes first.
                if (!phantom_animator.IsInTransition(0))
                    phantom_animator.CrossFade("idle", 0.1f);
            }
            else if (action_hash == Animator.StringToHash("Base Layer.move"))
            {
                if (!phantom_animator.IsInTransition(0))
                    phantom_animator.CrossFade("move", 0.1f);
            }
            else if (action_hash == Animator.StringToHash("Base Layer.run"))
            {
                if (!phantom_animator.IsInTransition(0))
                    phantom_animator.CrossFade("run", 0.1f);
            }
            else if (action_hash == Animator.StringToHash("Base Layer.jump"))
            {
                if (!phantom_animator.IsInTransition(0))
                    phantom_animator.CrossFade("jump", 0.1f);
            }
            else if (action_hash == Animator.StringToHash("Base Layer.attack.attackA"))
            {
                if (!phantom_animator.IsInTransition(0))
                    phantom_animator.CrossFade("attackA", 0.1f);
            }
            else if (action_hash == Animator.StringToHash("Base Layer.attack.attackAA"))
            {
                if (!phantom_animator.IsInTransition(0))
                    phantom_animator.CrossFade("attackAA", 0.1f);
            }
            else if (action_hash == Animator.StringToHash("Base Layer.attack.attackAAA"))
            {
                if (!phantom_animator.IsInTransition(0))
                    phantom_animator.CrossFade("attackAAA", 0.1f);
            }
            else if (action_hash == Animator.StringToHash("Base Layer.attack.attackAAAA"))
            {
                if (!phantom_animator.IsInTransition(0))
                    phantom_animator.CrossFade("attackAAAA", 0.1f);
            }
            else if (action_hash == Animator.StringToHash("Base Layer.dashAttack"))
            {
                if (!phantom_animator.IsInTransition(0))
                    phantom_animator.CrossFade("dashAttack", 0.1f);
            }
            else if (action_hash == Animator.StringToHash("Base Layer.jump_attack"))
            {
                if (!phantom_animator.IsInTransition(0))
                {
                    // Does not start jump_attack again while the copy is already in
                    // jump_attack_end.
                    if (phantom_animator.GetCurrentAnimatorStateInfo(0).fullPathHash != Animator.StringToHash("Base Layer.jump_attack_end"))
                        phantom_animator.CrossFade("jump_attack", 0.1f);
                }
                    
            }
            else if (action_hash == Animator.StringToHash("Base Layer.specialAction"))
            {
                if (!phantom_animator.IsInTransition(0))
                    phantom_animator.CrossFade("specialAction", 0.1f);
            }
            else if (action_hash == Animator.StringToHash("Base Layer.specialAction2"))
            {
                // Hits, falls, death, prayer, revive and specialAction2 use Play, which switches
                // at once even during a transition.
                phantom_animator.Play("specialAction2");
            }
            else if (action_hash == Animator.StringToHash("Base Layer.skill.skill"))
            {
                // The hero's skill state is shown as idle on the copy.
                if (!phantom_animator.IsInTransition(0))
                    phantom_animator.CrossFade("idle", 0.1f);
            }
            else if (action_hash == Animator.StringToHash("Base Layer.beAttackedA"))
            {
                phantom_animator.Play("beAttackedA");
            }
            else if (action_hash == Animator.StringToHash("Base Layer.beAttackedB"))
            {
                phantom_animator.Play("beAttackedB");
            }
            else if (action_hash == Animator.StringToHash("Base Layer.fellDown"))
            {
                phantom_animator.Play("fellDown");
            }
            else if (action_hash == Animator.StringToHash("Base Layer.die"))
            {
                phantom_animator.Play("die");
            }
            else if (action_hash == Animator.StringToHash("Base Layer.skill.itemActivate"))
            {
                if (!phantom_animator.IsInTransition(0))
                    phantom_animator.CrossFade("itemActivate", 0.1f);
            }
            else if (action_hash == Animator.StringToHash("Base Layer.skill.drinkPotion"))
            {
                if (!phantom_animator.IsInTransition(0))
                    phantom_animator.CrossFade("drinkPotion", 0.1f);
            }
            else if (action_hash == Animator.StringToHash("Base Layer.pray"))
            {
                phantom_animator.Play("pray");
            }
            else if (action_hash == Animator.StringToHash("Base Layer.revive"))
            {
                phantom_animator.Play("revive");
            }
            else
			{
                // Any state not listed, including unknown hashes, falls back to idle unless the
                // copy is in jump_attack.
                if (phantom_animator.GetCurrentAnimatorStateInfo(0).fullPathHash != Animator.StringToHash("Base Layer.jump_attack"))
                    phantom_animator.Play("idle");

            }
        }


        // 动画短语

        /*========== 方便移植，以下内容目前不会用到，须重写源码中的AnimationEventSolver.cs ==========*/
        [DoNotRename]
        public void ShakeJoystick(float shakeTime)
        {

        }
        [DoNotRename]
        public void ShakeJoystickSoft(float shakeTime)
        {

        }
        [DoNotRename]
        private void BlurMotionCamera()
        {

        }
        [DoNotRename]
        private void BlurTiltShiftHdr()
        {

        }
        [DoNotRename]
        private void ShakeCamera()
        {
        }
        [DoNotRename]
        private void ShakeCameraSoft()
        {
        }
        [DoNotRename]
        private void ShakeController()
        {

        }
        [DoNotRename]
        private void ShakeControllerSoft()
        {

        }
        [DoNotRename]
        private void playSoundEffect(string temp)
        {

        }
        [DoNotRename]
        private void playSoundEffectNoCover(string temp)
        {

        }
        private void playSoundEffect_choice(string temp)
        {

        }
        [DoNotRename]
        private void DashFront(string temp)
        { }
        [DoNotRename]
        private void UseItem()
        { }
        [DoNotRename]
        private void needResetDir()
        {

        }
        [DoNotRename]
        private void SetBodyColliderHideTime(float temp)
        { }
        [DoNotRename]
        private void ResetPos()
        { }
        [DoNotRename]
        private void EventCreateFog()
        { }

        // 记忆块
        private class Hero_Memory
        {
            public bool isCanReused;
            public float pass_timer;
            // 主角动画和移动
            public int action_hash;
            public bool sp_move;
            /// <summary>
            /// Already includes the 0.02 vertical raise added when the snapshot was recorded.
            /// </summary>
            public Vector3 position;
            // 主角额外伤害
            public GameObject extra_obj;
            // 主角伤害
            public int damageInfo_damage;
            public int damageInfo_hardvalue;
            public float damageInfo_damageWidth;
            public float damageInfo_backdist;
            public float damageInfo_fellDownDist;
            public string damageInfo_attackEeffect;
            // 主角身体高度
            public float noumenon_height;
            // 主角朝向
            public int face_dir;
        }
    }
}
