/*
 * Turns on the Light component on the same GameObject when the object awakes; ExecuteLight and
 * ResetLight both just enable it and do nothing when no Light is attached.
 */
using UnityEngine;

namespace Solvenex
{
    public class LightCtrl : MonoBehaviour
    {
        void Awake()
        {
            ExecuteLight();
        }

        public void ExecuteLight()
        {
            var light = this.GetComponent<Light>();

            if(light != null)
            {
                light.enabled = true;
            }
        }

        public void ResetLight()
        {
            var light = this.GetComponent<Light>();
            if (light != null)
            {
                light.enabled = true;
            }
        }
    }
}
