/*
 * Samples the frame rate while a check runs and keeps a running average across sessions in
 * PlayerPrefs. It raises FrameRateInstability when low samples pile up within a five-minute
 * window, and GamePlayTooLong after each two hours of checked play. Start loads the stored state
 * and sets Instance. Update does nothing until StartChecker is called.
 */
using System;
using UnityEngine;

namespace Solvenex
{
    //用来检测设备FPS工具类
    public class FPSChecker : MonoBehaviour
    {
        //是否需要检测
        private bool isNeedFPSChecker;
        //FPS变得太不稳定
        public Action FrameRateInstability;

        //一次Checker最大时长
        private const float CheckerMaxTime = 300.0f;
        //本次Checker总时长
        private float checkerTotalTimer;
        //是否开启检测
        private bool isStartChecker;
        //本次checker FPS小于10的次数
        private int lowerFPSTimes;
        //平均FPS
        public float AverageFPS { get; protected set; }
        //FPS统计次数
        private int FPSCheckeTimes;
        private float m_UpdateShowDeltaTime = 0.5f;
        private float m_LastUpdateShowTime = 0.0f;
        private int m_FrameUpdate = 0;
        //游戏长时间
        private float gamePlayTimer;
        public Action GamePlayTooLong;
        public static FPSChecker Instance
        {
            get;
            protected set;
        }

        void Start()
        {
            Instance = this;
            checkerTotalTimer = CheckerMaxTime;
            lowerFPSTimes = 0;
            // A stored flag of 0, or no stored flag, means checking is still wanted. The flag is
            // set to 1 once instability has been reported, so later sessions do not report it
            // again.
            isNeedFPSChecker = PlayerPrefs.GetInt("isNeedFPSChecker", 0) == 0 ? true : false;
            FPSCheckeTimes = PlayerPrefs.GetInt("FPSCheckeTimes",0);
            AverageFPS = PlayerPrefs.GetFloat("AverageFPS",55);
            Debug.Log("AverageFPS "+ AverageFPS);
            DontDestroyOnLoad(this.gameObject);
            gamePlayTimer = 0;
        }

        public void StartChecker() {
            isStartChecker = true;
            // Starting the sample window here keeps the time spent stopped out of the first
            // sample.
            m_LastUpdateShowTime = Time.realtimeSinceStartup;
        }

        public void StopChecker() {
            isStartChecker = false;
        }

        void OnDestroy()
        {
            PlayerPrefs.SetFloat("AverageFPS", AverageFPS);
            PlayerPrefs.SetInt("FPSCheckeTimes", FPSCheckeTimes);
        }
        //外部方法，退出游戏或者段开联网时，关闭检测，并且重置各项参数到初始状态，就是能允许和下个场景的检测重叠
        public void StopCheckerAndClear()
        {
            isStartChecker = false;
            checkerTotalTimer = CheckerMaxTime;
            lowerFPSTimes = 0;
        }

        //开始检测帧率
        void Update()
        {

            if (isStartChecker)
            {
                checkerTotalTimer -= Time.deltaTime;
                //this_game_checker调节数量
                if (checkerTotalTimer < 0)
                {

                    // The low-sample count restarts every 300 seconds of scaled time, so 100 low
                    // samples must fall within one window.
                    checkerTotalTimer = CheckerMaxTime;
                    lowerFPSTimes = 0;

                }

                m_FrameUpdate++;
                //刷新间隔导致FPS检查太苛刻，改成0.5秒刷新一次，玩家感受小，性能消耗小
                if ((Time.realtimeSinceStartup - m_LastUpdateShowTime) >= m_UpdateShowDeltaTime)
                {
                    // Frames divided by the real seconds elapsed: for example, 30 frames over 0.5
                    // s gives 60 fps.
                    float fps = m_FrameUpdate / (Time.realtimeSinceStartup - m_LastUpdateShowTime);
                    m_FrameUpdate = 0;
                    m_LastUpdateShowTime = Time.realtimeSinceStartup;
                    // Incremental mean over every sample ever taken: an average of 55 after 9
                    // samples plus a 45 fps sample gives (495 + 45) / 10 = 54.
                    AverageFPS = (AverageFPS * FPSCheckeTimes + fps) / (FPSCheckeTimes + 1);
                    FPSCheckeTimes++;
                    // With a target of 60, any sample under 40 fps counts as low.
                    if (fps < Application.targetFrameRate - 20)
                    {
                        lowerFPSTimes++;
                    }
                }


                if (lowerFPSTimes >= 100 && isNeedFPSChecker)
                {
                    Debug.LogError("FrameRateInstability");
                    isNeedFPSChecker = false;
                    PlayerPrefs.SetInt("isNeedFPSChecker", 1);
                    if (FrameRateInstability != null)
                    {
                        FrameRateInstability();
                    }
                }

                //判断游戏时长
                gamePlayTimer += Time.deltaTime;
                // This is 7200 seconds of scaled time, counted only while the checker runs. It
                // resets after firing, so the callback repeats every two hours.
                if (gamePlayTimer >= (2 * 60 * 60))
                {
                    gamePlayTimer = 0;
                    if (GamePlayTooLong != null)
                    {
                        GamePlayTooLong();
                    }
                }
            }



        }

        public void SetDefaultFps(float fps)
        {
            // A missing key reads as 0 here, so this sets the average only on first use or when 0
            // was stored, replacing Start's default of 55.
            if(PlayerPrefs.GetFloat("AverageFPS", 0) == 0 )
            {
                PlayerPrefs.SetFloat("AverageFPS", fps);
                AverageFPS = fps;
            }
        }
    }
}
