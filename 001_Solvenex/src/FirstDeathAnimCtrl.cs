/*
 * Plays the first-death animation with the text for the current language. When it ends, it hands
 * over to the genius UI. Input is blocked while the screen cover is reset, the genius UI is shown
 * and the cover removed. Input reaches the GeniusUI layer only after a further 0.8 s.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
public class FirstDeathAnimCtrl : MonoBehaviour
{
  private UIMgr uiMgr;
  private DDSystem ddSystem;
  private Animator anim;
  /// <summary>
  /// Indexed by the integer value of GameLanguage, so the list order must follow that enum.
  /// </summary>
  public List<GameObject> text_list;

  void Start()
  {
    Init();
  }

  [OPS.Obfuscator.Attribute.DoNotRename]
  private void AnimEnd()
  {
    ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;
    ddSystem.menuInputCtrl.SetMenuButtom();
    uiMgr.sceneChange.gameObject.SetActive(true);
    StartCoroutine(DelaySetGeniusUI());
  }

  /// <summary>
  /// Each WaitForEndOfFrame gives the previous UI change a frame to settle before the next one.
  /// </summary>
  IEnumerator DelaySetGeniusUI()
  {
    uiMgr.sceneChange.Default();
    yield return new WaitForEndOfFrame();
    uiMgr.geniusUI.Show();
    yield return new WaitForEndOfFrame();
    uiMgr.sceneChange.UnCover();
    yield return new WaitForSeconds(0.8f);
    ddSystem.inputCtrl.inputLayer = InputController.InputLayer.GeniusUI;
  }

  private void Init()
  {
    if(uiMgr == null)
    {
      uiMgr = UIMgr.Instance;
    }
    if(ddSystem == null)
    {
      ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
    }
    if(anim == null)
    {
      anim = this.GetComponent<Animator>();
    }
  }
  public void PlayAnim()
  {
    // Init runs here as well because PlayAnim can be called before Start.
    Init();
    uiMgr.sceneChange.gameObject.SetActive(false);
    // Starts the state at 10% of its normalized time instead of at the beginning.
    anim.Play("firstDeathAnim",0,0.1f);
    text_list[(int)GameSettingMgr.singleton.language].SetActive(true);
  }
}
}
