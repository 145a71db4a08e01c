using System.Collections;
using System.Collections.Generic;
using DrareRix;
using OPS.Obfuscator.Attribute;
using Photon.Pun;
using UnityEngine;

namespace Solvenex
{
    public class AI_Boss_GoblinFortress : BossAI
    {
        public Vector2 lb_corner;
        public Vector2 rt_corner;
        public Animator stings_wall;
        public Animator king_animator;
        public AI_Goblin_Gate goblin_gate_1;
        public AI_Goblin_Gate goblin_gate_2;
        private DDSystem ddSystem;
        private Monster monster;
        private MonsterAnim monsterAnim;
        private DamageInfo m_damageInfo;
        private GoblinFortress_State m_state;
        private bool isStartAI;
        private bool isBossDied;
        [System.NonSerialized]
        public bool isArmorBreak;
        private List<Creature> attack_target_list;
        public Transform armor_normal;
        public Transform armor_break;
        public Transform wood_board;
        public Transform armor_break_ps;
        public BreakableEntity be_1;
        public BreakableEntity be_2;
        public BreakableEntity be_3;
        public GameObject mortar_bomb_prefab;
        private float mortar_shoot_timer;
        private float mortar_shoot_interval;
        private float born_soldier_timer;
        private float born_soldier_interval;
        private float born_goblin_bomber_interval;
        private float born_goblin_bomber_timer;
        public GameObject goblin_bomber_prefab;
        private float refresh_atk_target_timer;
        private float reset_target_list_timer;
        public BoxCollider2D wall_left_collider;

        [System.NonSerialized]
        public bool isAchieveBlasterAchievement = true;

        protected override void Start()
        {
            base.Start();
            monster = GetComponent<Monster>();
            monsterAnim = GetComponent<MonsterAnim>();
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            m_damageInfo = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            attack_target_list = new List<Creature>();
            goblin_gate_1.SetDontDropThing();
            goblin_gate_2.SetDontDropThing();
            goblin_gate_1.born_goblin_number = 0;
            goblin_gate_2.born_goblin_number = 0;
            mortar_shoot_interval = 4f;
            born_soldier_interval = 8f;
            born_goblin_bomber_interval = 5f;
            mortar_shoot_timer = Random.Range(0f, mortar_shoot_interval);
            born_soldier_timer = Random.Range(0f, born_soldier_interval);
            born_goblin_bomber_timer = 0f;
            foreach (MonsterAI monsterAI in ddSystem.stageCtrl.cur_stage.monster_layer.GetComponentsInChildren<MonsterAI>())
            {
                monsterAI.enabled = false;
            }
            mortar_shoot_interval *= GameSettingMgr.singleton.CD_Interval;
            born_soldier_interval *= GameSettingMgr.singleton.CD_Interval;
            born_goblin_bomber_interval *= GameSettingMgr.singleton.CD_Interval;
            if (GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare)
            {
                mortar_shoot_interval *= 0.9f;
                born_soldier_interval *= 0.9f;
                born_goblin_bomber_interval *= 0.9f;
            }
        }

        public override void StartAnim()
        {
            base.StartAnim();
            StartCoroutine("StartAnimProcess");
        }

        public override void StopPainting()
        {
            base.StopPainting();
            StopCoroutine("StartAnimProcess");
            if (!isStartAI)
            {
                isStartAI = true;
                foreach (MonsterAI monsterAI in ddSystem.stageCtrl.cur_stage.monster_layer.GetComponentsInChildren<MonsterAI>())
                {
                    monsterAI.enabled = true;
                    lowerMonsterBornHP(monsterAI.gameObject);
                }
                m_state = GoblinFortress_State.Battle;
            }
        }

