/*
 * Drives timed camera effects on this GameObject: screen shake moves the local position, while
 * blur, motion blur, tilt shift, twirl, overlay fades, vignette pulses and a fisheye wobble act on
 * image-effect components fetched in Awake. Public methods start an effect by setting its flag and
 * parameters and usually enabling its component. Update then advances each active effect once per
 * frame in a fixed order, each through its own flag and timer. Effects keep separate state, so
 * several can run together; a twirl or vignette call is dropped while one is running, whereas
 * shake, fades, motion blur and tilt shift restart their timers.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

namespace Solvenex
{
    public class CameraEffectCtrl : MonoBehaviour 
	{
		private Vector3 shakePos = Vector3.zero;
		private bool isShake = false;
		private float shakeTimer = 0.0f;
		/// <summary>
		/// Radius of the random offset in world units, already scaled by the main camera's
		/// orthographic size.
		/// </summary>
		private float shakeAmount = 0.0f;
		/// <summary>
		/// Unshaken base position that offsets are added to; it follows outside movement so shaking
		/// doesn't undo it.
		/// </summary>
		private Vector3 beforeShake_pos = Vector3.zero;
		private Vector3 lastAfterShake_pos = Vector3.zero;

		// Blur
		private BlurOptimized 	blur;            // Blur effect component
		private bool			isBlur = false;

		private CameraMotionBlur blurMotion;
		private bool isBlurMotion = false;
		private float blurMotion_timer = 0;

		private TiltShift tiltShiftHdr;
		private bool isTiltShiftHdr = false;
		private float tiltShiftHdr_timer = 0;


		// Twirl
		private Twirl twirl;
		private bool isTwirl = false;
		private Vector2 twirl_radius;
		private float twirl_angle;
		private float twirl_duration;
		private float twirl_timer;


		// Screen Overlay 
		private ScreenOverlay screenOverlay;
		private bool isScreenOverlay = false;
		// Fade
		private bool isFadeIn = false;
		private float fade_timer = 0;
		private float fade_duration = 0;


		// Vignette And Chromatic Aberration 
		private VignetteAndChromaticAberration vignette;
		private bool isVignette = false;
		private float vignette_timer = 0f;
		private float vignette_duration = 0;
		private float vignette_intensity = 0;
		private bool vignette_isMutant = false;

		// FishEye
		private Fisheye fishEye;
		private bool isFishEye = false;
		/// <summary>
		/// True while strengthX is rising.
		/// </summary>
		private bool fishEye_dir = false;


		void Awake()
		{
			blur 			= GetComponent<BlurOptimized> ();
			blurMotion 		= GetComponent<CameraMotionBlur> ();
			tiltShiftHdr 	= GetComponent<TiltShift> ();
			twirl 			= GetComponent<Twirl> ();
			screenOverlay 	= GetComponent<ScreenOverlay> ();
			vignette 		= GetComponent<VignetteAndChromaticAberration> ();
			fishEye 		= GetComponent<Fisheye> ();
		}

		void Update()
		{
			UpdateBlur();
			UpdateShake();
			UpdateTwirl();			
			UpdateScreenOverlay ();
			UpdateVignette ();
			UpdateFishEye ();
		}

		public bool IsShaking
		{
			get{ return isShake; }
		}

		// shakeTime 震动持续时间
		// amount 震动的幅度
		public void shakeCam(float shakeTime = 0.15f , float amount=0.1f)
		{
			bool wasShaking = isShake;
			isShake = true;
			shakeTimer = shakeTime;
			// Scaled so the shake looks the same at any zoom: amount 0.1 with orthographic size 6
			// stays 0.1, and with size 12 it becomes 0.2.
			shakeAmount = amount * (Camera.main.orthographicSize / 6.0f);

			// When no shake is running, both anchors start at the current position, so the first
			// UpdateShake sees no extra movement to fold in.
			if (!wasShaking) {
				beforeShake_pos = transform.localPosition;
				lastAfterShake_pos = transform.localPosition;
			}
		}

		private bool UpdateShake()
		{
			if (!isShake)
				return false;
						
			// Folds in whatever other code moved the camera since the last shake frame: with base
			// (0,0), if the camera was moved from (0.05,0) to (1.05,0), the base becomes (1,0).
			beforeShake_pos += (transform.localPosition - lastAfterShake_pos);

			shakeTimer -= Time.deltaTime;
			// On a zero delta, such as when time is paused, the position is left as it is.
			if (Time.deltaTime > 0 ) {
				// we still need to shake our camera around
				if (shakeTimer > 0) {
					shakePos = Random.insideUnitCircle * shakeAmount;
					transform.localPosition = beforeShake_pos + shakePos;
				} else {
					isShake = false;
					// Ending restores the base, so the camera is left at the unshaken position
					// plus any outside movement.
					transform.localPosition = beforeShake_pos;
				}
			}

			// Recorded so the next call can tell how far other code moved the camera.
			lastAfterShake_pos = transform.localPosition;
			return true;
		}

		public void blurCamera(bool isBlur)
		{
			this.isBlur = isBlur;
			// Each start resets the blur to size 0, and UpdateBlur then grows it.
			if (isBlur) {
				blur.enabled = true;
				blur.blurIterations = 1;
				blur.blurSize = 0;
				blur.downsample = 0;

			} else {
				blur.enabled = false;
			}
		}

		public void blurMotionCamera(float blurMotion_time)
		{
			isBlurMotion = true;
			blurMotion_timer = blurMotion_time;

			// Motion blur is looked up again here if the Awake lookup found none; the other
			// components are used as fetched.
			if (null == blurMotion) {
				blurMotion = GetComponent<CameraMotionBlur> ();
			}

			blurMotion.enabled = true;
		}

		public void blurTiltShiftHdr(float blurTiltShiftHdr_time)
		{
			isTiltShiftHdr = true;
			tiltShiftHdr_timer = blurTiltShiftHdr_time;

			tiltShiftHdr.enabled = true;
		}

		void UpdateBlur()
		{
			if (isBlur) {
				// Size grows 0.8 per second, so from 0 it passes 2 after about 2.5 s. The flag
				// then clears, but the component stays enabled at that size until
				// blurCamera(false).
				if (blur.blurSize > 2f) {
					isBlur = false;
				} else {
					blur.blurSize += Time.deltaTime * 0.8f;
				}
			}

			if (isBlurMotion) {
				blurMotion_timer -= Time.deltaTime;
				// Motion blur and tilt shift switch off once their countdown drops below zero.
				if (blurMotion_timer < 0) {
					isBlurMotion = false;
					blurMotion.enabled = false;	
				}

			}

			if (isTiltShiftHdr) {
				tiltShiftHdr_timer -= Time.deltaTime;
				if (tiltShiftHdr_timer < 0) {
					isTiltShiftHdr = false;
					tiltShiftHdr.enabled = false;	
				}

			}
		}

		public void TwirlCamera(Vector2 center, Vector2 radius, float angle, float duration)
		{
			if (isTwirl == true) {
				return;
			}
			isTwirl = true;
			twirl.center = center;
			twirl_radius = radius;
			twirl_duration = duration;
			twirl_angle = angle; 
			twirl_timer = 0;

			twirl.enabled = true;
		}

		void UpdateTwirl()
		{
			if (!isTwirl)
				return;

			// Progress from 0 to 1 over the duration.
			float r = twirl_timer / twirl_duration;

			float radiusLerp = 1;

			// The radius eases in over the first 30%, holds, and eases out over the last 30%: r =
			// 0.15 gives sin(π/4) ≈ 0.71 of the full radius, r = 0.85 gives sin(3π/4) ≈ 0.71, and
			// r = 1 gives 0.
			if (r < 0.3f) {
				radiusLerp = Mathf.Sin(Mathf.PI * 0.5f * r / 0.3f);
			} else if (r > 0.7f) {
				radiusLerp = Mathf.Sin(Mathf.PI * 0.5f + Mathf.PI * 0.5f * (r - 0.7f) / 0.3f);
			}
			else {
				radiusLerp = 1;
			}

			twirl.radius = twirl_radius * radiusLerp;

			// The angle rises along a quarter sine from 0 to the full angle, so it is largest as
			// the radius shrinks away.
			twirl.angle = Mathf.Sin(Mathf.PI * 0.5f * r) * twirl_angle;


			twirl_timer += Time.deltaTime;
			// At the end every twirl setting is zeroed and the component is disabled, ready for
			// the next TwirlCamera.
			if (twirl_timer > twirl_duration)
			{
				isTwirl = false;
				twirl.center = Vector2.zero;
				twirl.radius = Vector2.zero;
				twirl.angle = 0;
				twirl.enabled = false;	
			}
		}

		public void FadeInCamera(float duration)
		{
			isScreenOverlay = true;
			isFadeIn = true;
			fade_timer = 0;
			fade_duration = duration;
			screenOverlay.blendMode = ScreenOverlay.OverlayBlendMode.Multiply;
			// The overlay starts at intensity 0, and UpdateScreenOverlay raises it to 2.
			screenOverlay.intensity = 0;
			screenOverlay.texture = null;
			screenOverlay.enabled = true;
		}

		public void FadeOutCamera(float duration)
		{
			isScreenOverlay = true;
			isFadeIn = false;
			fade_timer = 0;
			fade_duration = duration;
			screenOverlay.blendMode = ScreenOverlay.OverlayBlendMode.Multiply;
			// The overlay starts at intensity 2, and UpdateScreenOverlay lowers it to 0.
			screenOverlay.intensity = 2;
			screenOverlay.texture = null;
			screenOverlay.enabled = true;
		}


		void UpdateScreenOverlay()
		{
			if (!isScreenOverlay)
				return;

			float r = fade_timer / fade_duration;

			// A fade-in follows 2·sin(π/2·r), going from 0 to 2; a fade-out follows 2·sin(π/2 +
			// π/2·r), going from 2 to 0. At r = 0.5 both give about 1.41.
			if(isFadeIn)
				screenOverlay.intensity = Mathf.Sin(Mathf.PI * 0.5f * r) * 2;
			else
				screenOverlay.intensity = Mathf.Sin(Mathf.PI * 0.5f + Mathf.PI * 0.5f * r) * 2;

			fade_timer += Time.deltaTime;

			if (fade_timer > fade_duration)
			{
				isScreenOverlay = false;
				// Only a finished fade-in turns the overlay off; after a fade-out the component
				// stays enabled at its last intensity.
				if (isFadeIn)
					screenOverlay.enabled = false;
			}
		}

		public void vignetteCamera(float intensity, float duration, bool isMutant)
		{
			if (isVignette == true) {
				return;
			}
			isVignette = true;
			vignette_timer = 0;
			vignette_duration = duration;
			vignette_intensity = intensity;
			vignette_isMutant = isMutant;	
			vignette.enabled = true;
		}

		void UpdateVignette()
		{
			if (!isVignette)
				return;

			float r = vignette_timer / vignette_duration;

			float intensity = 1;
			// Mutant mode starts at 1 + intensity and decays by cosine to 1. Otherwise the value
			// rises by sine from 1 to 1 + intensity at mid-duration and falls back. With intensity
			// 0.5 at r = 0.5, mutant gives 1.35 and the other mode gives 1.5.
			if (vignette_isMutant) {
				intensity += Mathf.Cos(Mathf.PI * 0.5f * r) * vignette_intensity;
			}
			else {
				intensity += Mathf.Sin(Mathf.PI * r) * vignette_intensity;
			}

			vignette.intensity = intensity;

			vignette_timer += Time.deltaTime;
			if (vignette_timer > vignette_duration)
			{
				// The vignette ends at intensity 1 and stays enabled.
				isVignette = false;
				vignette.intensity = 1;
			}
		}

		public void FishEyeCamera(bool isFish)
		{
			isFishEye = isFish;
			if (isFish) {
				fishEye.enabled = true;
				fishEye.strengthX = 0;
				fishEye.strengthY = 0;
				fishEye_dir = true;
			} else {
				fishEye.enabled = false;
			}
		}

		void UpdateFishEye()
		{
			if (!isFishEye)
				return;

			// Ping-pongs strengthX between about ±0.1 at 0.1 per second, with strengthY moving the
			// opposite way. Starting from 0, it turns after roughly one second and then about
			// every two seconds.
			if (fishEye.strengthX > 0.1f)
				fishEye_dir = false;
			else if (fishEye.strengthX < -0.1f) 
				fishEye_dir = true;

			if (fishEye_dir) {
				fishEye.strengthX += Time.deltaTime * 0.1f;
				fishEye.strengthY -= Time.deltaTime * 0.1f;
			}
			else {
				fishEye.strengthX -= Time.deltaTime * 0.1f; 
				fishEye.strengthY += Time.deltaTime * 0.1f; 
			}

		}
    }
}
