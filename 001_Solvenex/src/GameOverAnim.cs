/*
 * Wraps the game-over Animator: Show cross-fades into the game-over state, Hide plays the
 * next-scene state, and ShowOverMenu starts the menu's slide-in.
 */
using OPS.Obfuscator.Attribute;
using UnityEngine;

namespace Solvenex
{
public class GameOverAnim : MonoBehaviour
{
  private Animator animator;
  // Start is called before the first frame update
  void Start()
  {
    animator = this.GetComponent<Animator>();
  }

  [DoNotRename]
  private void ShowOverMenu()
  {
    UIMgr.Instance.gameOverMenu.ShowMenuByAnim();
  }

  public void Show()
  {
    // Fetched lazily because GameOverMenu activates this object and calls Show right away,
    // possibly before Start.
    if(animator == null)
    {
      animator = this.GetComponent<Animator>();
    }
    // Blends into the game-over state over 0.1 of normalized time.
    animator.CrossFade("gameOver",0.1f);
  }

  public void Hide()
  {
    if(animator == null)
    {
      animator = this.GetComponent<Animator>();
    }
    animator.Play("nextScene");
  }
}
}
