/*
 * Shows a small promotional panel with a button that opens a Steam store page, either in the
 * system browser or in an in-game Steam HTML surface drawn onto a UI image. Start decides from
 * PlayerPrefs whether the panel appears at all, sets localized tip text and wires the buttons.
 * When the HTML surface is used, CreateBrowser's call result feeds OnHTML_BrowserReady, which
 * stores the handle and loads the page. Steam then repeatedly raises the needs-paint callback,
 * whose pixels are copied into a texture. Unity pointer, scroll and mouse-move events are
 * forwarded to that handle only while it is valid.
 */
using Steamworks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Runtime.InteropServices;
using TMPro;


namespace Solvenex {
  public class DMR_AD : MonoBehaviour, IScrollHandler, IPointerClickHandler,IPointerDownHandler,IPointerUpHandler
  {
    private Button _adBtn;
    private Button _closeBtn;
    private Image _browserImg;
    private Button _closeBrowserBtn;
    private Transform _browserTran;
    private Transform _adTran;
    private TextMeshProUGUI _tipsText;
    /// <summary>
    /// The browser is sized 1280x720 and the offsets are half of the leftover space on a 1920x1080
    /// screen, e.g. (1920-1280)/2=320 and (1080-720)/2=180.
    /// </summary>
    const int BrowserWidth = 1280;
    const int BrowserHeight = 720;
    const int OffSetWidth = 320;
    const int OffSetHeight = 180;

    private Texture2D m_Texture;
    private CallResult<HTML_BrowserReady_t> OnHTML_BrowserReadyCallResult;
    private Callback<HTML_NeedsPaint_t> m_HTML_NeedsPaint;

    private void Start() {
      _browserTran = transform.Find("browser");
      _adTran = transform.Find("ad");
      // The panel stays hidden once it has been dismissed, or once the stored close count reaches
      // 3.
      var showDMRAD = PlayerPrefs.GetInt("ShowDMRAD", 1)==1?1:0;
      var closeTime = PlayerPrefs.GetInt("CloseDMRADTime", 0);
      if (showDMRAD == 0 || closeTime >= 3)
      {
        gameObject.SetActive(false);
        return;
      }
      transform.localScale = Vector3.one;
      transform.localPosition = Vector3.zero;
      _tipsText = transform.Find("ad/tips_text").GetComponent<TextMeshProUGUI>();
      var text = string.Empty;
      switch (GameSettingMgr.singleton.language)
      {
        case GameLanguage.SimplifiedChinese: text = "添加我们的新游戏进愿望单吧!!"; break;
        case GameLanguage.Traditional_Chinese: text = "添加我們的新遊戲進願望單吧!!"; break;
        default: text = "Add our new game to wishlist!!"; break;
      }

      _tipsText.text = text;
      
      // Captured by the ad button's lambda: it is false when Steam is not initialized or
      // SteamHTMLSurface.Init fails, and then the button falls back to Application.OpenURL.
      bool isInit = false;
      if (SteamManager.Initialized)
      {
        // create steam browser
        isInit = SteamHTMLSurface.Init();

        // add callbacks
        m_HTML_NeedsPaint = Callback<HTML_NeedsPaint_t>.Create(OnHTML_NeedsPaint);
        OnHTML_BrowserReadyCallResult = CallResult<HTML_BrowserReady_t>.Create(OnHTML_BrowserReady);
      }
      //ad_btn
      _adBtn = transform.Find("ad/ad_btn").GetComponent<Button>();
      _adBtn.onClick.AddListener(() =>
      {
        
        if (!isInit)
        {
          Application.OpenURL("https://store.steampowered.com/app/1072910/Drill_Man_Rumble/");
        }
        else
        {
          // Any earlier browser handle is released before a new one is requested, so only one is
          // held in _browser at a time.
          RemoveBrowser();
          _browserTran.gameObject.SetActive(true);
          _adTran.gameObject.SetActive(false);
          var handle = SteamHTMLSurface.CreateBrowser("Drill Man Rumble", null);
          // Binding the API call handle to the call result makes Steam invoke OnHTML_BrowserReady
          // when the browser has been created.
          OnHTML_BrowserReadyCallResult.Set(handle);
        }
      });
    
      //close_btn
      _closeBtn = transform.Find("ad/close_btn").GetComponent<Button>();
      // Both close buttons increment the close count from the value read in Start, not from a
      // fresh PlayerPrefs read.
      _closeBtn.onClick.AddListener(() =>
      {
        PlayerPrefs.SetInt("ShowDMRAD", 0);
        PlayerPrefs.SetInt("CloseDMRADTime", closeTime + 1);
        PlayerPrefs.Save();
        gameObject.SetActive(false);
      });
      //browser
      _browserTran.gameObject.SetActive(false);
      _browserImg = transform.Find("browser/bg").GetComponent<Image>();
      _closeBrowserBtn = transform.Find("browser/close_btn").GetComponent<Button>();
      _closeBrowserBtn.onClick.AddListener(() =>
      {
        PlayerPrefs.SetInt("ShowDMRAD", 0);
        PlayerPrefs.SetInt("CloseDMRADTime", closeTime + 1);
        PlayerPrefs.Save();
        _browserTran.gameObject.SetActive(false);
        gameObject.SetActive(false);
      });
    }

