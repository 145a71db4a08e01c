/*
 * Drives the final boss's main head: it starts one of two attack animations depending on the
 * seed's parity, and it holds the handlers that spawn seeded lightning, flash or blank the screen
 * cover, recolor the sky and run the ending. Attack stores the seed, and EvtBornLightning reseeds
 * Unity's Random with it and then increments it, so clients given the same seed place each bolt at
 * the same spot. EvtChangeSky starts ShowLastStory, which hides the UI, plays the staff roll,
 * saves the profile and game data, and then covers to the statistics screen. EvtEnlargeCamera
 * zooms the orthographic camera out to size 8.
 */
using DrareRix;
using OPS.Obfuscator.Attribute;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Solvenex
{
    public class AI_Boss_DeathSpiritFinal_Head_Main : AI_Boss_DeathSpiritFinal_Head_Base
    {
        public Transform environment;
        public Animator screen_cover;
        public SpriteRenderer moon_sr;
        public List<SpriteRenderer> cloud_list;
        public List<SpriteRenderer> sky_list;
        public Light sun_light;


        protected override void Start()
        {
            base.Start();
        }
        // Update is called once per frame
        protected override void Update()
        {
            base.Update();
            if (isOver)
                return;
            if (!main_body.isStartAI)
                return;
            if (main_body.isBossDied)
                return;
        }
        /// <summary>
        /// Even seeds play attack0 and odd seeds play attack1. The main body sends odd seeds for
        /// its timed lightning cast and even seeds for ordinary picks. isAtking set here is what
        /// the main body counts to cap busy heads and to block conflicting ones.
        /// </summary>
        public override void Attack(int seed)
        {
            m_seed = seed;
            atk_timer = 0;
            isAtking = true;
            if (seed % 2 == 0)
            {
                m_animator.CrossFade("attack0", 0.1f);
            }
            else
            {
                m_animator.CrossFade("attack1", 0.1f);
            }
        }
        public override void BossDie()
        {
            base.BossDie();
        }

        [DoNotRenameAttribute()]
        void EvtBornLightning()
        {
            // Reseeding with the shared seed makes the Random calls below give the same results on
            // every client that received that seed. The m_seed++ at the end gives the next bolt of
            // the same attack a different seed.
            Random.InitState(m_seed);
            Vector2 born_position = new Vector2(35, -0.4f);
            // Only seeds divisible by 4 aim at a hero. For example, seed 7 gives a random offset,
            // and after the increment seed 8 targets a random hero; a negative seed such as -8
            // also yields 0 here. An empty hero slot puts the bolt at this head's position.
            if (m_seed % 4 == 0)
            {
                int ran_index = Random.Range(0, ddSystem.heros.Count);
                if (ddSystem.heros[ran_index] != null)
                {
                    born_position = ddSystem.heros[ran_index].transform.position;
                }
                else
                {
                    born_position = transform.position;
                }
            }
            else
            {
                // The integer overload yields a whole-degree angle from 0 to 359. Because the y
                // part is divided by 4, the bolt lands inside an ellipse around (35, -0.4)
                // reaching 8 units in x and 2 in y.
                float ran_angle = Random.Range(0, 360);
                float ran_length = Random.Range(0f, 8f);
                born_position.x += ran_length * Mathf.Cos(Mathf.Deg2Rad * ran_angle);
                born_position.y += ran_length * Mathf.Sin(Mathf.Deg2Rad * ran_angle) / 4;
            }
            GameObject lightning = ddSystem.effectsMgr.getEffectByName("lightning_evil");
            lightning.transform.position = born_position;
            DamageInfo lightning_dInfo = lightning.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            // The bolt deals 80% of the head's attack damage, truncated to an int: atk_damage 25
            // gives 20.
            lightning_dInfo.damage = (int)(atk_damage * 0.8f);
            lightning_dInfo.hard_value = 15;
            lightning_dInfo.tag = "eDamage_collider";
            m_seed++;
        }
        [DoNotRenameAttribute()]
        void EvtOpenEnvironment()
        {
            environment.gameObject.SetActive(true);
        }
        [DoNotRenameAttribute()]
        void EvtFlashScreen()
        {
            screen_cover.Play("born", 0, 0);
        }
        [DoNotRenameAttribute()]
        void EvtBlankScreen()
        {
            screen_cover.Play("blank", 0, 0);
        }
        [DoNotRenameAttribute()]
        void EvtChangeSky()
        {
            moon_sr.color = new Color(0.49f, 0.49f, 0.91f, 1);
            foreach (SpriteRenderer sr in cloud_list)
            {
                if (null != sr)
                {
                    sr.color = new Color(0.55f, 0.53f, 0.88f, 0.87f);
                }
            }
            foreach (SpriteRenderer sr in sky_list)
            {
                if (null != sr)
                {
                    sr.color = new Color(0.41f, 0.52f, 0.83f, 1);
                }
            }
            sun_light.color = new Color(0.82f, 0.77f, 1, 1);
            screen_cover.transform.parent = ddSystem.stageCtrl.cur_stage.other_layer;
            environment.gameObject.SetActive(false);

            StartCoroutine(ShowLastStory());
        }

        IEnumerator ShowLastStory()
        {
            UIMgr.Instance.gameUI.Hide();
            UIMgr.Instance.tipBoxMgr.HideAll();
            UIMgr.Instance.reviveUIMgr.HideAll();
            // Six seconds after the sky change, input is ignored and the screen is covered without
            // loading a scene. Three seconds later the cover is cleared and the game, tip and
            // revive UIs are hidden again.
            yield return new WaitForSeconds(6f);

            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;
            UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.Null);
            yield return new WaitForSeconds(3f);

            UIMgr.Instance.sceneChange.Empty();
            UIMgr.Instance.gameUI.Hide();
            UIMgr.Instance.tipBoxMgr.HideAll();
            UIMgr.Instance.reviveUIMgr.HideAll();

            // The camera is sent far from the stage so nothing of the fight shows behind the staff
            // roll.
            DDSystem.MainCamera.transform.position = new Vector3(10000, 10000, 0);

            StaffUI staffUI = UIMgr.Instance.settingUI.ShowStaffOnStroy();
            // Waits for the staff roll to stop scrolling down, then saves the profile, soul data
            // and persisted game data before covering to the statistics scene.
            yield return new WaitUntil(() => !staffUI.IsScrollingDown);
            UIMgr.Instance.settingUI.HideStaffOnStroy();
            ddSystem.profileMgr.SaveProfile(false);
            ddSystem.gameDataMgr.ReadSoulFromBagSystem();
            ddSystem.gameDataMgr.SaveData();
            GameDataPersistance.SaveData();

            UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.StatisticsUI);
        }
        [DoNotRenameAttribute()]
        void EvtEnlargeCamera()
        {
            StartCoroutine(EnlargeCameraProcess());
        }
        IEnumerator EnlargeCameraProcess()
        {
            // Grows the view by 3 units a second until it reaches 8; from 5 this takes about one
            // second. The last step can overshoot 8 slightly, and a size already at 8 or more is
            // left unchanged.
            while (Camera.main.orthographicSize < 8)
            {
                float new_size = Camera.main.orthographicSize + Time.deltaTime * 3;
                Camera.main.orthographicSize = new_size;
                yield return new WaitForEndOfFrame();
            }
        }
    }
}
