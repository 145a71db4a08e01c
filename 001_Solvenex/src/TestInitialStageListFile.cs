/*
 * Inspector component exposing a scene-refresh flag and a public InitialStageListFile entry point.
 */
using UnityEngine;

public class TestInitialStageListFile : MonoBehaviour
{
    [Tooltip("是否刷新BuildSetting中的场景，正常不需要勾选")]
    public bool isReflashBuildSettings = false;
    public void InitialStageListFile()
    {
    }

}
