/*
 * Plays the opening story animation in the player's language, then moves every participant into
 * the tutorial scene. Start turns on the text object for the chosen language, stops the burning
 * fire loop and starts the animation. AnimOver sets up the loading overlay and starts a handshake
 * through DDSystem, passing RpcChangeScene as its callback. GetPrepareData counts ready signals
 * and calls RpcChangeScene once enough have arrived.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DDSampleUI;
using Photon.Pun;
using Photon.Pun.UtilityScripts;
using Photon.Realtime;
using ExitGames.Client.Photon;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
    public class StoryMainMenuAnim : MonoBehaviour
    {

        Animator animator;
        DDSystem ddSystem;
        /// <summary>
        /// Counts ready signals received through GetPrepareData; nothing here resets it, so it
        /// keeps growing for the object's lifetime.
        /// </summary>
        int preapareEnd_num=0;

        void Start()
        {
            animator = GetComponent<Animator>();
            // Each language enables only its own text child; a language not listed falls to
            // default and leaves every text object off.
            switch (GameSettingMgr.singleton.language)
            {
                case GameLanguage.English:
                    transform.Find("story_text").gameObject.SetActive(true);
                    break;
                case GameLanguage.SimplifiedChinese:
                    transform.Find("story_text_ch").gameObject.SetActive(true);
                    break;
                case GameLanguage.Spanish:
                    transform.Find("story_text_sp").gameObject.SetActive(true);
                    break;
                case GameLanguage.Russian:
                    // Russian also swaps the default front background and paper art of the CG04
                    // scene for their Russian versions.
                    transform.Find("story_text_ru").gameObject.SetActive(true);
                    transform.Find("cg34/CG03_04/CG04/main/frontBg/frontBg_default").gameObject.SetActive(false);
                    transform.Find("cg34/CG03_04/CG04/paper/paper_default").gameObject.SetActive(false);
                    transform.Find("cg34/CG03_04/CG04/main/frontBg/frontBg_ru").gameObject.SetActive(true);
                    transform.Find("cg34/CG03_04/CG04/paper/paper_ru").gameObject.SetActive(true);
                    break;
                case GameLanguage.Japanese:
                    transform.Find("story_text_jp").gameObject.SetActive(true);
                    break;
                case GameLanguage.German:
                    transform.Find("story_text_ger").gameObject.SetActive(true);
                    break;
                case GameLanguage.Traditional_Chinese:
                    transform.Find("story_text_tra_ch").gameObject.SetActive(true);
                    break;
                case GameLanguage.Italian:
                    transform.Find("story_text_ita").gameObject.SetActive(true);
                    break;
                case GameLanguage.French:
                    transform.Find("story_text_fr").gameObject.SetActive(true);
                    break;
                default:
                    break;
            }
            // DDSystem is looked up here and must exist before AnimOver runs, because AnimOver
            // uses it for the handshake.
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            ddSystem.audioMgr.stopSoundEffect("fire_environmentBurning");
            animator.Play("storyAnim");
        }

        [DoNotRename]
        void AnimOver()
        {
            // Resets the overlay, shows the loading tip in the current language in yellow, then
            // hands RpcChangeScene to DDSystem under the "Chapter0_IntroComplete" key.
            UIMgr.Instance.sceneChange.Default();
            UIMgr.Instance.sceneChange.SetTipsStr(UITextCtrl.Instance.loading_scene_str[GameSettingMgr.singleton.language], Color.yellow);
            var handshakeEvent = new UICallMethodEventMessage();
            handshakeEvent.method_name = ("GetPrepareData");
            handshakeEvent.receiver_name = ("mainMenu");
            ddSystem.HandshakeAction(RpcChangeScene, "Chapter0_IntroComplete", false);
        }
        public void GetPrepareData(UICallMethodEventMessage evnt)
        {
            preapareEnd_num++;
            // Local multiplayer has no room to wait for, so the first signal changes the scene at
            // once.
            if (GameSettingMgr.singleton.gameType == GameType.LocalMutilPlayer)
            {
                RpcChangeScene();
                return;
            }
            // Online, the scene changes when the count reaches the room's player count, e.g. on
            // the third call with 3 players; later calls also pass the test and call
            // RpcChangeScene again.
            if (preapareEnd_num >= PhotonNetwork.CurrentRoom.PlayerCount)
            {
                RpcChangeScene();
            }
        }
        public void RpcChangeScene()
        {
            // Brings the overlay back to the origin before Cover, so the tutorial transition is
            // drawn in view.
            UIMgr.Instance.sceneChange.transform.localPosition = new Vector3(0, 0, 0);
            SceneChange.LoadScene scene = SceneChange.LoadScene.Tutor;
            UIMgr.Instance.sceneChange.Cover(scene);
        }
    }
}
