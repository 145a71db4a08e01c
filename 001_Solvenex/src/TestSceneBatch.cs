/*
 * Runs a batch of test scenes one after another, waiting a fixed interval between them.
 * startTestBatch sets both flags, starts the coroutine and hands the ball to the first hero. For
 * each scene the coroutine counts down the timer, then checks isStartTest, waits while isTesting
 * is false, and checks again. It then loads the scene with level_1, Normal and index 0, enters
 * through an exit or entry way, and sets every hero's HP to 10000. With an interval of 20 and the
 * list "a", "boss_1", "c", the scene "c" starts about 60 s after "a".
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Solvenex;

public class TestSceneBatch : MonoBehaviour
{
    /// <summary>
    /// Seconds a normal scene stays before the next one loads.
    /// </summary>
    public float check_scene_interval = 20f;

    [HideInInspector]
    public List<string> testScenes_list = new List<string>();
    /// <summary>
    /// Counted down by Time.deltaTime once per frame.
    /// </summary>
    private float check_scene_timer = 0;
    private bool isStartTest = false;
    private bool isTesting = false;

    /// <summary>
    /// Never reset, so a later startTestBatch resumes from the next unplayed scene.
    /// </summary>
    private int cur_scene_index = 0;

    // Start is called before the first frame update
    void Start()
    {
        DontDestroyOnLoad(gameObject);
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void startTestBatch()
    {
        isStartTest = true;
        isTesting = true;
        StartCoroutine(startTestBatchProcess());
        DDSystem system = GameObject.Find("system").GetComponent<DDSystem>();
        // Needs a "socker" object with a Football child and at least one hero, or the lookups
        // fail.
        Football socker = GameObject.Find("socker").GetComponentInChildren<Football>();
        socker.HeroGetBall(system.heros[0]);
    }

    /// <summary>
    /// Clearing isStartTest does not stop the coroutine at once; it exits at its next check, after
    /// the current countdown ends.
    /// </summary>
    public void stopTestBatch()
    {
        if (isStartTest)
        {
            isStartTest = false;
            isTesting = false;
        }
    }

    public void pauseTestBatch()
    {
        isTesting = false;
    }

    public void resumeTestBatch()
    {
        isTesting = true;
    }

    IEnumerator startTestBatchProcess()
    {
        yield return new WaitForEndOfFrame();
        while (cur_scene_index < testScenes_list.Count)
        {
            while (check_scene_timer > 0)
            {
                check_scene_timer -= Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            if (!isStartTest)
            {
                yield break;
            }
            // Pausing is polled every 0.5 s, so resuming takes effect within half a second.
            while (!isTesting)
            {
                yield return new WaitForSeconds(0.5f);
            }
            // Checked again because stopTestBatch also clears isTesting, which would otherwise
            // keep the pause loop running.
            if (!isStartTest)
            {
                yield break;
            }

            // Set before loading, so the next scene waits a full interval unless the boss override
            // below applies.
            check_scene_timer = check_scene_interval;
            GameObject system = GameObject.Find("system");
            if (system != null)
            {
                DDSystem sys = system.GetComponent<DDSystem>();
                if (sys != null) // 目前单机版，负责测试地图环境的对象
                {
                    sys.stageCtrl.setTestScene(testScenes_list[cur_scene_index], StageLevel.level_1, StageType.Normal, 0);
                    if (sys.stageCtrl.cur_stage.exit_ways[0] != null)
                    {
                        sys.stageCtrl.StageWayActive(sys.stageCtrl.cur_stage.exit_ways[0]);
                    }
                    else
                    {
                        sys.stageCtrl.StageWayActive(sys.stageCtrl.cur_stage.entry_way);
                    }
                    for (int i = 0; i < sys.heros.Count; i++)
                    {
                        sys.heros[i].propertiesInspector.maxHp = 10000;
                        sys.heros[i].propertiesInspector.CurrentHp = 10000;
                    }
                }
            }

            if (testScenes_list[cur_scene_index].Contains("boss"))
            {
                // Any scene whose name contains "boss" gets 40 s instead of check_scene_interval.
                check_scene_timer = 40;
            }

            cur_scene_index++;
        }
    }
}
