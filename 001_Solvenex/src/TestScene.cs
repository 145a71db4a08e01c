/*
 * Debug helper that stays across scene loads only when isTestScene is set and otherwise destroys
 * itself on Start. Most actions go through Photon RPCs sent to all clients, and each handler looks
 * up the "system" object's DDSystem. A scene jump waits 0.1 s and then broadcasts the scene name,
 * level, type and index. Each client then sets the test scene on the stage controller and
 * activates an exit way of the current stage. Other helpers set the game round, stage level or
 * difficulty, kill monsters or heroes, pause Photon's message queue and log PhotonView ids.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Solvenex;
using Photon.Pun;

public class TestScene : MonoBehaviourPun
{
    /// <summary>
    /// Read once in Start: true keeps this object through scene loads, false destroys it.
    /// </summary>
    public bool isTestScene = false;
    public string test_scene;
    public int testSceneSelect;
    public Solvenex.StageLevel gameLevel;
    public Solvenex.StageType gameType;
    public int stageIndex;

    public GameDifficultyMode.DifficultyMode difficultyMode;
    public bool isFIlter;
    public bool isBoss;
    public bool isFinal;
    public StageLevel filter_level;
    public StageType filter_type;

    private bool isTestOver = false;

    public int view_id;

    // Start is called before the first frame update
    protected virtual void Start()
    {
        if (isTestScene)
        {
            DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            Destroy(this.gameObject);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // 使用BUILD命令测试场景跳转 
        if (Input.GetKey(KeyCode.F8))
        {
            // GetKey is true on every frame the key is held, so holding F8 starts a new delayed
            // jump on each of those frames.
            TurnToScene();
        }
    }

    /// <summary>
    ///     一键开始游戏测试场景
    /// </summary>
    public void TurnToScene()
    {
        if (Application.isPlaying)
        {
            // Coroutines only run in play mode, so calls made from the editor outside play mode do
            // nothing.
            StartCoroutine(turnToSceneDelay());
        }
    }

    public void CleanScene()
    {
        if (Application.isPlaying)
        {
            GameObject system = GameObject.Find("system");
            if (system)
            {
                DDSystem sys = system.GetComponent<DDSystem>();
                if (sys)
                {
                    // GetComponentsInChildren skips inactive objects by default, so only active
                    // monsters under the current stage's monster layer are killed.
                    Monster[] monster_arr = sys.stageCtrl.cur_stage.monster_layer.GetComponentsInChildren<Monster>();
                    for (int i = 0; i < monster_arr.Length; i++)
                    {
                        if (monster_arr[i])
                        {
                            monster_arr[i].die();
                        }
                    }
                }
            }
        }
    }

    // 这段代码是故意写成不可复用的，如果有别的地方要用到暂停网络功能，
    // 请开发小组用更加复用的方式实现，比如带一个参数，是开是关
    public void StopMessageQueue()
    {
        // While false, Photon stops dispatching incoming messages and RPCs until StartMessageQueue
        // sets it back to true.
        PhotonNetwork.IsMessageQueueRunning = false;
    }
    
    // 这段代码是故意写成不可复用的，如果有别的地方要用到暂停网络功能，
    // 请开发小组用更加复用的方式实现，比如带一个参数，是开是关
    public void StartMessageQueue()
    {
        PhotonNetwork.IsMessageQueueRunning = true;
    }

    public void TestRpc()
    {
        // RpcTarget.All also runs RpcTest on the sending client.
        photonView.RPC("RpcTest", RpcTarget.All);
    }

    [PunRPC]
    public void RpcTest()
    {
        Debug.LogWarning("RpcTest");
    }

    IEnumerator turnToSceneDelay()
    {
        yield return new WaitForSeconds(0.1f);
        // The sender's field values travel as RPC arguments, so every client applies the same
        // scene, level, type and index.
        photonView.RPC("OnEventTurnToScene", RpcTarget.All, test_scene, gameLevel, gameType, stageIndex);
    }

    /// <summary>
    ///     调转特定场景
    /// </summary>
    [PunRPC]
    protected void OnEventTurnToScene(string t_s, StageLevel gl, StageType type, int si)
    {
        DDSystem system = GameObject.Find("system").GetComponent<DDSystem>();
        system.stageCtrl.setTestScene(t_s, gl, type, si);
        // Takes the first matching exit way and returns. For "room_02" that is the first room way,
        // and for "forest_1" it is the first way that is not a room way.
        foreach (StageWay enter_way in system.stageCtrl.cur_stage.exit_ways)
        {
            if (t_s.Contains("room"))
            {
                if (enter_way.isRoomWay)
                {
                    system.stageCtrl.StageWayActive(enter_way);
                    return;
                }
            }
            else
            {
                if (!enter_way.isRoomWay)
                {
                    system.stageCtrl.StageWayActive(enter_way);
                    return;
                }
            }
        }
        // Reached only when no exit way matched the scene name's kind.
        Debug.LogError("error change stage");
        // Falls back to the first exit way, or to the entry way when that slot is null.
        if (system.stageCtrl.cur_stage.exit_ways[0] != null)
        {
            system.stageCtrl.StageWayActive(system.stageCtrl.cur_stage.exit_ways[0]);
        }
        else
        {
            system.stageCtrl.StageWayActive(system.stageCtrl.cur_stage.entry_way);
        }
    }

    /// <summary>
    /// Default round sent by the parameterless SetGameRound.
    /// </summary>
    public int game_round = 1;

    public void SetGameRound()
    {
        photonView.RPC("OnEventSetGameRound", RpcTarget.All, game_round);
    }

    /// <summary>
    /// The parameter hides the field, so the passed value is sent and the field stays unchanged.
    /// </summary>
    public void SetGameRound(int game_round)
    {
        photonView.RPC("OnEventSetGameRound", RpcTarget.All, game_round);
    }

    public void SetDifficulty()
    {
        // Applied only to the local player, with no RPC.
        GameObject.Find("system").GetComponent<DDSystem>().GetLocalPlayer().ChangeDifficultyModeInGame(difficultyMode);
    }

    [PunRPC]
    protected void OnEventSetGameRound(int g_r)
    {
        DDSystem system = GameObject.Find("system").GetComponent<DDSystem>();
        system.gameDataMgr.TestSetGameRound(g_r);
        
        Debug.Log(system.gameDataMgr.GetGameRound());
    }

    public void SetStageLevel()
    {
        photonView.RPC("OnEventSetStageLevel", RpcTarget.All, gameLevel, gameType);
    }

    [PunRPC]
    protected void OnEventSetStageLevel(StageLevel gl, StageType type)
    {
        DDSystem system = GameObject.Find("system").GetComponent<DDSystem>();
        // Only sets the controller's level and type; no stage is loaded here.
        system.stageCtrl.level = gl;
        system.stageCtrl.type = type;
    }

    public void GetPhotonViewNum()
    {
        // FindObjectsOfType returns only views on active objects.
        PhotonView[] photon_arr = GameObject.FindObjectsOfType<PhotonView>();
        Debug.LogWarning("All photon view num : " + photon_arr.Length);
        foreach (PhotonView photon in photon_arr)
        {
            Debug.LogWarning(photon.ViewID);
        }
    }

    public void GetGameObjectByViewId()
    {
        PhotonView[] photon_arr = GameObject.FindObjectsOfType<PhotonView>();
        foreach (PhotonView photon in photon_arr)
        {
            if (photon.ViewID == view_id)
            {
                Debug.LogWarning("find gameObject by view_id " + view_id + " , name : " + photon.name);
                return;
            }
        }
        Debug.LogWarning("can't find gameObject by view_id " + view_id);
    }

    public void ResetPhotonViewObj()
    {
        PhotonView[] photon_arr = GameObject.FindObjectsOfType<PhotonView>();
        foreach (PhotonView photon in photon_arr)
        {
            // Applied to every PhotonView on an active object.
            photon.ViewID = -1;
        }
    }

    /// <summary>
    ///     场景内杀死所有玩家
    /// </summary>
    public void KillPlayer(bool isLocal = true)
    {
        // True zeroes only the local player's HP; false zeroes every hero in
        // DDSystem.Instance.heros.
        if (isLocal)
        {
            DDSystem.Instance.GetLocalPlayer().propertiesInspector.CurrentHp = 0;
        }
        else
        {
            foreach (Hero hero in DDSystem.Instance.heros)
            {
                hero.propertiesInspector.CurrentHp = 0;
            }
        }
    }

    public void RevertGameOver()
    {
    }
}
