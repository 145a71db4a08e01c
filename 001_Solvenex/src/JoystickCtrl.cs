/*
 * Vibrates game controllers through InControl for a set time in real seconds, either on every
 * connected device or on one given device. Each public method first checks
 * GameSettingMgr.singleton.isShakeJoystick and does nothing when it is off. Otherwise it starts a
 * coroutine that sends the motor values again every frame and sets both motors to 0 once the time
 * is up. The presets use 0.85 for a normal shake and 0.45 for a soft one, and the int overloads
 * derive the strength from hardValue.
 */
using System.Collections;
using UnityEngine;
using InControl;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
    public class JoystickCtrl : MonoBehaviour
    {
        [DoNotRename]
        public void ShakeJoystick(float shakeTime = 0.3f)
        {
            if (GameSettingMgr.singleton.isShakeJoystick)
            {
                StopCoroutine("ShakeJoystickTimer");
                StartCoroutine(ShakeJoystickTimer(shakeTime, 0.85f, 0.85f));
            }
        }
        
        public void SoftShakeJoystick(float shakeTime = 0.3f)
        {
            if (GameSettingMgr.singleton.isShakeJoystick)
            {
                StopCoroutine("ShakeJoystickTimer");
                StartCoroutine(ShakeJoystickTimer(shakeTime, 0.45f, 0.45f));
            }
        }
        
        [DoNotRename]
        public void ShakeJoystick(float shakeTime,float leftMotor,float rightMotor)
        {
            if (GameSettingMgr.singleton.isShakeJoystick)
            {
                StopCoroutine("ShakeJoystickTimer");
                StartCoroutine(ShakeJoystickTimer(shakeTime, leftMotor, rightMotor));
            }
        }

        [DoNotRename]
        public void ShakeJoystick(float shakeTime, int hardValue)
        {
            if (GameSettingMgr.singleton.isShakeJoystick)
            {
                // (hardValue-1)/7 is integer division, so a hardValue from 1 to 7 gives 0.3, 8 to
                // 14 gives 1.3, and 0 also gives 0.3.
                float hardShowValue = (hardValue-1)/7+0.3f;
                ShakeJoystick(shakeTime, hardShowValue, hardShowValue);
            }
        }

        /// <summary>
        /// Unscaled time lets the shake end even while Time.timeScale is 0. The device list is read
        /// again on every frame, so a controller connected mid-shake is included. A shakeTime of 0
        /// or less sends the motor values and the stop in the same frame.
        /// </summary>
        IEnumerator ShakeJoystickTimer(float shakeTime, float leftMotor, float rightMotor)
        {
            float timer = 0;
            while (true)
            {
                timer += Time.unscaledDeltaTime;
                for (int i = 0; i < InputManager.Devices.Count; i++)
                {
                    var device = InputManager.Devices[i];

                    if (device != null)
                        device.Vibrate(leftMotor, rightMotor);
                }

                if (timer >= shakeTime)
                {
                    for (int i = 0; i < InputManager.Devices.Count; i++)
                    {
                        var device = InputManager.Devices[i];

                        if (device != null)
                            device.Vibrate(0, 0);
                    }
                    break;
                }
                yield return new WaitForEndOfFrame();
            }
        }
		
        


		[DoNotRename]
        public void ShakeJoystick(InputDevice device, float shakeTime = 0.3f)
        {
			if (GameSettingMgr.singleton.isShakeJoystick)
            {
				StopCoroutine("ShakeJoystickTimer");
				StartCoroutine(ShakeJoystickTimer(device,shakeTime,  0.85f, 0.85f));
			}			
		}

		public void SoftShakeJoystick(InputDevice device, float shakeTime = 0.3f)
        {
			if (GameSettingMgr.singleton.isShakeJoystick)
            {
				StopCoroutine("ShakeJoystickTimer");
				StartCoroutine(ShakeJoystickTimer(device,shakeTime, 0.45f, 0.45f));
			}
		}

		[DoNotRename]
		public void ShakeJoystick(InputDevice device, float shakeTime,float leftMotor,float rightMotor)
		{
			if (GameSettingMgr.singleton.isShakeJoystick)
			{
                StopCoroutine("ShakeJoystickTimer");
				StartCoroutine(ShakeJoystickTimer(device,shakeTime, leftMotor, rightMotor));
			}
		}


		[DoNotRename]
		public void ShakeJoystick(InputDevice device, float shakeTime, int hardValue)
		{
			if (GameSettingMgr.singleton.isShakeJoystick)
			{
				float hardShowValue = (hardValue-1)/7+0.3f;
				ShakeJoystick(device, shakeTime , hardShowValue, hardShowValue);
			}
		}


		/// <summary>
		/// Runs the same loop for a single device; a null device skips both the vibration and the
		/// stop, but the coroutine still runs until the time is up.
		/// </summary>
		IEnumerator ShakeJoystickTimer(InputDevice device, float shakeTime, float leftMotor, float rightMotor)
		{
			float timer = 0;
			while (true)
			{
				timer += Time.unscaledDeltaTime; 
					
				if (device != null)
					device.Vibrate(leftMotor, rightMotor);

				if (timer >= shakeTime)
				{
					if (device == null) break;
					device.Vibrate(0, 0);
					break;
				}
				yield return new WaitForEndOfFrame();
			}
		}

		/// <summary>
		/// Stops all devices without ending any running shake coroutine, which sends its motor
		/// values again on the next frame until its own time runs out.
		/// </summary>
		public void StopShakeJoystick()
		{
            if (InputManager.Devices == null) return;
			foreach (var device in InputManager.Devices)
			{
				device.Vibrate(0, 0);
			}
		}

    }
}
