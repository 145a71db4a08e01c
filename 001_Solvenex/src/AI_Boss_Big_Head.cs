/*
 * Runs a boss that idles until a hero comes near or it loses health, then keeps spawning bramble
 * attackers, plant shooters and bullet volleys on timers. Only the master client runs these timers
 * and network-spawns the summons. A bullet volley is shared as a random seed sent by RPC, and each
 * client uses it to spawn the same local bullets. When the boss dies, every client opens both
 * bramble ways and kills any monster in the stage that is still alive. Save and restore keep the
 * state and timers, and loading a profile whose kill flag is set plays the death again.
 */
using Solvenex;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
public class AI_Boss_Big_Head : BossAI
{
    /// <summary>
    /// Ready waits for a trigger in Update; Battle runs the three spawn timers every frame on the
    /// master client.
    /// </summary>
    private enum BigHeadState
    {
        Ready,
        Battle,
        Angry
    }

    /// <summary>
    /// Fixed spawn slots for plant shooters; a slot counts as taken while its transform has any
    /// child.
    /// </summary>
    public Transform born_PlantShooter_pos1;
    public Transform born_PlantShooter_pos2;
    public Transform born_PlantShooter_pos3;
    public Transform born_PlantShooter_pos4;
    public GameObject BrambleAttacker_prefab;
    public GameObject PlantShooter_prefab;
    public GameObject PlantMine_prefab;

    public GameObject boss_bullet_prefab;
    public GameObject boss_bullet_s_prefab;

    public Boss_BigHead_BrambleWay bramble_way_1;
    public Boss_BigHead_BrambleWay bramble_way_2;
    private Monster monster;
    private MonsterAnim monsterAnim;
    private DDSystem ddSystem;
    private bool isBossDied;
    private BigHeadState m_state;

    /// <summary>
    /// Scratch list of free shooter slots, cleared and rebuilt on each shooter spawn.
    /// </summary>
    private List<Transform> suit_bornShooterPos_list;
    /// <summary>
    /// The timers start at zero, so on the first Battle frame each drops below zero and fires at
    /// once; after that each resets to its interval times a random 0.8–1.2.
    /// </summary>
    private float born_bramble_timer;
    private float born_bramble_interval;
    private float born_shooter_timer;
    private float born_shooter_interval;
    private float born_bullet_timer;
    private float born_bullet_interval;

    protected override void Start()
    {
        base.Start();
        monster = GetComponent<Monster>();
        monsterAnim = GetComponent<MonsterAnim>();
        ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        suit_bornShooterPos_list = new List<Transform>();
        //这三个种植物的间隔
        //属性
        born_bramble_interval = 7f; 
        born_shooter_interval = 11f;
        born_bullet_interval = 5f;

        // With CD_Interval at 1 and Nightmare mode, the bramble interval is 7 × 0.85 = 5.95 s, so
        // a reset lands between 4.76 and 7.14 s.
        born_bramble_interval *= GameSettingMgr.singleton.CD_Interval;
        born_shooter_interval *= GameSettingMgr.singleton.CD_Interval;
        born_bullet_interval *= GameSettingMgr.singleton.CD_Interval;
        if (GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare)
        {
            born_bramble_interval *= 0.85f;
        }
        //如果是读档的话
        if (GameSettingMgr.singleton.isLoadProfile)
        {
            // Replays the death of a boss already killed in the loaded profile, but only outside
            // online and LAN multiplayer and only on the master client.
            if (ddSystem.profileMgr.IsKillMonster)
            {
                if (GameSettingMgr.singleton.gameType != GameType.OnlineMutilPlayer && GameSettingMgr.singleton.gameType != GameType.LanMutilPlayer)
                {
                    if (PhotonNetwork.IsMasterClient)
                    {
                        StartCoroutine(DalayDeadOnLoadProfile());
                    }
                }
            }
        }
    }