        private IEnumerator StartAnimProcess()
        {
            monsterAnim.idle();
            king_animator.CrossFade("discover", 0.1f);
            yield return new WaitForSeconds(0.6f);
            king_animator.CrossFade("silence", 0.1f);
            yield return new WaitForSeconds(2f);
            king_animator.CrossFade("fire", 0.1f);
            yield return new WaitForSeconds(1.2f);
            king_animator.CrossFade("fire", 0.1f);
            yield return new WaitForSeconds(1.2f);
            king_animator.CrossFade("fire", 0.1f);
            yield return new WaitForSeconds(1.5f);
            isStartAI = true;
            foreach (MonsterAI monsterAI in ddSystem.stageCtrl.cur_stage.monster_layer.GetComponentsInChildren<MonsterAI>())
            {
                monsterAI.enabled = true;
                lowerMonsterBornHP(monsterAI.gameObject);
            }
            m_state = GoblinFortress_State.Battle;
        }

        public override void BossDie()
        {
            base.BossDie();
            monsterAnim.die();
            StartCoroutine(BossDieProcess());
            if (isAchieveBlasterAchievement)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.Blaster);
            }
        }

        private IEnumerator BossDieProcess()
        {
            foreach (MonsterAI monsterAI in ddSystem.stageCtrl.cur_stage.monster_layer.GetComponentsInChildren<MonsterAI>())
            {
                monsterAI.enabled = false;
            }
            yield return new WaitForSeconds(1f);
            ddSystem.camCtrl.follow_offset = (Vector2)(transform.position - ddSystem.GetLocalPlayer().transform.position + new Vector3(-5f, 0f, 0f));
            Monster[] monsters = ddSystem.stageCtrl.cur_stage.monster_layer.GetComponentsInChildren<Monster>();
            for (int i = 0; i < monsters.Length; i++)
            {
                if (monsters[i].IsAlive)
                {
                    monsters[i].IsAlive = false;
                    monsters[i].HardValueHandle(1, -1f, new Vector3(-1f, 0f, 0f), 1f, 10, 0.8f);
                }
            }
            yield return new WaitForSeconds(1f);
            king_animator.CrossFade("shocked", 0.1f);
            ddSystem.camCtrl.follow_offset = (Vector2)(transform.position - ddSystem.GetLocalPlayer().transform.position + new Vector3(-5f, 0f, 0f));
            yield return new WaitForSeconds(6.8f);
            king_animator.CrossFade("die", 0.1f);
            ddSystem.camCtrl.follow_offset = Vector2.zero;
            yield return new WaitForSeconds(0.5f);
            DropSoul();
            yield return new WaitForSeconds(1.5f);
            monster.ItemUnLock();
        }

        private void OnDestroy()
        {
            CancelWallLeft();
        }

        private void DropSoul()
        {
            Monster bossMonster = GetComponent<Monster>();
            Vector3 dropCenter = transform.position;
            dropCenter.x -= 7f;
            dropCenter.y += 0.5f;
            if (PhotonNetwork.IsMasterClient && bossMonster.m_dropSoulNum != 0)
            {
                for (int i = 0; i < bossMonster.m_dropSoulNum; i++)
                {
                    if (Random.Range(0, 100) < bossMonster.m_dropSoulProb)
                    {
                        var soul = ddSystem.soulMgr.GetSoul();
                        Vector3 dropPos = dropCenter;
                        dropPos.x += Random.Range(-2f, 2f);
                        dropPos.y += Random.Range(-1f, 1f);
                        soul.transform.position = dropPos;
                        soul.gameObject.SetActive(true);
                        DropEntity dropEntity = soul.GetComponent<DropEntity>();
                        float speedX = Random.Range(-6f, 6f);
                        float speedY = Random.Range(-3f, 3f);
                        dropEntity.Drop(speedX, speedY, dropPos);
                    }
                }
            }
            if (PhotonNetwork.IsMasterClient && bossMonster.m_dropBigSoulNum != 0)
            {
                for (int i = 0; i < bossMonster.m_dropBigSoulNum; i++)
                {
                    var bigSoul = ddSystem.soulMgr.GetBigSoul();
                    Vector3 dropPos = dropCenter;
                    dropPos.x += Random.Range(-2f, 2f);
                    dropPos.y += Random.Range(-1f, 1f);
                    bigSoul.transform.position = dropPos;
                    bigSoul.gameObject.SetActive(true);
                    DropEntity dropEntity = bigSoul.GetComponent<DropEntity>();
                    float speedX = Random.Range(-6f, 6f);
                    float speedY = Random.Range(-3f, 3f);
                    dropEntity.Drop(speedX, speedY, dropPos);
                }
            }
        }

        private void Update()
        {
            if (!photonView.isActived)
            {
                return;
            }
            UpdateCheckPlayerPos();
            UpdateAttackTargetList();
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            if (!isStartAI)
            {
                return;
            }
            if (isBossDied)
            {
                return;
            }
            if (!monster.IsAlive)
            {
                isBossDied = true;
                photonView.RPC("OnEventCancelWallLeft", RpcTarget.All, System.Array.Empty<object>());
                return;
            }
            if (ddSystem.isHerosDie())
            {
                return;
            }
            if (m_state == GoblinFortress_State.Ready)
            {
                foreach (Hero hero in ddSystem.heros)
                {
                    if (Mathf.Abs(hero.transform.position.x - transform.position.x) < 8f)
                    {
                        m_state = GoblinFortress_State.Battle;
                        break;
                    }
                }
                if (monster.propertiesInspector.CurrentHp < monster.propertiesInspector.maxHp)
                {
                    m_state = GoblinFortress_State.Battle;
                }
            }
            else if (m_state == GoblinFortress_State.Battle)
            {
                UpdateMortarShoot();
                UpdateBornGoblinSoldiers();
                UpdateBornGoblinBomber();
            }
            UpdateMonstersAtkTarget();
            UpdateCheckBombs();
            UpdateCheckArmorBreak();
        }

        private void UpdateCheckArmorBreak()
        {
            if (isArmorBreak)
            {
                return;
            }
            if (monster.propertiesInspector.CurrentHp < monster.propertiesInspector.maxHp * 0.6f)
            {
                isArmorBreak = true;
                born_goblin_bomber_interval *= 1.5f;
                born_soldier_interval *= 0.7f;
                photonView.RPC("OnEventArmorBreak", RpcTarget.All, System.Array.Empty<object>());
            }
        }

        [PunRPC]
        protected void OnEventArmorBreak()
        {
            StartCoroutine(ArmorBreakProcess());
        }

        private IEnumerator ArmorBreakProcess()
        {
            isArmorBreak = true;
            wood_board.gameObject.SetActive(false);
            armor_break_ps.gameObject.SetActive(true);
            armor_normal.gameObject.SetActive(false);
            armor_break.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.05f);
            be_1.Break(-1, 8);
            be_2.Break(-1, 8);
            be_3.Break(-1, 8);
        }

        private void UpdateMortarShoot()
        {
            if (mortar_shoot_timer > 0f)
            {
                mortar_shoot_timer -= Time.deltaTime;
                return;
            }
            StartCoroutine(MortarShootProcess());
            mortar_shoot_timer = Random.Range(0.8f, 1.2f) * mortar_shoot_interval;
        }

        private IEnumerator MortarShootProcess()
        {
            if (monster.IsAlive)
            {
                king_animator.CrossFade("fire", 0.1f);
            }
            yield return new WaitForSeconds(1f);
            if (monster.IsAlive && monsterAnim.isCanAtk())
            {
                monsterAnim.attack0();
            }
        }

        [DoNotRename]
        private void EvtMortarShootBomb()
        {
            if (attack_target_list.Count == 0)
            {
                return;
            }
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            photonView.RPC("OnEventMortarShootBomb", RpcTarget.All, new object[] { Random.Range(-2147483647, 2147483646) });
        }

        [PunRPC]
        protected void OnEventMortarShootBomb(int seed)
        {
            Random.InitState(seed);
            int targetIndex = Random.Range(0, attack_target_list.Count);
            Creature target = attack_target_list[targetIndex];
            if (target != null && target.IsAlive)
            {
                Vector2 bornPos = m_damageInfo.transform.position;
                Vector2 targetPos = target.transform.position;
                targetPos.x += Random.Range(-2f, 2f);
                targetPos.y += Random.Range(-0.5f, 0.5f);
                if (targetPos.x < lb_corner.x)
                {
                    targetPos.x = lb_corner.x;
                }
                else if (targetPos.x > rt_corner.x)
                {
                    targetPos.x = rt_corner.x;
                }
                if (targetPos.y < lb_corner.y)
                {
                    targetPos.y = lb_corner.y;
                }
                else if (targetPos.y > rt_corner.y)
                {
                    targetPos.y = rt_corner.y;
                }
                BornMortarBomb(bornPos, targetPos);
            }
        }

        private void BornMortarBomb(Vector2 born_p, Vector2 target_p)
        {
            GameObject bombObj = Object.Instantiate(mortar_bomb_prefab);
            Anim_MortarBomb mortarBomb = bombObj.GetComponent<Anim_MortarBomb>();
            mortarBomb.SetTargetPos(target_p);
            mortarBomb.transform.position = born_p;
            mortarBomb.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            mortarBomb.GetComponent<Entity>().changeDir(-1);
            bombObj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>().damage = monster.propertiesInspector.attack;
            bombObj.transform.Find("noumenon/bomb").GetComponent<SpriteRenderer>().sortingLayerName = "Effect";
            bombObj.transform.Find("noumenon/particleEffect_fire").GetComponent<ParticleSorting>().sorting_layer = "Effect";
            bombObj.transform.Find("noumenon/particleEffect_fire/fire_core").GetComponent<ParticleSorting>().sorting_layer = "Effect";
        }

        private void UpdateBornGoblinSoldiers()
        {
            if (born_soldier_timer > 0f)
            {
                born_soldier_timer -= Time.deltaTime;
                return;
            }
            born_soldier_timer = Random.Range(0.8f, 1.2f) * born_soldier_interval;
            if (ddSystem.stageCtrl.cur_stage.monster_layer.childCount > 16)
            {
                return;
            }
            if (Random.Range(0, 2) == 0)
            {
                goblin_gate_1.BornOneGoblin();
                return;
            }
            goblin_gate_2.BornOneGoblin();
        }

        private void UpdateBornGoblinBomber()
        {
            if (born_goblin_bomber_timer > 0f)
            {
                born_goblin_bomber_timer -= Time.deltaTime;
                return;
            }
            born_goblin_bomber_timer = born_goblin_bomber_interval * Random.Range(0.8f, 1.2f);
            if (ddSystem.stageCtrl.cur_stage.monster_layer.childCount > 16)
            {
                return;
            }
            Vector3 bornPos = new Vector3(Random.Range(-14, -11), Random.Range(-2f, 3.5f), 0f);
            GameObject bomber = PunGameLobbyCtrl.InstantiateMasterObject(goblin_bomber_prefab.name, bornPos, Quaternion.identity, 0, null);
            bomber.GetComponent<Entity>().changeDir(1);
            bomber.AddComponent<AI_Boss_GoblinFortress_BomberFighter>();
            bomber.transform.parent = ddSystem.stageCtrl.cur_stage.monster_layer;
            bomber.transform.position = bornPos;
            if (attack_target_list.Count > 0)
            {
                int targetIndex = Random.Range(0, attack_target_list.Count);
                Creature target = attack_target_list[targetIndex];
                if (target != null)
                {
                    bomber.GetComponent<MonsterAI>().setAttackTarget(target.transform);
                }
            }
            lowerMonsterBornHP(bomber);
            Monster bomberMonster = bomber.GetComponent<Monster>();
            bomberMonster.m_isDropThings = false;
            bomberMonster.m_dropSoulNum = 0;
        }

        private void UpdateMonstersAtkTarget()
        {
            if (refresh_atk_target_timer > 0f)
            {
                refresh_atk_target_timer -= Time.deltaTime;
                return;
            }
            if (attack_target_list.Count == 0)
            {
                return;
            }
            refresh_atk_target_timer = 0.5f;
            MonsterAI[] monsterAIs = ddSystem.stageCtrl.cur_stage.monster_layer.GetComponentsInChildren<MonsterAI>();
            for (int i = 0; i < monsterAIs.Length; i++)
            {
                if (monsterAIs[i].getAttackTarget() == null)
                {
                    int targetIndex = Random.Range(0, attack_target_list.Count);
                    monsterAIs[i].setAttackTarget(attack_target_list[targetIndex].transform);
                }
            }
        }

        private void UpdateAttackTargetList()
        {
            if (reset_target_list_timer > 0f)
            {
                reset_target_list_timer -= Time.deltaTime;
                return;
            }
            reset_target_list_timer = 1f;
            attack_target_list.Clear();
            for (int i = 0; i < ddSystem.stageCtrl.cur_stage.hero_layer.childCount; i++)
            {
                Creature creature = ddSystem.stageCtrl.cur_stage.hero_layer.GetChild(i).GetComponent<Creature>();
                if (creature != null && creature.IsAlive)
                {
                    attack_target_list.Add(creature);
                }
            }
        }

        [PunRPC]
        protected void OnEventCancelWallLeft()
        {
            CancelWallLeft();
        }

        private void CancelWallLeft()
        {
            wall_left_collider.offset = new Vector2(-100f, 0f);
            ddSystem.camCtrl.cam_min_x = -100f;
        }

        private void UpdateCheckPlayerPos()
        {
            Vector2 center = transform.position;
            for (int i = 0; i < ddSystem.stageCtrl.cur_stage.hero_layer.childCount; i++)
            {
                Transform hero = ddSystem.stageCtrl.cur_stage.hero_layer.GetChild(i);
                if (hero != null && Mathf.Pow((hero.position.x - center.x) * (hero.position.x - center.x) + (hero.position.y - center.y) * (hero.position.y - center.y) * 1f, 0.5f) < 5.5f)
                {
                    float dySquared = (hero.position.y - center.y) * (hero.position.y - center.y) * 1f;
                    float dx = Mathf.Pow(30.25f - dySquared, 0.5f);
                    Vector3 pos = hero.position;
                    pos.x = center.x - dx;
                    hero.position = pos;
                }
            }
        }

        private void UpdateCheckBombs()
        {
            Vector2 center = transform.position;
            for (int i = 0; i < ddSystem.stageCtrl.cur_stage.temp_objs_layer.childCount; i++)
            {
                Transform obj = ddSystem.stageCtrl.cur_stage.temp_objs_layer.GetChild(i);
                if (obj != null && Mathf.Pow((obj.position.x - center.x) * (obj.position.x - center.x) + (obj.position.y - center.y) * (obj.position.y - center.y) * 1f, 0.5f) < 5f)
                {
                    Anim_Bomb_Character bomb = obj.GetComponent<Anim_Bomb_Character>();
                    if (bomb != null)
                    {
                        bomb.SetToCanExplode();
                    }
                }
            }
            for (int i = 0; i < ddSystem.stageCtrl.cur_stage.item_layer.childCount; i++)
            {
                Transform item = ddSystem.stageCtrl.cur_stage.item_layer.GetChild(i);
                if (item != null)
                {
                    if (Mathf.Pow((item.position.x - center.x) * (item.position.x - center.x) + (item.position.y - center.y) * (item.position.y - center.y) * 1f, 0.5f) < 5.5f)
                    {
                        float dySquared = (item.position.y - center.y) * (item.position.y - center.y) * 1f;
                        float dx = Mathf.Pow(30.25f - dySquared, 0.5f);
                        Vector3 pos = item.position;
                        pos.x = center.x - dx;
                        item.position = pos;
                    }
                    if (item.position.x < -9f)
                    {
                        Vector3 pos = item.position;
                        pos.x = -9f;
                        item.position = pos;
                    }
                }
            }
        }

        private void lowerMonsterBornHP(GameObject m_obj)
        {
            MonsterData monsterData = m_obj.GetComponent<MonsterData>();
            if (monsterData != null)
            {
                monsterData.hp = (int)(monsterData.hp * 0.7f);
            }
            Monster monsterComp = m_obj.GetComponent<Monster>();
            if (monsterComp != null)
            {
                monsterComp.propertiesInspector.CurrentHp = (int)(monsterComp.propertiesInspector.CurrentHp * 0.7f);
            }
        }

        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("m_state", (int)m_state);
            saveDict.SetAttribute("isStartAI", isStartAI);
            saveDict.SetAttribute("isBossDied", isBossDied);
            saveDict.SetAttribute("isArmorBreak", isArmorBreak);
            saveDict.SetAttribute("isAchieveBlasterAchievement", isAchieveBlasterAchievement);
            if (armor_normal)
            {
                saveDict.SetAttribute("armor_normal.activeSelf", armor_normal.gameObject.activeSelf);
            }
            if (armor_break)
            {
                saveDict.SetAttribute("armor_break.activeSelf", armor_break.gameObject.activeSelf);
            }
            if (wood_board)
            {
                saveDict.SetAttribute("wood_board.activeSelf", wood_board.gameObject.activeSelf);
            }
            if (armor_break_ps)
            {
                saveDict.SetAttribute("armor_break_ps.activeSelf", armor_break_ps.gameObject.activeSelf);
            }
            saveDict.SetAttribute("mortar_shoot_timer", mortar_shoot_timer);
            saveDict.SetAttribute("born_soldier_timer", born_soldier_timer);
            saveDict.SetAttribute("born_goblin_bomber_interval", born_goblin_bomber_interval);
            saveDict.SetAttribute("born_goblin_bomber_timer", born_goblin_bomber_timer);
            saveDict.SetAttribute("refresh_atk_target_timer", refresh_atk_target_timer);
            saveDict.SetAttribute("reset_target_list_timer", reset_target_list_timer);
            if (wall_left_collider)
            {
                saveDict.SetAttribute("wall_left_collider.offset", (Vector3)wall_left_collider.offset);
            }
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            int state;
            saveDict.TryGetAttribute("m_state", out state);
            m_state = (GoblinFortress_State)state;
            saveDict.TryGetAttribute("isStartAI", out isStartAI);
            saveDict.TryGetAttribute("isBossDied", out isBossDied);
            saveDict.TryGetAttribute("isArmorBreak", out isArmorBreak);
            saveDict.TryGetAttribute("isAchieveBlasterAchievement", out isAchieveBlasterAchievement);
            if (armor_normal)
            {
                bool active = armor_normal.gameObject.activeSelf;
                saveDict.TryGetAttribute("armor_normal.activeSelf", out active);
                armor_normal.gameObject.SetActive(active);
            }
            if (armor_break)
            {
                bool active = armor_break.gameObject.activeSelf;
                saveDict.TryGetAttribute("armor_break.activeSelf", out active);
                armor_break.gameObject.SetActive(active);
            }
            if (wood_board)
            {
                bool active = wood_board.gameObject.activeSelf;
                saveDict.TryGetAttribute("wood_board.activeSelf", out active);
                wood_board.gameObject.SetActive(active);
            }
            if (armor_break_ps)
            {
                bool active = armor_break_ps.gameObject.activeSelf;
                saveDict.TryGetAttribute("armor_break_ps.activeSelf", out active);
                armor_break_ps.gameObject.SetActive(active);
            }
            saveDict.TryGetAttribute("mortar_shoot_timer", out mortar_shoot_timer);
            saveDict.TryGetAttribute("born_soldier_timer", out born_soldier_timer);
            saveDict.TryGetAttribute("born_goblin_bomber_interval", out born_goblin_bomber_interval);
            saveDict.TryGetAttribute("born_goblin_bomber_timer", out born_goblin_bomber_timer);
            saveDict.TryGetAttribute("refresh_atk_target_timer", out refresh_atk_target_timer);
            saveDict.TryGetAttribute("reset_target_list_timer", out reset_target_list_timer);
            if (wall_left_collider)
            {
                Vector3 offset = wall_left_collider.offset;
                saveDict.TryGetAttribute("wall_left_collider.offset", ref offset);
                wall_left_collider.offset = offset;
            }
        }

        private enum GoblinFortress_State
        {
            Ready,
            Battle,
            Rampage
        }
    }
}
