/*
 * Plays an audio clip from clip_dict_values, chosen by index, on a newly created GameObject with
 * its own AudioSource. Each call creates a new object.
 */
using System.Collections.Generic;
using OPS.Obfuscator.Attribute;
using UnityEngine;

public class LoadingAudioEvent : MonoBehaviour
{
    /// <summary>
    /// 音效列表
    /// </summary>
    public List<AudioClip> clip_dict_values;

    // Use this for initialization
    void Start()
    {

    }

    [DoNotRename]
    void playSoundEffect(int index)
    {
        GameObject go = new GameObject();
        AudioSource audio = go.AddComponent<AudioSource>();
        go.SetActive(true);
        audio.loop = false;
        audio.ignoreListenerPause = false;
        // index must lie inside clip_dict_values.
        audio.clip = clip_dict_values[index];
        audio.Play();
    }

}
