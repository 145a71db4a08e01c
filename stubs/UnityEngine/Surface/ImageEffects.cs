// Stand-in for Unity Standard Assets (Effects): the camera image effects hold the fields the game sets and draw nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    /// <summary>
    /// Every effect here only holds fields and renders nothing; Unity's Standard Assets versions
    /// process the camera image.
    /// </summary>
    public class BlurOptimized : MonoBehaviour
    {
        public int downsample = 1;
        public float blurSize = 3f;
        public int blurIterations = 2;
    }

    public class CameraMotionBlur : MonoBehaviour { }

    public class TiltShift : MonoBehaviour { }

    public class Twirl : MonoBehaviour
    {
        public Vector2 radius = new Vector2(0.3f, 0.3f);
        public float angle = 50f;
        public Vector2 center = new Vector2(0.5f, 0.5f);
    }

    public class ScreenOverlay : MonoBehaviour
    {
        public enum OverlayBlendMode { Additive = 0, ScreenBlend = 1, Multiply = 2, Overlay = 3, AlphaBlend = 4 }
        public OverlayBlendMode blendMode = OverlayBlendMode.Overlay;
        public float intensity = 1f;
        public Texture2D texture;
    }

    public class VignetteAndChromaticAberration : MonoBehaviour
    {
        public float intensity = 0.036f;
    }

    public class Fisheye : MonoBehaviour
    {
        public float strengthX = 0.05f;
        public float strengthY = 0.05f;
    }
}