    IEnumerator DalayDeadOnLoadProfile()
    {
        yield return new WaitForSeconds(0.1f);
        // Extra waits give other clients time to finish loading the scene before the death pose
        // and the RPC reach them.
        if (ddSystem.stageCtrl.isEveryClientsLoadSceneOver == false)
        {
            yield return new WaitForSeconds(1f);
        }
        monster.IsAlive = false;
        isBossDied = true;
        monster.BodyCollider.enabled = false;
        // Starts the die clip at 90% so the body shows up already fallen.
        monsterAnim.animator.Play("die", 0, 0.9f);
        if (ddSystem.stageCtrl.isEveryClientsLoadSceneOver == false)
        {
            yield return new WaitForSeconds(1f);
        }
        if (ddSystem.stageCtrl.isEveryClientsLoadSceneOver == false)
        {
            yield return new WaitForSeconds(1f);
        }
        photonView.RPC("OnEventOpenBrambleWay", RpcTarget.All);
    }



    public override void StartAnim()
    {
        base.StartAnim();
        monsterAnim.animator.CrossFade("attack0", 0.1f);
    }

    protected override void OnEventBossDieOnLocal()
    {
        base.OnEventBossDieOnLocal();
        OnEventOpenBrambleWay();
    }

    // Update is called once per frame
    void Update()
    {
        // Death handling comes before the master-client check, so each client opens the bramble
        // ways and kills the remaining living monsters on its own.
        if (photonView.isActived == false)
        {
            return;
        }
        if (isBossDied)
        {
            return;
        }
        // isBossDied is set first so this cleanup runs just once per boss.
        if (monster.IsAlive == false)
        {
            isBossDied = true;
            OnEventOpenBrambleWay();
            Monster[] monsters = ddSystem.stageCtrl.cur_stage.GetComponentsInChildren<Monster>();
            for (int i = 0; i < monsters.Length; i++)
            {
                if (monsters[i] != null)
                {
                    if (monsters[i].IsAlive == true)
                    {
                        monsters[i].IsAlive = false;
                        monsters[i].die();
                    }
                }
            }
            return;
        }
        if (PhotonNetwork.IsMasterClient == false)
        {
            return;
        }

        if (ddSystem.isHerosDie())
        {
            return;
        }

        // Battle starts when any hero is within 12 units on x, or when HP drops below max while no
        // hero is near.
        if (m_state == BigHeadState.Ready)
        {
            for (int i = 0; i < ddSystem.heros.Count; i++)
            {
                if (Mathf.Abs(ddSystem.heros[i].transform.position.x - transform.position.x) < 12)
                {
                    m_state = BigHeadState.Battle;
                    return;
                }
            }

            //被对话攻击
            if (monster.propertiesInspector.CurrentHp < monster.propertiesInspector.maxHp)
            {
                m_state = BigHeadState.Battle;
            }
        }
        else if (m_state == BigHeadState.Battle)
        {

            UpdateBornBramble();
            UpdateBornShooter();
            UpdateBornBullet();
        }
    }

    public override void BossDie()
    {
        base.BossDie();
        monster.die();
    }

    /// <summary>
    /// 荆棘组建生成逻辑
    /// </summary>
    void UpdateBornBramble()
    {
        // The timer drains at 1× per second, plus 0.5× for each living hero within 6.2 units on x.
        // With two heroes close, it drains at 2× and brambles come twice as fast.
        born_bramble_timer -= Time.deltaTime;

        for (int i = 0; i < ddSystem.heros.Count; i++)
        {
            if (ddSystem.heros[i] != null)
            {
                if (ddSystem.heros[i].IsAlive == true)
                {
                    if (Mathf.Abs(ddSystem.heros[i].transform.position.x - transform.position.x) < 6.2f)
                    {
                        born_bramble_timer -= (Time.deltaTime * 0.5f);
                    }
                }
            }
        }
        if (born_bramble_timer < 0)
        {
            born_bramble_timer = born_bramble_interval * UnityEngine.Random.Range(0.8f, 1.2f);

            Vector3 born_pos = Vector3.zero;
            // Makes up to 10 random tries in a fixed world-space box. It stops at the first spot
            // within 4 units (by MyMath.DistanceYHalf) of any hero; if none qualifies, the last
            // try is used.
            for (int j = 0; j < 10; j++)
            {
                Vector3 temp_pos = Vector3.zero;
                temp_pos.x = UnityEngine.Random.Range(-14f, -7f);
                temp_pos.y = UnityEngine.Random.Range(-4.5f, -2.5f);
                born_pos = temp_pos;

                bool isSafe = false;
                for (int i = 0; i < ddSystem.heros.Count; i++)
                {
                    if (MyMath.DistanceYHalf(ddSystem.heros[i].transform.position, temp_pos) < 4f)
                    {
                        isSafe = true;
                        break;
                    }
                }
                if (isSafe)
                {
                    break;
                }
            }

            // The spawn goes through the network helper, and the code then sets the position and
            // parent again on the local copy.
            GameObject child = PunGameLobbyCtrl.InstantiateMasterObject(BrambleAttacker_prefab.name, born_pos, Quaternion.identity, 0, null);
            child.transform.position = born_pos;
            child.transform.parent = ddSystem.stageCtrl.cur_stage.monster_layer;
            child.GetComponent<Animator>().Play("born");
        }
    }

