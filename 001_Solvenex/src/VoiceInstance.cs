/*
 * Keeps VoiceChatMgr's map from actor number to voice view in step with this object's lifetime.
 */
using Photon.Voice;
using Photon.Voice.PUN;
using Solvenex;
using UnityEngine;

public class VoiceInstance : MonoBehaviour
{
    [SerializeField] private PhotonVoiceView _photonVoiceView;
    [SerializeField] private Photon.Pun.PhotonView _photonView;

    private void Awake()
    {
        // Removing the entry first means a second instance for the same actor number replaces the
        // stored view.
        VoiceChatMgr.Instance.PhotonVoiceViewDictionary.Remove(_photonView.Owner.ActorNumber);
        VoiceChatMgr.Instance.PhotonVoiceViewDictionary.Add(_photonView.Owner.ActorNumber, _photonVoiceView);
    }

    private void OnDestroy()
    {
        VoiceChatMgr.Instance.PhotonVoiceViewDictionary.Remove(_photonView.Owner.ActorNumber);
    }
}
