/*
 * Pulses a Light's range and intensity between their min and max values over each interval, and
 * does nothing while the light is disabled.
 */
using UnityEngine;

namespace Solvenex
{
public class LightFlicker : MonoBehaviour
{
	public float max_range;

	public float min_range;

	public float max_intensity;

	public float min_intensity;

	public float interval = 1f;

	private float cur_range;

	private float cur_intensity;

	private float light_timer;

	private Light light;

	private void Start()
	{
		this.light = this.GetComponent<Light>();
	}

	private void Update()
	{
		if (!this.light.enabled)
		{
			return;
		}
		this.light_timer += Time.deltaTime;
		if (this.light_timer > this.interval)
		{
			// The timer is reset to 0 rather than wrapped, so any time past the interval is
			// dropped.
			this.light_timer = 0f;
		}
		if (this.light_timer < this.interval / 2f)
		{
			// First half: sin rises from 0 to 1, so the value climbs from min to max; with min 2,
			// max 4 and interval 1, t=0.25 gives 2+0.707*2≈3.41.
			float range = Mathf.Sin(Mathf.PI * this.light_timer / this.interval) * (this.max_range - this.min_range) + this.min_range;
			float intensity = Mathf.Sin(Mathf.PI * this.light_timer / this.interval) * (this.max_intensity - this.min_intensity) + this.min_intensity;
			this.light.range = range;
			this.light.intensity = intensity;
		}
		else
		{
			// Second half: sin(pi/2+x) equals cos x, which falls from 0 to -1, so the value drops
			// from max to min; t=0.75 gives 4-0.707*2≈2.59.
			float range = Mathf.Sin(1.5707964f + Mathf.PI * this.light_timer / this.interval) * (this.max_range - this.min_range) + this.max_range;
			float intensity = Mathf.Sin(1.5707964f + Mathf.PI * this.light_timer / this.interval) * (this.max_intensity - this.min_intensity) + this.max_intensity;
			this.light.range = range;
			this.light.intensity = intensity;
		}
	}
}
}