    void UpdateBornShooter()
    {
        // The timer does not drain while all four slots are filled, so after a slot frees up the
        // countdown carries on from where it stopped.
        if (born_PlantShooter_pos1.childCount != 0
            && born_PlantShooter_pos2.childCount != 0
            && born_PlantShooter_pos3.childCount != 0
            && born_PlantShooter_pos4.childCount != 0)
        {
            return;
        }
        born_shooter_timer -= Time.deltaTime;
        if (born_shooter_timer < 0)
        {
            suit_bornShooterPos_list.Clear();
            if (born_PlantShooter_pos1.childCount == 0)
            {
                suit_bornShooterPos_list.Add(born_PlantShooter_pos1);
            }
            if (born_PlantShooter_pos2.childCount == 0)
            {
                suit_bornShooterPos_list.Add(born_PlantShooter_pos2);
            }
            if (born_PlantShooter_pos3.childCount == 0)
            {
                suit_bornShooterPos_list.Add(born_PlantShooter_pos3);
            }
            if (born_PlantShooter_pos4.childCount == 0)
            {
                suit_bornShooterPos_list.Add(born_PlantShooter_pos4);
            }
            //刷新1个shooter
            if (suit_bornShooterPos_list.Count > 0)
            {
                // Picks one free slot at random. The spawned shooter first goes under the monster
                // layer facing left (dir -1), and the coroutine later moves it under the slot.
                born_shooter_timer = born_shooter_interval * UnityEngine.Random.Range(0.8f, 1.2f);
                int index = UnityEngine.Random.Range(0, suit_bornShooterPos_list.Count);
                Transform pos = suit_bornShooterPos_list[index];


                GameObject child = PunGameLobbyCtrl.InstantiateMasterObject(PlantShooter_prefab.name, pos.position, Quaternion.identity, 0, null);
                child.transform.parent = ddSystem.stageCtrl.cur_stage.monster_layer;
                child.transform.position = pos.position;
                child.GetComponent<Entity>().changeDir(-1);
                child.GetComponent<Animator>().Play("born");
                StartCoroutine(To_PS_Born_Pos_Delay(pos, child.transform));
            }
        }
    }

    /// <summary>
    /// Moves the shooter under its slot at 1, 2 and 5 seconds, so the slot's childCount marks it as
    /// taken. The null checks cover a shooter destroyed in the meantime.
    /// </summary>
    private IEnumerator To_PS_Born_Pos_Delay(Transform born_pos, Transform shooter)
    {
        yield return new WaitForSeconds(1f);
        if (shooter != null)
        {
            shooter.parent = born_pos;
        }
        yield return new WaitForSeconds(1f);
        if (shooter != null)
        {
            shooter.parent = born_pos;
        }
        yield return new WaitForSeconds(3f);
        if (shooter != null)
        {
            shooter.parent = born_pos;
        }
    }

    void UpdateBornBullet()
    {
        // This only starts the attack0 animation; the bullets themselves come from EvtBornBullet.
        born_bullet_timer -= Time.deltaTime;
        if (born_bullet_timer < 0)
        {
            born_bullet_timer = born_bullet_interval * UnityEngine.Random.Range(0.8f, 1.2f);
            monsterAnim.attack0();

        }
    }

