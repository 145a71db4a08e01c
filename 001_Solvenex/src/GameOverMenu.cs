/*
 * Runs the PVE game-over flow. Update watches the heroes and, once every one is dead, saves data
 * and starts a timed sequence. That sequence blocks input, blurs the camera, hides the HUD and
 * plays the game-over animation, which slides the menu in. Confirming the menu sends an RPC to all
 * clients; each runs the callback once, covers the screen and moves to the statistics scene. Input
 * stays on IGNORE until the menu reaches its target, then switches to OverMenu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace Solvenex
{
public class GameOverMenu : MonoBehaviour
{

  public List<GameObject> menuList;

  private int m_index;
  private int menu_count;
  /// <summary>
  /// The menu rests at y = -100 when shown and is parked at y = -744 when hidden. At 380 units/s
  /// the 644-unit slide takes about 1.7 s.
  /// </summary>
  private Vector3 tarPos = new Vector3(0, -100, 0);
  private Vector3 farPos = new Vector3(0, -744, 0);
  [NonSerialized]
  public bool isGameOver = false;
  private float moveSpeed = 380f;
  private DDSystem ddSystem;
  /// <summary>
  /// Sent as the RPC receiver name so each client can route the callback to this menu.
  /// </summary>
  private const string obj_path = "UI_Root/Menu_Canvas/GameOverMenu";

  // Start is called before the first frame update
  void Start()
  {
    ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
    menu_count = menuList.Count;
    ResetMenu();
    isGameOver = false;
    GameSettingMgr.singleton.isGameOver = false;
  }

  private bool IsAllHadBorn()
  {
    foreach(var hero in ddSystem.heros)
    {
      if(!hero.isBorn)
      {
        return false;
      }
    }
    return true;
  }
  // Update is called once per frame
  void Update()
  {
    // Time is counted and deaths checked only in PVE, after the heroes list holds exactly
    // player_num heroes, and until game over.
    if(GameSettingMgr.singleton.gameMode != GameMode.PVE)
    {
      return;
    }
    if(ddSystem.heros.Count <= 0)
    {
      return;
    }
    if(ddSystem.heros.Count != GameSettingMgr.singleton.player_num)
    {
      return;
    }
    if(isGameOver)
    {
      return;
    }
    StatisticsData.Instance.total_time += Time.deltaTime;
    bool isAllDie = true;
    foreach(var hero in ddSystem.heros)
    {
      // One hero that is unborn, alive or not yet allowed to end the game is enough to keep the
      // game going.
      if(!hero.isBorn || !hero.IsDie || !hero.isCanGameOver)
      {
        isAllDie = false;
        break;
      }
    }
    if(isAllDie)
    {
      // Both flags are set before GameOver so the sequence starts only once.
      isGameOver = true;
      GameSettingMgr.singleton.isGameOver = true;
      GameOver();
    }
  }

  public void GameOver()
  {
    ddSystem.profileMgr.SaveProfile();
    //SoulFromBagSystem to SaveData
    ddSystem.gameDataMgr.ReadSoulFromBagSystem();
    transform.localPosition = farPos;
    ShowSelectItem();
    for(int i = 0; i < menu_count; i++)
    {
      menuList[i].GetComponent<Image>().SetNativeSize();
      // The PickUp key icon matches the current input device.
      if(GameSettingMgr.singleton.isUseJoystick)
      {
        menuList[i].GetComponentInChildren<KeySpriteUI>().SetInfo(ddSystem.inputMapping.GetMenuJoystickInfo(InputController.KeyType.PickUp));
      }
      else
      {
        menuList[i].GetComponentInChildren<KeySpriteUI>().SetInfo(ddSystem.inputMapping.GetMenuKeyInfo(InputController.KeyType.PickUp));
      }
    }

    ddSystem.audioMgr.StopBkgMusic();
    StartCoroutine(DelayOver());
  }

  IEnumerator DelayOver()
  {
    // Input is ignored for the whole sequence: 1 s before the blur and HUD hiding, then 2 s more
    // before the animation.
    ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;
    yield return new WaitForSeconds(1f);
    Camera.main.BroadcastMessage("blurCamera",true);
    UIMgr.Instance.bossUICtrl.gameObject.SetActive(false);
    UIMgr.Instance.gameUI.Hide();
    UIMgr.Instance.bloodEdg.Hide();
    UIMgr.Instance.pauseMenu.HideMenu();
    UIMgr.Instance.tipBoxMgr.HideAll();
    yield return new WaitForSeconds(2f);
    UIMgr.Instance.gameOverAnim.gameObject.SetActive(true);
    UIMgr.Instance.gameOverAnim.Show();
    ddSystem.menuInputCtrl.SetMenuButtom();
    foreach(var hero in ddSystem.heros)
    {
      // Heroes are re-parented under the system object.
      hero.transform.parent = ddSystem.transform;
    }
    CheatChecker.Instance.StopCheatCheck();
  }

  
  

  public void HandleInput(InputController.KeyType input)
  {

    if(input == InputController.KeyType.PickUp)
    {
      ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString());
      // Gameplay is ended on the manager only when an instance exists.
      ND.LudeoManager.Instance?.EndGameplay();
      ComfirmItem();
    }
  }
  private void ResetMenu()
  {
    m_index = 0;
    HideAll();
  }

  private void ShowSelectItem()
  {
    for(int i = 0; i < menu_count; i++)
    {
      menuList[i].SetActive(true);
    }
  }

  private void HideAll()
  {
    for(int i = 0; i < menu_count; i++)
    {
      menuList[i].SetActive(false);
    }
  }

  private void ComfirmItem()
  {
    // Input is blocked first, so further presses stay ignored while the statistics transition
    // runs. Only index 0 has an action.
    ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;
    if(m_index == 0)
    {
      ShowStatisticsUI();
    }
  }

  /// <summary>
  /// 统计界面
  /// </summary>
  public void ShowStatisticsUI()
  {
    var message = new UICallMethodEventMessage();
    message.receiver_name = obj_path;
    message.method_name = "ShowStatisticsUICallBack";
    // Sent to every client with RpcTarget.All, so each one runs ShowStatisticsUICallBack through
    // the receiver path.
    UIMessageRpcReceiver.Instance.photonView.RPC("RpcUICallMethodEvent",RpcTarget.All,new object[] { message });
  }
  private bool isHadShowStatistics = false;
  private void ShowStatisticsUICallBack(UICallMethodEventMessage evet)
  {
    // Guards against repeated RPCs or clicks restarting the transition on this instance.
    if(isHadShowStatistics)
    {
      return;
    }
    isHadShowStatistics = true;
    UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.Null);
    UIMgr.Instance.gameOverAnim.Hide();
    StartCoroutine(DelayChangeToStatisticsScene());
  }
  IEnumerator DelayChangeToStatisticsScene()
  {
    yield return new WaitForSeconds(0.5f);
    ddSystem.manualDataMgr.SaveData();
    // Audio is muted for the 0.5 s while stage objects are destroyed, then restored before the
    // scene change.
    AudioListener.volume = 0;
    ddSystem.audioMgr.SetAllSoundEffectIsMute(true);
    var stage = GameObject.Find("stage");
    if(stage)
    {
      // The stage object is kept alive across the scene load.
      DontDestroyOnLoad(stage);
    }
    ddSystem.stageCtrl.DestroyStageListObj();
    yield return new WaitForSeconds(0.5f);
    AudioListener.volume = 1;
    ddSystem.audioMgr.SetAllSoundEffectIsMute(false);
    UIMgr.Instance.sceneChange.ChangeSceneOnServer(SceneChange.LoadScene.StatisticsUI);
  }
  /// <summary>
  /// 动画方式显示出
  /// </summary>
  public void ShowMenuByAnim()
  {
    StartCoroutine(ShowAnim(tarPos, true));
  }

  public void MouseClick(int index)
  {
    // Clicks are accepted only while the menu owns input.
    if(ddSystem.inputCtrl.inputLayer == InputController.InputLayer.OverMenu)
    {
      m_index = index;
      ComfirmItem();
    }
  }

  public void Hide()
  {
    transform.localPosition = farPos;
  }

  private IEnumerator ShowAnim(Vector3 endPos, bool isShow)
  {
    Vector3 curPos = transform.localPosition;
    float speed = moveSpeed;
    // The direction comes from where the menu starts. From farPos (-744) toward tarPos (-100) the
    // speed is +380.
    if(curPos.y > endPos.y)
    {
      speed = -moveSpeed;
    }
    while(true)
    {
      curPos = transform.localPosition;
      curPos.y += speed * Time.deltaTime;
      transform.localPosition = curPos;

      if(isShow)
      {
        // The loop stops at the first frame at or past the target, without clamping, so the menu
        // can overshoot by one frame's step. Input switches to OverMenu and save errors are only
        // logged.
        if(curPos.y >= endPos.y)
        {
          ddSystem.inputCtrl.inputLayer = InputController.InputLayer.OverMenu;
          //在死亡界面的时候保存数据
          try
          {
            ddSystem.gameDataMgr.SaveData();
          }
          catch(System.Exception e)
          {
            Debug.LogError(e);
          }
          break;
        }
      }
      else
      {
        if(curPos.y <= endPos.y)
        {
          break;
        }
      }
      yield return new WaitForEndOfFrame();
    }

    yield return new WaitForSeconds(1f);

    // After a one-second pause, an IGNORE input layer is switched back to OverMenu.
    if(ddSystem.inputCtrl.inputLayer == InputController.InputLayer.IGNORE)
    {
      ddSystem.inputCtrl.inputLayer = InputController.InputLayer.OverMenu;
    }
  }
}
}
