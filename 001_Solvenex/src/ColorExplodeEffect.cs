/*
 * Drives a pooled, tintable explosion made of two particle systems and a light. init restarts the
 * particles and the timers, and SetColor applies the tint. Update counts the duration down, stops
 * emission, then waits one more second before setting can_reues. SetSaveState and RestoreState
 * store the colours as quaternions and the timers under string keys, and those keys must match
 * between the two methods.
 */
using UnityEngine;
using Solvenex;
using DrareRix;

public class ColorExplodeEffect : Effect
{
    public ParticleSystem partical_inner;
    public ParticleSystem partical_smoke;
    public Light partical_light;

    public float duration;
    /// <summary>
    /// duration_timer counts down from duration. stop_timer is the one-second wait that begins
    /// after emission stops.
    /// </summary>
    private float duration_timer;
    private float stop_timer;

    public override void init()
    {
        base.init();

        duration_timer = duration;
        stop_timer = 0;

        partical_inner.Clear();
        partical_inner.Play();
        partical_inner.startLifetime = partical_inner.startLifetime;

        partical_smoke.Clear();
        partical_smoke.Play();
        partical_smoke.startLifetime = partical_smoke.startLifetime;
    }

    public void SetColor(Color color)
    {
        Color temp_color_inner = color;
        // The inner particles get a half-transparent copy of the colour, while the smoke and the
        // light get it at full alpha.
        temp_color_inner.a = 0.5f;
        partical_inner.startColor = temp_color_inner;
        partical_smoke.startColor = color;
        partical_light.color = color;
        partical_light.enabled = true;
    }

    protected override void Update()
    {
        base.Update();
        // Once the effect is flagged reusable, Update does nothing more until init resets the
        // timers.
        if (can_reues)
            return;
        // If duration is zero or less at init, neither timer branch ever runs, so Update never
        // sets can_reues.
        if (duration_timer > 0)
        {
            duration_timer -= Time.deltaTime;

            if (duration_timer <= 0)
            {
                partical_inner.Stop();
                partical_smoke.Stop();
                partical_light.enabled = false;
                // With a duration of 2, emission stops after about 2 seconds and the effect
                // becomes reusable after about 3.
                stop_timer = 1;
            }
        }

        if(stop_timer > 0)
        {
            stop_timer -= Time.deltaTime;
            if (stop_timer <= 0)
            {
                can_reues = true;

            }
        }
    }

    public override void SetSaveState(TorritroStateObject saveDict)
    {
        base.SetSaveState(saveDict);
        // Each colour's four channels are packed into a Quaternion. The light's colour is stored
        // under the key "partical_light.startColor".
        saveDict.SetAttribute("partical_inner.startColor", ND.Utility.ToQuaternion(partical_inner.startColor));
        saveDict.SetAttribute("partical_smoke.startColor", ND.Utility.ToQuaternion(partical_smoke.startColor));
        saveDict.SetAttribute("partical_light.startColor", ND.Utility.ToQuaternion(partical_light.color));
        saveDict.SetAttribute("partical_light.enabled", partical_light.enabled);
        saveDict.SetAttribute("duration", duration);
        saveDict.SetAttribute("duration_timer", duration_timer);
        saveDict.SetAttribute("stop_timer", stop_timer);
    }

    public override void RestoreState(TorritroStateObjectRestore saveDict)
    {
        base.RestoreState(saveDict);
        Quaternion partical_inner_color;
        // For every colour and for the light's enabled flag, a missing key keeps the current
        // value, and the component is skipped when it is not assigned.
        if (partical_inner) partical_inner.startColor = saveDict.TryGetAttribute("partical_inner.startColor", out partical_inner_color) ? ND.Utility.ToColor(partical_inner_color) : partical_inner.startColor;
        Quaternion partical_smoke_color;
        if (partical_smoke) partical_smoke.startColor = saveDict.TryGetAttribute("partical_smoke.startColor", out partical_smoke_color) ? ND.Utility.ToColor(partical_smoke_color) : partical_smoke.startColor;
        Quaternion partical_light_color;
        if (partical_light) partical_light.color = saveDict.TryGetAttribute("partical_light.startColor", out partical_light_color) ? ND.Utility.ToColor(partical_light_color) : partical_light.color;
        if (partical_light) partical_light.enabled = saveDict.TryGetAttribute("partical_light.enabled", out bool partical_light_enabled) ? partical_light_enabled : partical_light.enabled;
        // The timers have no fallback here: whatever TryGetAttribute writes to the out field is
        // kept.
        saveDict.TryGetAttribute("duration", out duration);
        saveDict.TryGetAttribute("duration_timer", out duration_timer);
        saveDict.TryGetAttribute("stop_timer", out stop_timer);
    }
}
