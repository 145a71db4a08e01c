using UnityEngine;
using Solvenex;

// 原来的函数api在这个版本没办法完全复原场景 所以我给抽空了
public class TestRebindPrefab : MonoBehaviour
{
    /// <summary>
    /// Set in the Inspector; this component has no runtime behaviour of its own.
    /// </summary>
    public GameObject prefab_obj;

    void Awake()
    {
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }
}
