/*
 * Keeps dynamic-font glyphs available when the game language changes or a font texture is rebuilt.
 * It listens for language-change notifications and for Font.textureRebuilt. In Simplified Chinese
 * or Japanese, a rebuilt font has the character set from the UI/chinese text asset re-requested
 * and is flagged. LateUpdate then forces a mesh update on every TextMeshPro text under UIMgr whose
 * source font is the flagged font. Language changes also trigger a canvas refresh three frames
 * later.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex
{
  public class DynamicFontText : MonoBehaviour,Observer
  {
    private bool isDirty = false;
    private Font dirtyFont;
    public Font baseFont_SourceHanSansCN_Blod;
    public Font baseFont_PatuaOne_Regular;
    public Font baseFont_Akrobat_Bold;
    /// <summary>
    /// Static, so the character list is loaded once and shared by all instances.
    /// </summary>
    private static string chineseTxt;

    void Start()
    {
      GameLanguageChangeSub.GetInstance().addObserver(this);
      Font.textureRebuilt += OnFontTextureRebuilt;
    }

    void OnFontTextureRebuilt(Font changedFont)
    {
      GameLanguage language = GameSettingMgr.singleton.language;
      if (language == GameLanguage.SimplifiedChinese || language == GameLanguage.Japanese)
      {
        // chineseTxt is static; it is loaded here if FixBreakenWordChinese has not set it yet.
        if (chineseTxt == null)
        {
          chineseTxt = (Resources.Load("UI/chinese") as TextAsset).ToString();
        }
        // Clearing characterInfo before re-requesting the characters makes the rebuilt texture
        // contain the whole listed set again.
        changedFont.characterInfo = null;
        changedFont.RequestCharactersInTexture(chineseTxt);
        
        isDirty = true;
        dirtyFont = changedFont;
      }
    }

    void LateUpdate()
    {
      if (isDirty)
      {
        // The flag is cleared before the UIMgr check, so a rebuild seen while UIMgr is absent is
        // dropped rather than retried.
        isDirty = false;

        if (UIMgr.Instance == null)
        {
          return;
        }

        var tmps = UIMgr.Instance.transform.GetComponentsInChildren<TextMeshProUGUI>();
        foreach (var tmp in tmps)
        {
          if (tmp.font != null && tmp.font.sourceFontFile == dirtyFont)
          {
            tmp.ForceMeshUpdate();
          }
        }
        dirtyFont = null;
      }
    }


    private void FixBreakenWordChinese()
    {
      if (chineseTxt == null)
      {
        chineseTxt = (Resources.Load("UI/chinese") as TextAsset).ToString();
      }

      baseFont_SourceHanSansCN_Blod.RequestCharactersInTexture(chineseTxt);
    }

    private void FixBreakenWordEnglish()
    {
    }

    private void FixBreakenWordRussian()
    {
    }

    public void onNotify(ObEvent obEvent)
    {
      if (obEvent.type == ObEventType.GameLanguageChange)
      {
        ChangeLanguage();
      }
    }

    public void ChangeLanguage()
    {
      // Nothing is done when running in the Windows editor.
      if (Application.platform == RuntimePlatform.WindowsEditor)
      {
        return;
      }

      // Only Simplified Chinese requests glyphs here; every language, listed or not, still reaches
      // the delayed canvas refresh.
      switch (GameSettingMgr.singleton.language)
      {
        case GameLanguage.English:
        case GameLanguage.Spanish:
          FixBreakenWordEnglish();
          break;
        case GameLanguage.SimplifiedChinese:
          FixBreakenWordChinese();
          break;
        case GameLanguage.Russian:
          FixBreakenWordRussian();
          break;
      }

      StartCoroutine(Delay());
    }

    /// <summary>
    /// Waits three frames before ForceUpdateCanvases.
    /// </summary>
    IEnumerator Delay()
    {
      yield return null;
      yield return null;
      yield return null;
      Canvas.ForceUpdateCanvases();
    }

    public void ReloadText()
    {
      ChangeLanguage();
    }

    void OnDestroy()
    {
      ClearSelfFromSub();
      // Font.textureRebuilt is a static event, so unsubscribing stops it from calling into a
      // destroyed component.
      Font.textureRebuilt -= OnFontTextureRebuilt;
    }
    
    public void ClearSelfFromSub()
    {
      GameLanguageChangeSub.GetInstance().removeObserver(this);
    }
  }
}
