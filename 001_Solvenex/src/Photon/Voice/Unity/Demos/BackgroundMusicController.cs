/*
 * Ties a UI slider to an audio source's volume. Awake limits the slider to 0–1, registers the
 * handler, sets the slider to initialVolume and applies that volume directly.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Photon.Voice.Unity.Demos
{
    public class BackgroundMusicController : MonoBehaviour
    {
        #region Private Fields

        [SerializeField]
        private Text volumeText;

        [SerializeField]
        private Slider volumeSlider;

        [SerializeField]
        private AudioSource audioSource;

        [SerializeField]
        private float initialVolume = 0.125f;

        #endregion

        #region MonoBehaviour Methods

        private void Awake()
        {
            volumeSlider.minValue = 0.0f;
            volumeSlider.maxValue = 1.0f;
            volumeSlider.SetSingleOnValueChangedCallback(this.OnVolumeChanged);
            volumeSlider.value = this.initialVolume;
            // Called directly so the volume is applied even when setting the slider value raises
            // no change event.
            this.OnVolumeChanged(this.initialVolume);
        }
        #endregion

        #region Private Methods

        private void OnVolumeChanged(float newValue)
        {
            this.audioSource.volume = newValue;
        }

        #endregion
    }
}
