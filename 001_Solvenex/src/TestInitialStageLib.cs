using UnityEngine;

/// <summary>
/// Start and Update are empty, and stage_lib_path is not read here.
/// </summary>
public class TestInitialStageLib : MonoBehaviour
{
    public string stage_lib_path;
    // Use this for initialization
    void Start()
    {

    }
    void Update()
    {
    }
}
