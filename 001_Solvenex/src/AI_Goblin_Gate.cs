/*
 * Spawns goblins from this gate on the master client and fades them in on every client. Start
 * scales the spawn count and interval by hero count, and sets the count to zero when a loaded
 * profile reports killed monsters. It also builds a sync seed key. Update counts down and calls
 * bornGoblin, which instantiates a network monster with its AI and body collider switched off and
 * sends its view ID to all clients through the OnEventAddNetId RPC. LateUpdate on each client then
 * sinks and fades each queued monster, and when the fade is done it re-enables the monster's AI
 * and aims it at a random hero.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using DrareRix;

namespace Solvenex
{
    /// <summary>
    /// The object needs a PhotonView, because the spawn RPC is sent through photonView and Update
    /// checks its isActived flag.
    /// </summary>
    public class AI_Goblin_Gate:MonoBehaviourPun,ND.IStateSaveable
    {
        /// <summary>
        /// Alpha rises by Time.deltaTime / 0.8 each frame. At 60 fps that is about 0.021 per frame,
        /// so the fade reaches 1 after roughly 48 frames.
        /// </summary>
        const float goblin_appear_time = 0.8f;//怪其实上来是没有透明度的，所以出现需要时间

        /// <summary>
        /// bornGoblin passes only the chosen prefab's name to the network instantiation call, not
        /// the object itself.
        /// </summary>
        public GameObject goblin_rogue_prefab;
        public GameObject goblin_shooter_prefab;
        public GameObject goblin_berserker_prefab;
        public GameObject goblin_mage_prefab;

        DDSystem ddSystem;
        public float discover_dist = 10.0f;
        /// <summary>
        /// This is the number of goblins still to spawn. Start adjusts it by hero count, and each
        /// spawn lowers it by one.
        /// </summary>
        public int born_goblin_number = 4;
        public float born_goblin_interval = 5.0f;
        public bool isNeedDiscover = false;
        bool isDiscover;
        /// <summary>
        /// SetDontDropThing clears this flag. When it is false, each later spawn gets drops turned
        /// off and a soul count of zero.
        /// </summary>
        bool isMonsterDropThing = true;
        float born_goblin_timer;
        List<int> monster_born_list;//等待生成的怪list
        /// <summary>
        /// These entries are keyed by view ID and hold the renderers being faded and their current
        /// alpha. An entry exists only while that monster is fading.
        /// </summary>
        Dictionary<int, List<SpriteRenderer>> monster_spriteRenderer_list;
        Dictionary<int, float> monster_spriteRenderer_alpha;
        int random_seed;
        /// <summary>
        /// This flag is set once a berserker spawns. After that the type roll is limited to 0–79,
        /// so the gate never spawns a second berserker.
        /// </summary>
        bool isBornBerserker;
        /// <summary>
        /// The gate registers on enable and deregisters on disable, so its registration follows the
        /// enabled state. Both steps are skipped when no manager instance exists.
        /// </summary>
        private void OnEnable()
        {
            if (ND.LudeoManager.Instance != null)
            {
                ND.LudeoManager.Instance.RegisterStateSaveable(this);
            }
        }
        private void OnDisable()
        {
            if (ND.LudeoManager.Instance != null)
            {
                ND.LudeoManager.Instance.DeregisterStateSaveable(this);
            }
        }
        // Use this for initialization
        void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            monster_born_list = new List<int>();
            monster_spriteRenderer_list = new Dictionary<int, List<SpriteRenderer>>();
            monster_spriteRenderer_alpha = new Dictionary<int, float>();
            
            // The first spawn comes 2 s after Start, or 2.5 s when a single hero is present.
            born_goblin_timer = 2.0f;
            if (born_goblin_number > 0)
            {
                // Example with 4 goblins and a 5 s interval: two or more heroes give 5 goblins 4.5
                // s apart, and one hero gives 3 goblins. A solo count that drops to 0 is raised
                // back to 1, but a count that starts at 0 is not changed.
                if(ddSystem.heros.Count>1)
                {
                    born_goblin_number += 1;
                    born_goblin_interval -= 0.5f;
                }
                else {
                    born_goblin_number -= 1;
                    born_goblin_timer += 0.5f;
                    if (born_goblin_number < 1)
                    {
                        born_goblin_number = 1;
                    }
                }
            }

            if (GameSettingMgr.singleton.isLoadProfile)
            {
                if (ddSystem.profileMgr.profileHolder != null)
                {
                    if (ddSystem.profileMgr.IsKillMonster)
                    {
                        born_goblin_number = 0;
                    }
                }
            }

            // The key joins the object name, sibling index, level and stage index, so two gates
            // with the same name under one parent still get different keys.
            string seedKey = transform.name + "_" + transform.GetSiblingIndex().ToString() + "_" + ddSystem.stageCtrl.level.ToString()
                + "_" + ddSystem.stageCtrl.stageIndex.ToString();
            random_seed = ddSystem.GetSyncSeed(seedKey);
        }

        // Update is called once per frame
        void Update()
        {
            // Only the master client runs spawning. Other clients learn about spawns only through
            // the RPC, and they run only the fade in LateUpdate.
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            if (!photonView.isActived)
            {
                return;
            }
            if (ddSystem.stageCtrl.cur_stage.isAllMonserKill)
            {
                return;
            }
            if (!ddSystem.stageCtrl.isEveryClientsLoadSceneOver)
            {
                return;
            }
            if (transform.position.y >= 100)
            {
                //在边界处
                return;
            }
            // When discovery is required, the frame that first finds a hero within discover_dist
            // only sets isDiscover. Spawning starts on the next frame, through the else branch.
            if (isNeedDiscover&&!isDiscover)
            {
                Transform target = MyAI.getNearestTransform(ddSystem.stageCtrl.cur_stage.hero_layer.transform, this.transform, discover_dist);
                if(target != null)
                {
                    isDiscover = true;
                }
            }
            else
            {
                if (born_goblin_number > 0)
                {
                    born_goblin_timer -= Time.deltaTime;
                    if (born_goblin_timer < 0)
                    {
                        born_goblin_number--;
                        born_goblin_timer = born_goblin_interval;
                        bornGoblin();
                    }
                }
            }
        }

        /// <summary>
        /// This runs on every client. Each frame, every queued monster whose view exists locally
        /// sinks by 0.5 units per second, about 0.4 units over the 0.8 s fade. A view that cannot
        /// be found yet is retried on the next frame.
        /// </summary>
        void LateUpdate()
        {
            if (monster_spriteRenderer_list == null)
            {
                return;
            }
            int appear_over_netid = -1;
            for (int i = 0; i < monster_born_list.Count; i++)
            {
                int netid = monster_born_list[i];
                PhotonView pv = PhotonView.Find(netid);
                if (pv != null)
                {
                    // On the first frame a view is seen here, its fade entry is created, its
                    // sprites are made transparent and its move animation starts.
                    if (!monster_spriteRenderer_list.ContainsKey(netid))
                    {
                        List<SpriteRenderer> list_ = new List<SpriteRenderer>();
                        monster_spriteRenderer_list.Add(netid, list_);
                        monster_spriteRenderer_alpha.Add(netid, 0.0f);
                        getSpriteRendererAndSetAlpha0(netid, pv.transform);
                        pv.GetComponent<Animator>().Play("move");
                    }
                    Vector3 pos = pv.transform.position;
                    pos.y -= 0.5f * Time.deltaTime;
                    pv.transform.position = pos;
                    if (setSpriteRendererAlpha(netid))
                    {
                        appear_over_netid = netid;//动画播放完毕
                    }
                }
            }
            // Only one finished monster is released per frame. Another monster at alpha 1 keeps
            // returning true and is released on a later frame.
            if(appear_over_netid>0)
            {
                monster_born_list.Remove(appear_over_netid);
                monster_spriteRenderer_list[appear_over_netid].Clear();
                monster_spriteRenderer_list.Remove(appear_over_netid);
                monster_spriteRenderer_alpha.Remove(appear_over_netid);

                PhotonView pv = PhotonView.Find(appear_over_netid);
                // This turns back on the body collider and AI that bornGoblin switched off.
                pv.transform.Find("noumenon").GetComponent<BodyCollideDetector>().enabled = true;
                pv.GetComponent<MonsterAI>().enabled = true;
                pv.GetComponent<MonsterAI>().IsDiscover = true;
                if(ddSystem.heros.Count>0)
                {
                    int index = UnityEngine.Random.Range(0, ddSystem.heros.Count);
                    Hero hero = ddSystem.heros[index];
                    pv.GetComponent<MonsterAI>().setAttackTarget(hero.transform);
                }
            }
            
        }
        /// <summary>
        /// In single player, the global Unity random state is saved and reseeded with random_seed
        /// for the type and facing rolls. It is restored at the end, so spawning leaves other
        /// code's random sequence unchanged.
        /// </summary>
        void bornGoblin()
        {
            UnityEngine.Random.State state = new UnityEngine.Random.State();
            if (GameSettingMgr.singleton.gameType == GameType.SingelPlayer)
            {
                state = UnityEngine.Random.state;
                UnityEngine.Random.InitState(random_seed);
            }

            // Roll ranges: 0–29 gives a rogue, 30–59 a shooter, 60–79 a mage and 80–99 a
            // berserker. For example, a roll of 85 spawns a berserker, and every later roll is
            // drawn from 0–79.
            int roll = UnityEngine.Random.Range(0, 100);
            if (isBornBerserker)
            {
                roll = UnityEngine.Random.Range(0, 80);
            }
            GameObject goblin = null;
            if (roll < 30)
            {
                goblin = goblin_rogue_prefab;
            }
            else if (roll < 60)
            {
                goblin = goblin_shooter_prefab;
            }
            else if(roll<80)
            {
                goblin = goblin_mage_prefab;
            }else
            {
                isBornBerserker = true;
                goblin = goblin_berserker_prefab;
            }
            Vector3 pos = this.transform.position;
            pos.y += 0.15f;
            GameObject enemy_go = PunGameLobbyCtrl.InstantiateMasterObject(goblin.name, pos, Quaternion.identity,0);
            enemy_go.transform.position = pos;
            if (UnityEngine.Random.Range(0, 2) == 0)
            {
                enemy_go.GetComponent<Entity>().changeDir(1);
            }
            else
            {
                enemy_go.GetComponent<Entity>().changeDir(-1);
            }
            // The AI and body collider stay off during the fade-in. LateUpdate turns them back on.
            enemy_go.GetComponent<MonsterAI>().enabled = false;
            enemy_go.GetComponent<Animator>().Play("move");
            enemy_go.transform.Find("noumenon").GetComponent<BodyCollideDetector>().enabled = false;
            if (!isMonsterDropThing)
            {
                enemy_go.GetComponent<Monster>().m_isDropThings = false;
                enemy_go.GetComponent<Monster>().m_dropSoulNum = 0;
            }

            // The ID is added locally first and then sent to all clients. RpcTarget.All also
            // reaches the master, and the Contains check keeps the ID from being queued twice.
            OnEventAddNetId(enemy_go.GetComponent<PhotonView>().ViewID);
            photonView.RPC("OnEventAddNetId", RpcTarget.All, enemy_go.GetComponent<PhotonView>().ViewID);
            if(GameSettingMgr.singleton.gameType == GameType.SingelPlayer)
            {
                UnityEngine.Random.state = state;
            }
        }
        [PunRPC]
        protected void OnEventAddNetId(int netId)
        {
            if (!monster_born_list.Contains(netId))
            {
                monster_born_list.Add(netId);
            }
        }
        /// <summary>
        /// Walks the hierarchy depth first, making each sprite renderer transparent and adding it
        /// to netId's list, which must already exist. A node whose name contains effect, Effect,
        /// shadow or dialog, or is exactly hair or faceFeature, is skipped along with its whole
        /// subtree, so those sprites keep their alpha.
        /// </summary>
        void getSpriteRendererAndSetAlpha0(int netId,Transform transform)
        {
            if (transform.name.Contains("effect") || transform.name.Contains("Effect") || transform.name.Contains("shadow") ||transform.name.Contains("dialog")
            ||transform.name.Equals("hair")||transform.name.Equals("faceFeature"))
            {
                return;
            }
            SpriteRenderer spriteRenderer = transform.GetComponent<SpriteRenderer>();
            if (null != spriteRenderer)
            {
                Color color = spriteRenderer.color;
                color.a = 0;
                spriteRenderer.color = color;
                monster_spriteRenderer_list[netId].Add(spriteRenderer);
            }
            if (transform.childCount == 0)
            {
                return;
            }
            for (int i = 0; i < transform.childCount;i++)
            {
                getSpriteRendererAndSetAlpha0(netId,transform.GetChild(i));
            }
        }
        /// <summary>
        /// Adds one frame's share of the fade to netId's stored alpha, clamps it at 1 and applies
        /// it to every listed renderer. It returns true once the alpha equals 1.
        /// </summary>
        bool setSpriteRendererAlpha(int netId)
        {
            List<SpriteRenderer> list = monster_spriteRenderer_list[netId];
            float alpha = monster_spriteRenderer_alpha[netId];
            alpha += Time.deltaTime / goblin_appear_time;
            if(alpha>1)
            {
                alpha = 1;
            }
            monster_spriteRenderer_alpha[netId] = alpha;
            for (int i = 0; i < list.Count; i++)
            {
                SpriteRenderer sp = list[i];
                Color color = sp.color;
                color.a = alpha;
                sp.color = color;
            }
            if(alpha==1)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Replaces the remaining count with one and zeroes the timer. The goblin then spawns on
        /// the next Update that passes the guards and any discovery check.
        /// </summary>
        public void BornOneGoblin() {
            born_goblin_number = 1;
            born_goblin_timer = 0;
        }
        public void SetDontDropThing()
        {
            isMonsterDropThing = false;
        }

        /// <summary>
        /// The path and key are written here but are not read back in RestoreState.
        /// </summary>
        public virtual void SetSaveState(TorritroStateObject saveDict){
            saveDict.SetAttribute("isDiscover", isDiscover);
            saveDict.SetAttribute("born_goblin_number", born_goblin_number);
            saveDict.SetAttribute("born_goblin_timer", born_goblin_timer);
            saveDict.SetAttribute("isMonsterDropThing", isMonsterDropThing);
            saveDict.SetAttribute("isBornBerserker", isBornBerserker);

            saveDict.SetAttribute("path", ND.Utility.ParseToLudeoNull(ND.Utility.GetGameObjectPath(this.gameObject)));
            saveDict.SetAttribute("key", ND.Utility.ParseToLudeoNull(this.GetKey()));
        }

        public void PreRestoreState(TorritroStateObjectRestore saveDict){}
        public virtual void RestoreState(TorritroStateObjectRestore saveDict){
            saveDict.TryGetAttribute("isDiscover", out isDiscover);
            saveDict.TryGetAttribute("born_goblin_number", out born_goblin_number);
            saveDict.TryGetAttribute("born_goblin_timer", out born_goblin_timer);
            saveDict.TryGetAttribute("isMonsterDropThing", out isMonsterDropThing);
            saveDict.TryGetAttribute("isBornBerserker", out isBornBerserker);
        }

        public UnityEngine.GameObject GetRootObject()
        {
            return gameObject;
        }
        public string GetKey()
        {
            return ND.Utility.GetGameObjectPath(gameObject, true, true);
        }
    }
}
