// Stand-in for Photon Voice 2 (Photon.Voice.PUN, Photon.Voice.Unity): the voice view the game keeps
// per player, its Recorder, and the slider helper of the copied demo script. No audio is captured or
// sent: the room holds only this client.
using UnityEngine.Events;
using UnityEngine.UI;

namespace Photon.Voice.PUN
{
    /// <summary>A player's voice object: the local player's view transmits through the Recorder on its object.</summary>
    public class PhotonVoiceView : Photon.Pun.MonoBehaviourPun
    {
        public Unity.Recorder RecorderInUse => photonView != null && photonView.IsMine ? GetComponent<Unity.Recorder>() : null;

        /// <summary>The local recorder is sending (no microphone here: it sends silence while enabled).</summary>
        public bool IsRecording => RecorderInUse != null && RecorderInUse.TransmitEnabled;

        /// <summary>A remote player's voice is playing; no other player is ever in the room.</summary>
        public bool IsSpeaking => false;
    }
}

namespace Photon.Voice.Unity
{
    public class Recorder : UnityEngine.MonoBehaviour
    {
        public bool TransmitEnabled { get; set; }
    }
}

namespace Photon.Voice.Unity.Demos
{
    public static class UiExtensions
    {
        /// <summary>Makes the callback the slider's only value-changed listener.</summary>
        public static void SetSingleOnValueChangedCallback(this Slider slider, UnityAction<float> callback)
        {
            slider.onValueChanged.RemoveAllListeners();
            slider.onValueChanged.AddListener(callback);
        }
    }
}
