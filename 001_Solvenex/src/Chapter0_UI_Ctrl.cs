/*
 * On start, has the UITextCtrl object's language controller spawn the in-game UI.
 */
namespace Solvenex
{
	public class Chapter0_UI_Ctrl : UnityEngine.MonoBehaviour
  {
		void Start ()
    {
      UITextCtrl.Instance.GetComponent<UIChangeLanguageCtrl>().SpawnUIInGameObj();
    }
	}
}
