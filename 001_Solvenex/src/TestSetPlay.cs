using UnityEngine;
using Solvenex;

public class TestSetPlay : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        Debug.Log("Set Game State = Play");
        // Forces the Play state on Start, whatever the current state is.
        GameStateController.getsSingleton().setGameState(GameState.Play);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
