/*
 * Runs the startup loading screen. Update starts DelaySudioAnim once, which loads saved data,
 * turns the IME off, plays the studio logo animation and starts LoadScene. LoadScene loads
 * "Loading2MainMenu" additively and shows a crossplay prompt if that choice is not stored yet. It
 * then waits for LudeoManager to initialise or time out and for DDSystem to finish its sync load,
 * and loads "MainMenu" with activation held back. OnStartLoadingGame starts a 2 second timer and
 * the progress bar, and Update activates MainMenu once that timer has run out and the shown
 * progress has reached 1.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ND;
using DG.Tweening;
using TMPro;
using UnityEngine.UI;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
public class SyncSceneLoad : MonoBehaviour
{
	public GameObject loading;
	public GameObject loading_anim;
	AsyncOperation scene_async;
	bool isInit = false;
	public VersionData versionData;

	public GameObject progress_obj;
	public TextMeshProUGUI progress_text;
	public Image progress_iamge;

	DDSystem ddSystem;

	[SerializeField]
	private GameObject crossplay_prompt;

	private bool animEnded;

	private float preload_progress = 0.8f;

	public static System.Action OnStartLoadingEvent;

	void Start()
	{
        Application.targetFrameRate = 58;
        PlayerPrefs.SetInt("ShowDMRAD", 1);
        ND.CustomTypesND.Register();

        // The static event lets other code start the loading bar; OnDisable removes this handler
        // again.
        OnStartLoadingEvent += OnStartLoadingGame;
    }

	private void OnDisable()
	{
		OnStartLoadingEvent -= OnStartLoadingGame;
	}

    IEnumerator DelaySudioAnim()
	{
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		GameDataPersistance.LoadData();
		AudioListener.volume = 1f;
        Input.imeCompositionMode = IMECompositionMode.Off;
        // A failure here is only logged, and loading goes on.
        try
        {
            Win32Help.SetImeEnable(false);
        }
        catch(System.Exception e)
        {
            Debug.LogError("Set IME Error , " + e);
        }



        loading_anim.GetComponent<Animator>().CrossFade("studioLogo", 0.1f);

		QualitySettings.SetQualityLevel(3);

		StartCoroutine(LoadScene());
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        Input.imeCompositionMode = IMECompositionMode.Off;
    }

	IEnumerator LoadScene()
	{
		var async_operation3 = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("Loading2MainMenu", UnityEngine.SceneManagement.LoadSceneMode.Additive);
        yield return async_operation3;
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
		ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        if (!PlayerPrefs.HasKey("crossplay"))
        {
            // Waits for the logo animation to end before showing the prompt, then waits until the
            // "crossplay" key is stored.
            yield return new WaitUntil(() => animEnded);

            Instantiate(crossplay_prompt);

            yield return new WaitUntil(() => PlayerPrefs.HasKey("crossplay"));
		}



		while (!ND.LudeoManager.Instance.IsInit)
		{
			if (ND.LudeoManager.Instance.IsTimedOut ) break;
			yield return null;
		}

		while (!ddSystem.IsSyncLoadEnd)
		{
			yield return null;
		}

		scene_async = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("MainMenu");

		// While activation is held, AsyncOperation.progress stops at 0.9, so ShowProgress can
		// reach at most 0.9 × 0.2 + 0.8 = 0.98.
		scene_async.allowSceneActivation = false;

		if (loadingTimer == 2)
		isShowProgress = true;
	}



	float loadingTimer;
	void Update()
	{
		if (!isInit)
		{
			isInit = true;
			StartCoroutine(DelaySudioAnim());
		}

		if (isShowProgress)
		{
			loadingTimer -= Time.deltaTime;
			if (loadingTimer <= 0)
				isCanLoadScene = true;
			ShowProgress();
			if (isCanLoadScene && sync_progress >= 1)
			{
				scene_async.allowSceneActivation = true;
			}
		}
	}

	/// <summary>
	/// Starts the loading bar at once only when a crossplay choice already exists. In every case it
	/// sets animEnded, which lets LoadScene go on to the prompt.
	/// </summary>
	[DoNotRename]
	void LoadAnimEnd()
	{
		if (PlayerPrefs.HasKey("crossplay"))
		{
			OnStartLoadingGame();
		}
		animEnded = true;
	}

	void OnStartLoadingGame()
	{
        // Moves the logo far off screen, shows the loading object and resets the activation timer
        // and flags.
        loading_anim.transform.localPosition = new Vector3(1000, 1000);
        loading.SetActive(true);
		loading.GetComponent<Animator>().Play("loading");

		loadingTimer = 2;
		isCanLoadScene = false;
		isShowProgress = true;
	}




	float cur_show_progress;
	float sync_progress;
	bool isCanLoadScene;
	bool isShowProgress;
	/// <summary>
	/// Before MainMenu starts loading, the target is syncLoadEnd_count × 0.1, so 8 finished loads
	/// give 0.8; after that, it is the scene progress scaled into 0.8 to 0.98. The shown value
	/// climbs by 0.01 per frame and never passes the target. The bar is 628 units wide at 100% and
	/// never less than 50. Once the timer allows it, the 0.98 check snaps both values to 1, which
	/// is what lets Update activate the scene.
	/// </summary>
	void ShowProgress()
	{
		if (scene_async == null)
			sync_progress = ddSystem == null ? 0 : ddSystem.syncLoadEnd_count * 0.1F;
		else
			sync_progress = scene_async.progress * 0.2f + preload_progress;

		if (cur_show_progress < sync_progress)
			cur_show_progress += 0.01f;
		else
			cur_show_progress = sync_progress;

		if (cur_show_progress > sync_progress)
			cur_show_progress = sync_progress;

		progress_obj.transform.localPosition = Vector3.zero;
		var progress_size = cur_show_progress * 628;
		if (progress_size < 50)
			progress_size = 50;
		if (isCanLoadScene && sync_progress >= 0.98f)
		{
			cur_show_progress = 1;
			sync_progress = 1;
			progress_size = 628;
		}
		progress_text.text = Mathf.CeilToInt(cur_show_progress * 100).ToString() + "%";
		progress_iamge.rectTransform.sizeDelta = new Vector2(progress_size, 38);
	}
}
}
