using Photon.Pun;
using Solvenex;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TestScript : MonoBehaviourPun
{
    // Start is called before the first frame update
    void Start()
    {
        // Runs once on Start and sends LoadSceneOver to the master client only.
        photonView.RPC("LoadSceneOver", RpcTarget.MasterClient);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
