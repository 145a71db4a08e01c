/*
 * Keeps one persistent instance that picks the window or fullscreen resolution at startup and
 * whenever a setting index is applied. StartRoutine waits a few frames, records the display
 * resolution and its aspect ratio, and applies the current mode. On a first game it then hands off
 * to ChangeToBestResolution. SetResolution runs SetResolutionTimer, which goes fullscreen at 16:9
 * for index 0 and otherwise opens a window at a resolution_list entry, with Windows and Linux
 * handled separately. Afterwards, a watcher coroutine on Windows and a minimum-size check on Linux
 * reapply the target or enforce 640x360.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class ResolutionMgr : MonoBehaviour
    {
        /// <summary>
        /// This is 16:9 as a float, and fullscreen sizes are fitted to this ratio.
        /// </summary>
        public static float targetAspectRatio = 1.7777778f;
        public static ResolutionMgr Instance { get; protected set; }
        private List<Vector2> resolution_list;
        private Resolution disPlayResolution;
        private float screenAspect;
        private System.Collections.IEnumerator setResolutionAfterResizeCoroutine;
        private Vector2 ResolutionOf4K = new Vector2(3840, 2160);

        private void Awake()
        {
            // A second copy removes only this component and leaves the first Instance in charge.
            if (Instance != null)
            {
                Destroy(this);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);
            Init();
        }

        private void Start()
        {
            StartCoroutine(StartRoutine());
        }

        private System.Collections.IEnumerator StartRoutine()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            // On macOS the display size is only read. For fullscreen, the code first requests
            // 3840x2160, reads Screen.currentResolution two frames later as the display size, then
            // reapplies index 0. For a window, it applies the saved index before reading the size.
            if (Application.platform == RuntimePlatform.OSXPlayer)
            {
                disPlayResolution = Screen.currentResolution;
            }
            else if (Screen.fullScreen)
            {
                Screen.SetResolution((int) ResolutionOf4K.x, (int) ResolutionOf4K.y, true);
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();

                disPlayResolution = Screen.currentResolution;

                SetResolution(0);
                yield return new WaitForEndOfFrame();
            }
            else
            {
                SetResolution(GameSettingMgr.singleton.resolution_index);
                disPlayResolution = Screen.currentResolution;
            }

            // A zero height leaves screenAspect at 0, which SetResolutionTimer treats as unknown
            // and computes again.
            if (disPlayResolution.height != 0)
            {
                screenAspect = (float) disPlayResolution.width / disPlayResolution.height;
            }
            ChangeToBestResolution();
        }

        private void Init()
        {
            resolution_list = new List<Vector2>();
            // Index 0 stands for fullscreen in SetResolutionTimer, so its entry is used only by
            // the scans over the whole list. Indices 1 to 5 are windowed sizes in descending
            // order, and the scans rely on that order to find the largest size that fits.
            var item = new Vector2(1920, 1080f);
            resolution_list.Add(item);

            item = new Vector2(1920, 1080f);
            resolution_list.Add(item);
            item = new Vector2(1600, 900f);
            resolution_list.Add(item);
            item = new Vector2(1280, 720f);
            resolution_list.Add(item);
            item = new Vector2(960, 540f);
            resolution_list.Add(item);
            item = new Vector2(640, 360f);
            resolution_list.Add(item);
        }

        public void SetResolution(int index)
        {
            StartCoroutine(SetResolutionTimer(index));
        }

        /// <summary>
        /// Three frames after a resize, this forces a 640x360 window when either screen dimension
        /// is below that minimum.
        /// </summary>
        private System.Collections.IEnumerator MinResolutionCheck()
        {
            yield return null;
            yield return null;
            yield return null;

            var min_resolution = new Vector2(640, 360f);
            if (Screen.width < 640 || Screen.height < 360)
            {
                Screen.SetResolution((int) min_resolution.x, (int) min_resolution.y, false);
            }
        }

        private System.Collections.IEnumerator SetResolutionTimer(int index)
        {
            if (screenAspect == 0)
            {
                disPlayResolution = Screen.currentResolution;
                if (disPlayResolution.height != 0)
                {
                    screenAspect = (float) disPlayResolution.width / disPlayResolution.height;
                }
            }

            bool isFullScrean = false;
            if (index == 0)
            {
                isFullScrean = true;
            }

            Screen.fullScreen = isFullScrean;
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            // Sampled two frames after the request, this is true only when a window was asked for
            // but Screen.fullScreen still reports fullscreen.
            var from_fullscreen = Screen.fullScreen && !isFullScrean;

            Vector2 targetResolution = new Vector2();
            if (index == 0)
            {
                // Fits 16:9 inside the display, then clamps each axis to 1920x1080 on its own.
                // Example: 1280x1024 gives 1280 by round(1280 / 1.7777778) = 720. Example:
                // 3440x1440 gives round(1.7777778 × 1440) = 2560 by 1440, which is clamped to
                // 1920x1080.
                if (screenAspect < targetAspectRatio)
                {
                    targetResolution.y = Mathf.RoundToInt((float) disPlayResolution.width / targetAspectRatio);
                    targetResolution.x = disPlayResolution.width;
                }
                else
                {
                    targetResolution.y = disPlayResolution.height;
                    targetResolution.x = Mathf.RoundToInt(targetAspectRatio * (float) disPlayResolution.height);
                }

                if (targetResolution.x > 1920)
                {
                    targetResolution.x = 1920;
                }

                if (targetResolution.y > 1080)
                {
                    targetResolution.y = 1080;
                }

                Screen.SetResolution((int) targetResolution.x, (int) targetResolution.y, true);
            }
            else if (Application.platform == RuntimePlatform.WindowsPlayer)
            {
                targetResolution = resolution_list[index];

                // An entry larger than the display in either axis is replaced by the first entry
                // strictly smaller in both, which is the largest that fits. On a 1600x900 display,
                // index 2 fits and is used as is, but index 1 falls to 1280x720. If nothing fits,
                // no size is set and the watcher gets the original entry.
                if (targetResolution.x > disPlayResolution.width || targetResolution.y > disPlayResolution.height)
                {
                    foreach (var resoluiton in resolution_list)
                    {
                        if (resoluiton.x < disPlayResolution.width && resoluiton.y < disPlayResolution.height)
                        {
                            targetResolution = resoluiton;
                            Screen.SetResolution((int) resoluiton.x, (int) resoluiton.y, false);
                            break;
                        }
                    }
                }
                else
                {
                    Screen.SetResolution((int) targetResolution.x, (int) targetResolution.y, false);
                }
            }
            else if (Application.platform == RuntimePlatform.LinuxPlayer)
            {
                targetResolution = resolution_list[index];
                Screen.SetResolution((int) targetResolution.x, (int) targetResolution.y, false);

                StartCoroutine(MinResolutionCheck());
            }

            if (Application.platform == RuntimePlatform.WindowsPlayer)
            {
                SetResolutionAfterResize(from_fullscreen, targetResolution);
            }
        }

        /// <summary>
        /// Keeps at most one watcher alive: a new request stops the previous watcher before
        /// starting one with the new target.
        /// </summary>
        private void SetResolutionAfterResize(bool fullscreen2windowed, Vector2 resolution)
        {
            if (setResolutionAfterResizeCoroutine != null)
            {
                StopCoroutine(setResolutionAfterResizeCoroutine);
            }
            setResolutionAfterResizeCoroutine = SetResolutionAfterResizeTimer(resolution);
            StartCoroutine(setResolutionAfterResizeCoroutine);
        }

        private System.Collections.IEnumerator SetResolutionAfterResizeTimer(Vector2 resolution)
        {
            int maxTime = 5;
            float time = Time.time;

            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            int lastW = (int) resolution.x;
            int lastH = (int) resolution.y;

            // For up to 5 s of Time.time, compares Screen.currentResolution with the target once
            // per frame. At the first mismatch it reapplies the target once, keeping the current
            // fullscreen flag, runs the minimum-size check and stops.
            while (Time.time - time < maxTime)
            {
                if (lastW != Screen.currentResolution.width ||
                    lastH != Screen.currentResolution.height)
                {
                    Screen.SetResolution((int) resolution.x, (int) resolution.y, Screen.fullScreen);

                    StartCoroutine(MinResolutionCheck());
                    yield break;
                }

                yield return new WaitForEndOfFrame();
            }
        }

        public void ChangeToBestResolution()
        {
            // Acts only on a first game as reported by GameDataPersistance, and only on Windows
            // and Linux.
            if (GameDataPersistance.GetIsFirstGame())
            {
                if (Application.platform == RuntimePlatform.WindowsPlayer)
                {
                    StartCoroutine(ChangeToBestResolutionTimer());
                }
                else if (Application.platform == RuntimePlatform.LinuxPlayer)
                {
                    StartCoroutine(FirstTimeSetResolutionDelay());
                }
            }
        }

        private System.Collections.IEnumerator FirstTimeSetResolutionDelay()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            // WaitForSeconds uses scaled time, so this delay does not finish while Time.timeScale
            // is 0.
            yield return new WaitForSeconds(0.3f);

            SetResolution(0);
        }

        private System.Collections.IEnumerator ChangeToBestResolutionTimer()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            // Opens a window at the first entry strictly smaller than the display in both axes,
            // and the watcher then holds that size. On a 1920x1080 display both 1920x1080 entries
            // are skipped and 1600x900 is used.
            foreach (var resoluiton in resolution_list)
            {
                if (resoluiton.x < disPlayResolution.width && resoluiton.y < disPlayResolution.height)
                {
                    Screen.SetResolution((int) resoluiton.x, (int) resoluiton.y, false);
                    SetResolutionAfterResize(true, resoluiton);

                    break;
                }
            }
        }
    }
}
