/*
 * Plays named audio clips through one looping background-music source and a pool of sound-effect
 * sources, all children of this object. A name is resolved through two parallel lists, where key i
 * names clip i. Volumes come from GameSettingMgr, scaled by 0.8 for music and by 0.9 or 0.7 for
 * effects. Update deactivates effect sources that have finished, playSoundEffect reuses the first
 * inactive one or creates a new one, and Update trims the pool once it holds more than 30. Music
 * changes go through a half-second fade-out coroutine, and losing focus pauses the music and later
 * resumes it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
    public class AudioMgr : MonoBehaviour
    {
        /// <summary>
        /// Optional; when set, the music source is routed to the first group matching "Master".
        /// </summary>
        public AudioMixer bgm_mixer;
        /// <summary>
        /// Parallel to clip_dict_values: the clip for key i is clip_dict_values[i], and lookups use
        /// the first matching key.
        /// </summary>
        [HideInInspector] public List<string> clip_dict_keys;
        [HideInInspector] public List<AudioClip> clip_dict_values;
        /// <summary>
        /// Effect source pool, where an inactive GameObject marks a free source; it is null until
        /// Start builds it.
        /// </summary>
        List<AudioSource> sources;
        AudioSource bkgMusic_source;
        /// <summary>
        /// Handle of the running fade-out, kept so a new fade or ContinueBkgMusic can stop it.
        /// </summary>
        IEnumerator StopBkgMusicTimerIEnumerator;
        //最大音效重播限制
        int max_same_clip = 2;
        //当前音效是否静音
        bool isSoundEffectMute = false;
        //失去焦点时是否暂停背景音乐
        bool isLoseFocuseStopMusic = false;

        void Start() {
            sources = new List<AudioSource>();
        }
            
        void Update() {

            // Past 30 entries, only the last ten (Count-1 down to Count-10) are checked, and the
            // inactive ones are destroyed; Destroy completes at the end of the frame, so their
            // null entries are dropped by the second loop on a later Update.
            if (sources.Count > 30) {
                //强制清理前10个
                for (int i = sources.Count - 1; i >= sources.Count - 10; --i) {
                    AudioSource s = sources[i];
                    if (s != null && s.gameObject.activeSelf == false) {
                        Destroy(s.gameObject);
                    }
                }
                // 清理此时null的source id
                for (int i = sources.Count - 1; i >= 0; --i) {
                    AudioSource s = sources[i];
                    if (s == null) { 
                        sources.Remove(s);
                    }
                }
            }

            //停止不需要的音效
            for (int i = 0; i < sources.Count; i++)
            {
                AudioSource s = sources[i];
                // Deactivating a source that is no longer playing returns it to the free set that
                // playSoundEffect searches.
                if (s != null && s.isPlaying == false && s.gameObject.activeSelf == true)
                {
                    s.gameObject.SetActive(false);
                }
            }
        }
            
        /// <summary>
        /// Starts the fade-out of the current track and, alongside it, a coroutine that switches to
        /// the clip for category_str.
        /// </summary>
        public void playBkgMusic(string category_str) {
            StopBkgMusic();
            StartCoroutine(StartBgmTimer(category_str));
        }

        IEnumerator StartBgmTimer(string category_str) {
            // Waits half a second plus two frames, about the length of the fade started by
            // StopBkgMusic, before swapping the clip.
            yield return new WaitForSeconds(0.5f);
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            int index = clip_dict_keys.IndexOf(category_str);
            // An unknown key (index -1), a key past the end of the value list or a null clip logs
            // an error and changes nothing more.
            if (index == -1 || index >= clip_dict_values.Count || clip_dict_values[index] == null) {
                Debug.LogError("audio category : " + category_str + "  has none audio clip.");
                yield break;
            }
            if (bkgMusic_source == null) {
                GameObject musicObject = new GameObject();
                musicObject.transform.parent = this.transform;
                musicObject.AddComponent<AudioSource>();
                bkgMusic_source = musicObject.GetComponent<AudioSource>();
                // ignoreListenerPause keeps music playing while AudioListener.pause is set.
                bkgMusic_source.ignoreListenerPause = true;
                bkgMusic_source.loop = true;
                //如果需要做输出控制，就去设置该路由的outputAudioMixerGroup
                if (bgm_mixer != null) {
                    bkgMusic_source.outputAudioMixerGroup = bgm_mixer.FindMatchingGroups("Master")[0];
                }
            }

            // The volume is reset here because the fade leaves it reduced; for example,
            // bg_music_value 1 gives 0.8.
            bkgMusic_source.volume = GameSettingMgr.singleton.bg_music_value * 0.8f;
            bkgMusic_source.Stop();
                
            bkgMusic_source.clip = clip_dict_values[clip_dict_keys.IndexOf(category_str)];
            bkgMusic_source.Play();
        }

        /// <summary>
        /// Does nothing until the music source exists; otherwise it restarts the fade from the
        /// current volume, stopping any fade already running.
        /// </summary>
        public void StopBkgMusic() {
            if (bkgMusic_source != null) {
                if (StopBkgMusicTimerIEnumerator != null) {
                    StopCoroutine(StopBkgMusicTimerIEnumerator);
                }
                StopBkgMusicTimerIEnumerator = StopBkgMusicTimer();
                StartCoroutine(StopBkgMusicTimerIEnumerator);   
            }
        }
            
        IEnumerator StopBkgMusicTimer() {
            if (bkgMusic_source == null)
            {
                yield break;
            }
            float timer = 0.5f;
            while (timer >= 0) {
                timer -= Time.deltaTime;
                if (bkgMusic_source == null)
                {
                    yield break;
                }
                // Each frame multiplies the current volume by sin(timer·π), so the decay
                // compounds: with volume 0.8 and timer 0.4, sin(0.4π)≈0.95 gives 0.76, and at 0.1
                // or below the source is stopped.
                float volume_value = bkgMusic_source.volume * Mathf.Sin(timer * Mathf.PI);
                if (volume_value <= 0.1f) {
                    bkgMusic_source.Stop();
                    yield break;
                }
                bkgMusic_source.volume = volume_value;
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Cancels a running fade so it stops lowering the volume, then restores the volume from
        /// the setting and plays.
        /// </summary>
        public void ContinueBkgMusic(){
            if (bkgMusic_source != null) {
                if (StopBkgMusicTimerIEnumerator != null) {
                    StopCoroutine(StopBkgMusicTimerIEnumerator);
                }
                bkgMusic_source.volume = GameSettingMgr.singleton.bg_music_value * 0.8f;
                bkgMusic_source.Play();
            }
        }
        /// <summary>
        /// Scans active sources whose clip maps back to category_str, counting them, noting the
        /// smallest playback time and picking the one furthest along. A looping request returns if
        /// any copy is active. At max_same_clip copies, isCover restarts the furthest-along copy
        /// instead of adding one; for example, copies at 0.2 s and 1.3 s restart the 1.3 s one at
        /// sound_value·0.7.
        /// </summary>
        [DoNotRename]
        public void playSoundEffect(string category_str, bool loop = false, bool ignorePause = false, bool isCover = true) {
            int index = clip_dict_keys.IndexOf(category_str);
            if (index == -1 || index >= clip_dict_values.Count || clip_dict_values[index] == null) {
                Debug.LogError("audio category : " + category_str + "  has none audio clip.");
                return;
            }

            //    相同音效最多播放num2次
            int same_clip_count = 0;
            // Starts at 100, so any real playback time replaces it; it stays 100 when no copy is
            // active.
            float min_time = 100;
            AudioSource play_source = null;
            for (int i = 0; i < sources.Count; i++) {
                AudioSource s = sources[i];
                if (s != null && s.gameObject.activeSelf) {
                    // The reverse lookup takes the first index holding the clip, so a clip listed
                    // under several keys counts only for the first of them.
                    int cl_index = clip_dict_values.IndexOf(s.clip);
                    if(cl_index != -1 && cl_index < clip_dict_keys.Count && clip_dict_keys[cl_index] == category_str) {
                        same_clip_count++;
                        if (min_time > s.time) {
                        min_time = s.time;    
                        }
                        if (play_source == null) {
                            play_source = s;
                        } else if (play_source.time < s.time) {
                                play_source = s;
                            }
                    }
                }
            }

            //局部循环
            if (loop && same_clip_count > 0)
            {
                return;
            }
            //相同音效最多播放num2次
            if (same_clip_count >= max_same_clip && play_source != null) {
                if (isCover) {
                    play_source.gameObject.SetActive(true);
                    play_source.loop = loop;
                    play_source.ignoreListenerPause = ignorePause;
                    play_source.clip = clip_dict_values[clip_dict_keys.IndexOf(category_str)];
                    if (min_time > 0.5f)
                    {
                        play_source.volume = GameSettingMgr.singleton.sound_value * 0.9f;
                    }
                    else
                    {
                        play_source.volume = GameSettingMgr.singleton.sound_value * 0.7f;
                    }
                    play_source.Play();
                }
                return;
            }
            AudioSource source = null;
            for (int i = 0; i < sources.Count; i++) {
                AudioSource s = sources[i];
                if (s != null && s.gameObject.activeSelf == false) {
                    source = s;
                    break;
                }
            }

            // When no source is free, a new child is created, given the current effect mute state
            // and added to the pool.
            if (source == null) {
                GameObject sourceObject = new GameObject();
                sourceObject.AddComponent<AudioSource>();
                sourceObject.transform.parent = this.transform;
                source = sourceObject.GetComponent<AudioSource>();
                source.mute = isSoundEffectMute;
                sources.Add(source);
            }

            source.gameObject.SetActive(true);
            source.loop = loop;
            source.ignoreListenerPause = ignorePause;
            source.clip = clip_dict_values[clip_dict_keys.IndexOf(category_str)];
            // If a copy started less than 0.5 s ago, the new one plays at 0.7 of sound_value;
            // otherwise it plays at 0.9.
            if (same_clip_count > 0 && min_time < 0.5f)
            {
                source.volume = GameSettingMgr.singleton.sound_value * 0.7f;
            }
            else {
                 source.volume = GameSettingMgr.singleton.sound_value * 0.9f;
            }
           
            source.Play();
        }
            
        /// <summary>
        /// Stops every pooled source holding the first clip found for category_str; if the key is
        /// absent, c stays null and only sources without a clip match. The next Update deactivates
        /// the stopped sources.
        /// </summary>
        public void stopSoundEffect(string category_str) {
            AudioClip c = null;
            for (int i = 0; i < clip_dict_keys.Count; i++) {
                if (clip_dict_keys[i] == category_str) {
                    c = clip_dict_values[i];
                    break;
                }
            }
            for (int i = 0; i < sources.Count; i++) {
                AudioSource s = sources[i];
                if (s != null && s.clip == c) {
                    s.Stop();
                }
            }
        }

        public void SetIsMute(bool mute) {
            SetAllSoundEffectIsMute(mute);
            if (bkgMusic_source != null)
            {
                bkgMusic_source.mute = mute;
            }
        }

        public void SetAllSoundEffectIsMute(bool mute)
        {
            // Stored so that sources created later in playSoundEffect start with the same mute
            // state.
            isSoundEffectMute = mute;
            for (int i = 0; i < sources.Count; i++)
            {
                AudioSource s = sources[i];
                if (s != null)
                {
                    s.mute = mute;
                }
            }
        }
            

        public void SetBgMusicVolume(float value)
        {
            if (bkgMusic_source != null)
            {
                bkgMusic_source.volume = value * 0.8f;
            }
        }
        /// <summary>
        /// Returns the scaled source volume rather than the setting (a setting of 0.5 reads back as
        /// 0.4), and 0 before any music has played.
        /// </summary>
        public float GetBgmVolume() {
            if (bkgMusic_source != null)
            {
                return bkgMusic_source.volume;
            }
            return 0;
        }
        /// <summary>
        /// Rescales only existing sources; effects played later take their volume from
        /// GameSettingMgr.sound_value.
        /// </summary>
        public void SetSoundEffectVolume(float value) {
            for (int i = 0; i < sources.Count; i++) {
                AudioSource s = sources[i];
                if (s != null) {
                    s.volume = value * 0.9f;
                }
            }
        }
        void OnApplicationFocus(bool hasFocus)
        {
            string scene_str = SceneManager.GetActiveScene().name;
            // In scenes whose name contains any of these substrings, focus changes leave the music
            // alone.
            if (scene_str.Contains("LoadData") || scene_str.Contains("StatisticUI") || scene_str.Contains("GeniusUI") || scene_str.Contains("LoadProfile") || scene_str.Contains("OffLineScene") || scene_str.Contains("ReconnectScene")) {
                return;
            }

            if (bkgMusic_source != null && bkgMusic_source.clip != null) {
                // The flag records that this handler paused the music, so regaining focus resumes
                // only music it paused itself.
                if (hasFocus && !bkgMusic_source.isPlaying && isLoseFocuseStopMusic) {
                    isLoseFocuseStopMusic = false;
                    bkgMusic_source.Play();
                } else if (!hasFocus && bkgMusic_source.isPlaying && !isLoseFocuseStopMusic) {
                    isLoseFocuseStopMusic = true;
                    bkgMusic_source.Pause();
                }
            }
        }
       
    }
}