    /// <summary>
    /// On the master client, picks one random seed and sends it by RPC to all, so each client
    /// builds the same volley.
    /// </summary>
    [DoNotRename]
    void EvtBornBullet()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            photonView.RPC("OnEventBornBullet", RpcTarget.All, UnityEngine.Random.Range(-2147483647, 2147483646));
        }
    }

    /// <summary>
    /// Random.Range with ints excludes the upper bound: 2–3 big and 5–7 small bullets, and
    /// Nightmare adds 1–2 big and 2–3 small, for at most 15 bullets.
    /// </summary>
    IEnumerator BornBulletProcess(int seed)
    {
        UnityEngine.Random.InitState(seed);
        int number_big = UnityEngine.Random.Range(2, 4);
        int number_small = UnityEngine.Random.Range(5, 8);
        if (GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare)
        {
            number_big += UnityEngine.Random.Range(1, 3);
            number_small += UnityEngine.Random.Range(2, 4);
        }

        // The pool size is at least 15 and at least bullet count + 1, so the angle and speed lists
        // never run out while entries are removed.
        int ini_bullet_number = 15;
        if (ini_bullet_number < number_big + number_small + 1)
        {
            ini_bullet_number = number_big + number_small + 1;
        }

        List<float> angle_list = new List<float>();
        // With 15 the angles run from -15° to 15° in 2° steps, giving 16 values in radians.
        for (int i = -ini_bullet_number; i < ini_bullet_number + 1; i += 2)
        {
            angle_list.Add(i * (Mathf.PI / 180));
        }

        List<float> speed_list = new List<float>();
        // With 15 the speeds run from 3 toward 6 in steps of 0.2, about 16 values.
        for (float f = 3; f <= 6; f += 3f / ini_bullet_number)
        {
            speed_list.Add(f);
        }
        int temp_big_timer = 0;
        int temp_small_timer = 0;
        for (int i = 0; i < number_big + number_small; i++)
        {
            bool isBigBullet;
            // Reseeding with seed + i makes each bullet's rolls depend only on the shared seed and
            // its index, whatever else used Random in between.
            UnityEngine.Random.InitState(seed + i);
            // 35% chance of a big bullet while the big quota isn't reached; otherwise a small one,
            // switching to big once the small quota is full.
            if (UnityEngine.Random.Range(0, 100) < 35)
            {
                if (temp_big_timer >= number_big)
                {
                    isBigBullet = false;
                }
                else
                {
                    isBigBullet = true;
                    temp_big_timer++;
                }
            }
            else if (temp_small_timer >= number_small)
            {
                isBigBullet = true;
            }
            else
            {
                isBigBullet = false;
                temp_small_timer++;
            }

            // Each angle and each speed is taken out once used, so no two bullets in a volley
            // share either.
            int random_index = UnityEngine.Random.Range(0, angle_list.Count);
            float radians_angle = angle_list[random_index];
            angle_list.RemoveAt(random_index);

            Vector2 move_dir = Vector2.zero;
            // The x is negated so the fan opens to the left; the y follows the angle's sign.
            move_dir.x = -Mathf.Cos(radians_angle);
            move_dir.y = Mathf.Sin(radians_angle);

            random_index = UnityEngine.Random.Range(0, speed_list.Count);
            float move_speed = speed_list[random_index];
            speed_list.RemoveAt(random_index);
            // Steeper shots slow a little: at 15° (0.262 rad), speed drops by about 0.026.
            move_speed = move_speed - (Mathf.Abs(radians_angle) / 10);

            BornBullet(move_dir, move_speed, isBigBullet);
            yield return new WaitForSeconds(0.05f);
        }
        yield break;
    }

    /// <summary>
    /// Bullets are instantiated locally on each client, not network-spawned, since every client
    /// runs the same seeded process.
    /// </summary>
    void BornBullet(Vector2 move_dir, float move_speed, bool isBigBullet)
    {
        GameObject gameObject_bullet = null;
        if (isBigBullet)
        {
            gameObject_bullet = Instantiate(boss_bullet_prefab);
        }
        else
        {
            gameObject_bullet = Instantiate(boss_bullet_s_prefab);
        }

        // Bullets spawn 1.5 units left of and 0.05 below the boss pivot.
        Vector3 bullet_born_pos = transform.position;
        bullet_born_pos.x -= 1.5f;
        bullet_born_pos.y -= 0.05f;

        gameObject_bullet.transform.position = bullet_born_pos;
        gameObject_bullet.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
        DamageInfo di = gameObject_bullet.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
        di.tag = "eDamage_collider";

        if (isBigBullet)
        {
            // Damage is attack × the attack0 damage factor, with ×0.8 for small bullets, cast down
            // to int. At attack 100 and factor 1.2, that gives 120 big and 96 small.
            di.damage = (int)(monster.propertiesInspector.attack * monster.GetActionDataByAction("attack0").damage_factor);
        }
        else
        {
            di.damage = (int)(monster.propertiesInspector.attack * monster.GetActionDataByAction("attack0").damage_factor * 0.8f);
        }

        Anim_Throwing_Bullet throwing_bullet = gameObject_bullet.GetComponent<Anim_Throwing_Bullet>();
        throwing_bullet.move_dir = move_dir;
        throwing_bullet.speed = move_speed;
    }

    #region 召唤碎片
    /// <summary>
    /// For each fragment in the BreakableEntity list, takes a pooled piece by name and throws it
    /// upward from near the boss. The side offset and x force follow the boss's facing.
    /// </summary>
    [DoNotRename]
    void born_BH_Fragments()
    {
        foreach (GameObject fragment_iter in GetComponent<BreakableEntity>().m_breakFragmentList)
        {
            float ini_force_x = UnityEngine.Random.Range(-1f, 2f);
            float ini_force_y = UnityEngine.Random.Range(1.5f, 2.5f);
            float ini_pos_y = UnityEngine.Random.Range(-0.1f, 0.2f);
            Vector3 ini_pos = transform.position + new Vector3(ini_force_x + monster.getDir() * 0.8f, ini_pos_y, 0);
            Vector3 ini_rev_v3 = new Vector3(0, ini_force_y, 0);
            Vector3 ini_force_v3 = new Vector3(UnityEngine.Random.Range(monster.getDir() * 1f, monster.getDir() * 3f), ini_force_y, UnityEngine.Random.Range(-0.6f, 0.6f));

            PhysicalSimulate ps = ddSystem.fragmentMgr.GetFragment(fragment_iter.name);
            ps.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;

            ps.transform.position = ini_pos;
            ps.Init(ini_rev_v3, ini_force_v3, ini_force_y < 0 ? true : false);
        }
    }
    #endregion



    /// <summary>
    /// Runs on every client with the same seed, so all of them produce matching volleys.
    /// </summary>
    [PunRPC]
    protected void OnEventBornBullet(int seed)
    {
        StartCoroutine(BornBulletProcess(seed));
    }

    /// <summary>
    /// Runs by RPC during the profile-load replay, and directly on local death and in Update.
    /// </summary>
    [PunRPC]
    protected void OnEventOpenBrambleWay()
    {
        bramble_way_1.BossDie();
        bramble_way_2.BossDie();
    }

    /// <summary>
    /// Saves the death flag, the state as an int and the remaining timers, so cooldowns pick up
    /// where they stopped.
    /// </summary>
    public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
    {
        base.SetSaveState(saveDict);
        saveDict.SetAttribute("isBossDied", isBossDied);
        saveDict.SetAttribute("m_state", (int)m_state);
        saveDict.SetAttribute("born_bramble_timer", born_bramble_timer);
        saveDict.SetAttribute("born_shooter_timer", born_shooter_timer);
        saveDict.SetAttribute("born_bullet_timer", born_bullet_timer);
    }

    /// <summary>
    /// The state comes back from an int through a cast to BigHeadState, so the enum's numeric order
    /// must match what was saved.
    /// </summary>
    public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
    {
        base.RestoreState(saveDict);
        saveDict.TryGetAttribute("isBossDied", out isBossDied);
        int temp_state_int;
        saveDict.TryGetAttribute("m_state", out temp_state_int);
        m_state = (BigHeadState)temp_state_int;
        saveDict.TryGetAttribute("born_bramble_timer", out born_bramble_timer);
        saveDict.TryGetAttribute("born_shooter_timer", out born_shooter_timer);
        saveDict.TryGetAttribute("born_bullet_timer", out born_bullet_timer);
    }
}
}
