/*
 * Lets the EXIT key skip the chapter 0 intro: Start switches input to the listener layer and
 * subscribes to input events, onNotify routes press and release events, and an EXIT press
 * unsubscribes and runs a timed teardown. The teardown mutes audio, blocks input, covers the
 * screen and halts the earl's coroutines. It then hides the old stage and hands off through a
 * handshake whose callback loads the tutorial scene and destroys this object.
 */
using System.Collections;
using UnityEngine;

namespace Solvenex
{
  public class Chapter0_SkipAnim : MonoBehaviour , Observer
  {
    private DDSystem ddSystem;

    void Start()
    {
      GameObject system = GameObject.Find("system");
      if (system != null)
      {
        ddSystem = system.GetComponent<DDSystem>();
      }
      ddSystem.inputCtrl.inputLayer = InputController.InputLayer.Listener;

      InputListeningSub.GetInstance().addObserver(this);
      Debug.LogWarning(ddSystem.inputCtrl.inputLayer);
    }

    public void onNotify(ObEvent obEvent)
    {
      switch (obEvent.type)
      {
        case ObEventType.ButtomWasPressed:
          // The event payload is cast without a type check, so press and release events must carry
          // InputListeningData.
          InputListeningData tran_type_1 = (InputListeningData)obEvent.obj;
          ButtomPressed(tran_type_1.input_key);
          break;
        case ObEventType.ButtomReleased:
          InputListeningData tran_type_2 = (InputListeningData)obEvent.obj;
          ButtomReleased(tran_type_2.input_key);
          break;
        default:
          break;
      }
    }


    public void SkipAnim()
    {
      StartCoroutine (SkipAnimTimer ());
    }
    IEnumerator SkipAnimTimer()
    {
      Debug.LogWarning("SkipAnimTimer  ");

      AudioListener.volume = 0f;
      ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;

      UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.WaitForSkip);
      Chapter0_EvilEarl earl = FindObjectOfType<Chapter0_EvilEarl>();
      if (earl != null)
        earl.StopAllCoroutines();

      yield return new WaitForSeconds (2f);

      GameObject sunlight = GameObject.Find ("sunlight");
			if (sunlight != null) {
				sunlight.SetActive (false);
			}
			GameObject stage = GameObject.Find ("stage");
			if (stage != null) {
				// Renaming keeps later GameObject.Find("stage") calls from returning the old
				// stage, and y 200 moves it out of view until it is destroyed.
				stage.transform.name = "stage_toDelete";
				stage.transform.position = new Vector3 (0, 200, 0);
			}

			yield return new WaitForSeconds(0.5f);

      ddSystem.stageCtrl.DestroyOldStageObj();
      // The delegate runs from the handshake keyed "Chapter0_IntroComplete"; destroying this
      // object there also triggers OnDestroy, which removes it from the input subject.
      ddSystem.HandshakeAction(
        delegate ()
        {
          Photon.Pun.PhotonNetwork.LoadLevel("chapter2_scene1_tutor");
          Destroy(gameObject);
        }
        , "Chapter0_IntroComplete", false);

      //change scene
    }

    void OnDestroy()
    {
			ClearSelfFromSub ();
		}

    public void ClearSelfFromSub()
    {
      InputListeningSub.GetInstance().removeObserver(this);
    }

    protected virtual void ButtomPressed(InputController.KeyType key)
    {
      switch (key)
      {
        // EXIT unsubscribes this object before starting the skip; every other key is ignored.
        case InputController.KeyType.EXIT:
          Debug.LogWarning("skip anim  ButtomPressed  ");
          InputListeningSub.GetInstance().removeObserver(this);
          SkipAnim();
          break;

        default:
          break;
      }
    }

    protected virtual void ButtomReleased(InputController.KeyType key)
    {
    }

	}
}
