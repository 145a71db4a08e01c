/*
 * Drives the end-of-match screen for PVP. GameOver animates the winner banner in, builds a static
 * UI copy of every hero, shows the winning players' portraits, and slides up a two-entry menu;
 * only then does it register for input. Keyboard input (via onNotify) and pointer callbacks
 * (MenuOver, MenuClick) share m_index and the isCanInput flag. Choosing "continue" broadcasts a
 * Photon RPC so every client runs ContiunesCallBack. Choosing "back" returns this client alone to
 * the main menu. Both paths cover the screen, mute audio and change scene through
 * DelayChangeScene.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using Solvenex;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Solvenex
{
public class UI_PVPGameOver : MonoBehaviour, Observer
{
    /// <summary>
    /// Selection highlights: only the entry at m_index is active. Entry 0 means continue and entry
    /// 1 means back to menu, so at least two entries are required.
    /// </summary>
    public List<GameObject> menuList;
    private int menu_count;

    private DDSystem ddSystem;

    /// <summary>
    /// Keyboard handlers keep this in 0..menu_count-1; MenuOver and MenuClick store their index
    /// unchecked.
    /// </summary>
    private int m_index;//游标记录
    private Vector3 tar_pos;
    private Vector3 far_pos;

    //唯一角色的属性
    public Transform winner_text;
    public Transform player_parent;
    public Transform Winner_list;
    public Transform bottom;


    public Material material;
    /// <summary>
    /// One portrait slot per winner. There must be at least as many slots as winning players, or
    /// the sprite loop in ShowUITimer indexes past the end.
    /// </summary>
    public List<Image> winner_player_image_list;
    /// <summary>
    /// Indexed by PlayerIndex, so it needs an entry for every player index that can win.
    /// </summary>
    public List<Sprite> index_image_list;
    public GameObject ui_player_prefab;
    /// <summary>
    /// Cleared as soon as a menu choice is acted on, so later key presses and clicks are ignored.
    /// </summary>
    private bool isCanInput = true;

    /// <summary>
    /// Sent as the RPC receiver path. Its last segment matches the name Start gives this object.
    /// </summary>
    private const string obj_path = "UI_Root/Menu_Canvas/PVPGameOverMenu";


    void Start()
    {
        ddSystem = GameObject.Find("system").GetComponent<DDSystem>();

        menu_count = menuList.Count;
        ResetMenu();
        // Renamed so the object's scene path matches obj_path for the RPC lookup.
        transform.name = "PVPGameOverMenu";

    }

    public void HandleInput(InputController.KeyType input)
    {
        if (!isCanInput)
        {
            return;
        }
        switch (input)
        {
            case InputController.KeyType.Left:
                ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString());
                // Wraps from the first entry to the last; with two entries, Left at 0 gives 1.
                if (m_index == 0)
                {
                    m_index = menu_count - 1;
                }
                else
                {
                    m_index = (m_index - 1) % menu_count;
                }
                ShowSelectItem();
                break;
            case InputController.KeyType.Right:
                ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString());
                // Wraps forward; with two entries, Right at 1 gives 0.
                m_index = (m_index + 1) % menu_count;
                ShowSelectItem();
                break;
            case InputController.KeyType.PickUp:
                ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString());
                ComfirmItem();
                break;
        }
    }

    /// <summary>
    /// 重置菜单
    /// </summary>
	private void ResetMenu()
    {
        m_index = 0;
        ShowSelectItem();
        ChangeLanguage();
    }

    private void ChangeLanguage()
    {
        // GetComponentInParent finds the label on the entry itself or on an ancestor. The language
        // setting indexes the localized string arrays.
        menuList[0].GetComponentInParent<TMPro.TextMeshProUGUI>().text = UITextCtrl.Instance.continues_str[GameSettingMgr.singleton.language];
        menuList[1].GetComponentInParent<TMPro.TextMeshProUGUI>().text = UITextCtrl.Instance.back_str[GameSettingMgr.singleton.language];
    }

    /// <summary>
    /// 更新菜单按钮
    /// </summary>
    private void ShowSelectItem()
    {
        for (int i = 0; i < menu_count; i++)
        {
            if (i == m_index)
            {
                menuList[i].SetActive(true);
            }
            else
            {
                menuList[i].SetActive(false);
            }
        }
    }

    private void ComfirmItem()
    {
        // Input is switched to IGNORE before acting, so the controller stops routing keys during
        // the transition.
        ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;

        switch (m_index)
        {
            case 0:
                Contiunes();
                break;
            case 1:
                BackToMenu();
                break;
            default:
                break;
        }
    }

    private void Contiunes()
    {
        isCanInput = false;
        UICallMethodEventMessage event_message = new UICallMethodEventMessage();
        event_message.receiver_name = obj_path;
        event_message.method_name = "ContiunesCallBack";
        // Sent to all clients, including this one. Each client then calls ContiunesCallBack on the
        // object at obj_path.
        UIMessageRpcReceiver.Instance.photonView.RPC("RpcUICallMethodEvent", RpcTarget.All, event_message);

    }

    private bool isHadContiunes = false;
    /// <summary>
    /// Several clients may press continue, so this can arrive more than once; the flag makes the
    /// cover and scene change run only once.
    /// </summary>
    private void ContiunesCallBack()
    {

        if (isHadContiunes)
        {
            return;
        }
        isHadContiunes = true;
        UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.Null);

        ddSystem.audioMgr.SetAllSoundEffectIsMute(true);
        StartCoroutine(DelayChangeScene(SceneChange.LoadScene.StartPVPMode));

    }
    IEnumerator DelayChangeScene(SceneChange.LoadScene scene)
    {
        AudioListener.volume = 0;
        ddSystem.audioMgr.SetAllSoundEffectIsMute(true);
        // The "stage" object is kept across the scene load, while the stage's list objects are
        // destroyed first.
        DontDestroyOnLoad(GameObject.Find("stage"));
        ddSystem.stageCtrl.DestroyStageListObj();
        yield return new WaitForSeconds(0.5f);
        AudioListener.volume = 1;
        ddSystem.audioMgr.SetAllSoundEffectIsMute(false);
        // Only the master client loads the next match scene; other clients follow through Photon.
        // Returning to the main menu is a local choice, so any client loads it.
        if (PhotonNetwork.IsMasterClient || scene == SceneChange.LoadScene.MainMenu)
        {
            UIMgr.Instance.sceneChange.ChangeSceneOnServer(scene);
        }


    }

    private void BackToMenu()
    {
        isCanInput = false;
        UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.Null);
        ddSystem.audioMgr.SetAllSoundEffectIsMute(true);
        StartCoroutine(DelayChangeScene(SceneChange.LoadScene.MainMenu));
    }

    public void onNotify(ObEvent obEvent)
    {
        if (obEvent.type == ObEventType.ButtomWasPressed)
        {
            InputListeningData event_data = (InputListeningData)obEvent.obj;
            HandleInput(event_data.input_key);
        }
    }

    public void ClearSelfFromSub()
    {
        InputListeningSub.GetInstance().removeObserver(this);
    }

    private void OnDestroy()
    {
        ClearSelfFromSub();
    }

    public void GameOver()
    {
        ddSystem.camCtrl.StopCamFollow();
        StartCoroutine(ShowUITimer());
    }

    /// <summary>
    /// Sequence: wait 0.5 s, drop the winner text, build hero copies, fill the portraits, grow
    /// them, slide up the bottom menu, and only then accept input.
    /// </summary>
    private IEnumerator ShowUITimer()
    {
        yield return new WaitForSeconds(0.5f);
        UIMgr.Instance.gameUI.Hide();
        Vector3 currentPos = winner_text.localPosition;
        float speed = 400;
        while (true)
        {
            currentPos = winner_text.localPosition;
            currentPos.y -= speed * Time.deltaTime;
            winner_text.localPosition = currentPos;
            // Falls at 400 units per second; starting from y 760, this takes about one second to
            // reach 360.
            if (currentPos.y <= 360)
            {
                break;
            }
            yield return new WaitForEndOfFrame();
        }

        List<int> winner_index_list = new List<int>();
        Creature.TeamType winner_team = ddSystem.pvpMgr.GetWinnerTeam();
        foreach (var player in ddSystem.heros)
        {
            if (player.MyTeamType == winner_team)
            {
                winner_index_list.Add(player.PlayerIndex);
            }

            // Colours are restored and two frames pass before the hero's look is copied, so the
            // copy does not pick up a tinted state.
            player.gameObject.BroadcastMessage("RecoverAllSpriteRendererColor");
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            GameObject ui_player = Instantiate(ui_player_prefab);
            // Removes network animation syncing from the copy, so the copy animates locally only.
            Destroy(ui_player.GetComponent<PhotonAnimatorView>());
            HumanAppearance appearance = ui_player.GetComponent<HumanAppearance>();
            Animator anim = ui_player.GetComponent<Animator>();
            // The appearance is applied from the hero's DNA before DeleteAllMono strips the
            // scripts.
            appearance.ResetAppearent(player.GetComponent<HumanAppearance>().DNA);
            ui_player.transform.SetParent(player_parent);
            ui_player.transform.localScale = new Vector3(100, 100, 1);
            anim.CrossFade("idle", 0.1f);

            // Copies are spaced 250 units apart by PlayerIndex; index 2 sits at x 500 under
            // player_parent.
            ui_player.transform.localPosition = new Vector3(player.PlayerIndex * 250, 0, 0);
            GameObjectProcessor.ChangeObjectLayer(ui_player, "UI", "UI", material);
            DeleteAllMono(ui_player.transform);
        }

        int win_length = winner_index_list.Count;
        int i = 0;
        for (i = 0; i < win_length; i++)
        {
            winner_player_image_list[i].sprite = index_image_list[winner_index_list[i]];
        }

        // i continues from the winner count, so every unused portrait slot is hidden.
        for (; i < winner_player_image_list.Count; i++)
        {
            winner_player_image_list[i].gameObject.SetActive(false);
        }

        // With a single winner, its portrait is centred horizontally.
        if (win_length == 1)
        {
            Vector3 tpos = winner_player_image_list[0].transform.localPosition;
            tpos.x = 0;
            winner_player_image_list[0].transform.localPosition = tpos;
        }

        yield return new WaitForEndOfFrame();
        player_parent.transform.localPosition = new Vector3(-370, 0, 0);
        Winner_list.transform.localPosition = Vector3.zero;
        foreach (var pimage in winner_player_image_list)
        {
            pimage.transform.localScale = new Vector3(0.5f, 0.5f);
        }
        Vector3 currentScale = new Vector3(0.5f, 0.5f);
        float scale_speed = 5;
        while (true)
        {
            foreach (var pimage in winner_player_image_list)
            {
                currentScale = pimage.transform.localScale;
                currentScale.x += scale_speed * Time.deltaTime;
                currentScale.y += scale_speed * Time.deltaTime;
                pimage.transform.localScale = currentScale;
            }
            // The check uses the scale of the last image in the list. Growth runs at 5 per second,
            // so 0.5 to 3 takes about 0.5 s.
            if (currentScale.x >= 3)
            {
                break;
            }
            yield return new WaitForEndOfFrame();
        }

        currentPos = bottom.localPosition;
        speed = 400;
        while (true)
        {
            currentPos = bottom.localPosition;
            currentPos.y += speed * Time.deltaTime;
            bottom.localPosition = currentPos;
            if (currentPos.y >= 0)
            {
                break;
            }
            yield return new WaitForEndOfFrame();
        }

        // Input is enabled only after every animation ends, by setting the menu buttons, the
        // listener layer, and this observer. OnDestroy removes the observer again.
        ddSystem.menuInputCtrl.SetMenuButtom();
        ddSystem.inputCtrl.inputLayer = InputController.InputLayer.Listener;
        InputListeningSub.GetInstance().addObserver(this);
    }

    /// <summary>
    /// Recursively destroys every MonoBehaviour on root and all of its descendants. Non-script
    /// components such as the Animator remain, so the copy can still play idle.
    /// </summary>
    private void DeleteAllMono(Transform root)
    {
        MonoBehaviour[] monobehaviourList = root.GetComponents<MonoBehaviour>();
        for (int i = 0; i < monobehaviourList.Length; i++)
        {
            Destroy(monobehaviourList[i]);
        }
        foreach (var i in root)
        {
            DeleteAllMono((Transform)i);
        }
    }

    /// <summary>
    /// Pointer hover: moves the highlight without confirming.
    /// </summary>
    public void MenuOver(int index)
    {
        if (!isCanInput)
        {
            return;
        }
        m_index = index;
        ShowSelectItem();
    }

    /// <summary>
    /// Pointer click: selects the entry and confirms it at once, like PickUp.
    /// </summary>
    public void MenuClick(int index)
    {
        if (!isCanInput)
        {
            return;
        }
        m_index = index;
        ShowSelectItem();
        ComfirmItem();

    }
}
}
