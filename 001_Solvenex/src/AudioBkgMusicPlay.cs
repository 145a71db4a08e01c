/*
 * Plays the background music named by bkgMusic_str. If the audio manager has no clip in that
 * category's slot, it first loads and instantiates the matching Resources asset asynchronously.
 * Playback starts two frames after that step.
 */
using UnityEngine;
using System.Collections;

namespace Solvenex
{
    public class AudioBkgMusicPlay:MonoBehaviour
    {
        public string bkgMusic_str;
        void Start()
        {
            StartCoroutine(SyncLoadAuido());
        }
        IEnumerator SyncLoadAuido()
        {
            DDSystem ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            // bkgMusic_str must exactly match an AudioCategory name. Otherwise Enum.Parse throws,
            // the coroutine stops and no music plays.
            AudioCategory audioCategory = (AudioCategory)System.Enum.Parse(typeof(AudioCategory), bkgMusic_str);
            if (null == ddSystem.audioMgr.clip_dict_values[(int)audioCategory])
            {
                ResourceRequest request = Resources.LoadAsync("Audio/AudioSyncLoad_" + bkgMusic_str);
                while (!request.isDone)
                {
                    yield return new WaitForEndOfFrame();
                }
                if (request.asset) { Object.Instantiate(request.asset); }
            }
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            ddSystem.audioMgr.playBkgMusic(bkgMusic_str);
        }
    }
}