    /// <summary>
    /// Stays Invalid until OnHTML_BrowserReady runs; most of the input handlers return early while
    /// it holds this value.
    /// </summary>
    private HHTMLBrowser _browser = HHTMLBrowser.Invalid;
    private void RemoveBrowser()
    {
      if (_browser != HHTMLBrowser.Invalid)
      {
        print("SteamHTMLSurface.RemoveBrowser(" + _browser + ")");
        SteamHTMLSurface.RemoveBrowser(_browser);
        _browser = HHTMLBrowser.Invalid;
      }
    }
    private void OnHTML_BrowserReady( HTML_BrowserReady_t pCallback, bool bIOFailure )
    {
      print("[" + HTML_BrowserReady_t.k_iCallback + " - HTML_BrowserReady] - " + pCallback.unBrowserHandle);
      _browser = pCallback.unBrowserHandle;
      SteamHTMLSurface.SetSize(_browser, BrowserWidth, BrowserHeight);
      SteamHTMLSurface.LoadURL( pCallback.unBrowserHandle, "https://store.steampowered.com/app/1072910/Drill_Man_Rumble/", null );
    }

    private void OnHTML_NeedsPaint( HTML_NeedsPaint_t pCallback )
    {
      if (m_Texture == null)
      {
        // The texture is created once, at the size given by the first paint callback, and is
        // reused for later paints.
        m_Texture = new Texture2D((int)pCallback.unWide, (int)pCallback.unTall, TextureFormat.BGRA32, false, true);
      }
      // The buffer is 4 bytes per BGRA pixel, e.g. 1280*720*4 = 3,686,400 bytes.
      var texSize = (int)(pCallback.unWide * pCallback.unTall) * 4;
      var pixelData = new byte[texSize];
      Marshal.Copy(pCallback.pBGRA, pixelData, 0, texSize);
      m_Texture.LoadRawTextureData(pixelData);
      m_Texture.Apply();
      // A new sprite is built on every paint, and its rect uses the negated height.
      _browserImg.sprite = Sprite.Create(m_Texture, new Rect(0, 0, pCallback.unWide, -pCallback.unTall), new Vector2(0, 0));
    }
    
    private Vector3 _lastPointPos = Vector3.zero;
    private void Update()
    {
      if (_browser == HHTMLBrowser.Invalid)
      {
        return;
      }
      // A move is sent only when the mouse position changed since the last frame.
      if (_lastPointPos != Input.mousePosition)
      {
        _lastPointPos = Input.mousePosition;
        var mouseX = (int)_lastPointPos.x- OffSetWidth;
        // Unity's mouse origin is bottom-left but the browser's is top-left. For example, on a
        // 1080-pixel-high screen the point (960,540) maps to x=960-320=640 and y=1080-540-180=360,
        // the centre of the 1280x720 page.
        var mouseY = Screen.height - (int)_lastPointPos.y- OffSetHeight;
        SteamHTMLSurface.MouseMove(_browser, mouseX, mouseY);
      }
    }

    void IScrollHandler.OnScroll(PointerEventData eventData)
    {
      if (_browser == HHTMLBrowser.Invalid)
      {
        return;
      }

      // Scroll deltas are scaled by 100, so one wheel notch of 1.0 sends 100.
      SteamHTMLSurface.MouseWheel(_browser, (int)(eventData.scrollDelta.y*100));
    }
    private float _lastClickTime=0;
    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
      var deltaTime = Time.realtimeSinceStartup - _lastClickTime;
      // Two clicks less than 0.15 s apart are reported as a double click. The button cast relies
      // on Unity's left/right/middle numbering matching Steam's.
      if (deltaTime < 0.15f)
      {
        SteamHTMLSurface.MouseDoubleClick(_browser, (ISteamHTMLSurface.EHTMLMouseButton)eventData.button);
      }
      _lastClickTime = Time.realtimeSinceStartup;
    }

    void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
    {
      if (_browser == HHTMLBrowser.Invalid)
      {
        return;
      }
      SteamHTMLSurface.MouseUp(_browser, (ISteamHTMLSurface.EHTMLMouseButton)eventData.button);
    }

    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
      if (_browser == HHTMLBrowser.Invalid)
      {
        return;
      }
      SteamHTMLSurface.MouseDown(_browser, (ISteamHTMLSurface.EHTMLMouseButton)eventData.button);
    }

    public bool IsBrowserOpen()
    {
      // Reports whether the browser panel is active, not whether a Steam browser handle exists.
      return _browserTran.gameObject.activeSelf;
    }
  }
}
