using Solvenex;
using UnityEngine;

/// <summary>
/// Has no fields; Start and Update are empty.
/// </summary>
public class TestSetStagePrefab : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
