/*
 * Each time this component is enabled, it sets the Light on sunLightObj to default_intensity and
 * default_color; ResetLight applies the same values.
 */
using UnityEngine;

namespace Solvenex
{
    public class SunLightCtrl : MonoBehaviour
    {
        public GameObject sunLightObj;

        public Color default_color = Color.white;
        public float default_intensity = 0.2f;

        public Color ambient_color = Color.white;
        public float intensity = 0.4f;

        void OnEnable()
        {
            ExecuteLight();
        }

        public void ExecuteLight()
        {
            var light = sunLightObj.GetComponent<Light>();
            if(light == null)
            {
                return;
            }
            // The null and type checks leave point and spot lights untouched, so only a
            // directional light on sunLightObj is changed.
            if(light.type != LightType.Directional)
            {
                return;
            }
            light.intensity = default_intensity;
            light.color = default_color;
        }

        public void ResetLight()
        {
            var light = sunLightObj.GetComponent<Light>();
            if (light == null)
            {
                return;
            }
            if (light.type != LightType.Directional)
            {
                return;
            }
            light.intensity = default_intensity;
            light.color = default_color;
        }
    }
}
