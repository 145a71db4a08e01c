using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
/// <summary>
/// Rescales child particle sizes to the object's scale when requested
/// </summary>
public class ParticlesScaling : MonoBehaviour
{
    private List<float> initialSizes = new List<float>();
    public bool test = false;
    void Awake()
    {
        // Stores start size, then length and velocity scale for each system that has a renderer,
        // as a flat list read back in the same order.
        foreach (ParticleSystem system in gameObject.GetComponentsInChildren<ParticleSystem>())
        {
            initialSizes.Add(system.startSize);
            ParticleSystemRenderer renderer = system.GetComponent<ParticleSystemRenderer>();
            if (renderer)
            {
                initialSizes.Add(renderer.lengthScale);
                initialSizes.Add(renderer.velocityScale);
            }
        }
    }

    void Update()
    {
        if (test)
        {
            test = false;
            UpdateScale();
        }
    }

    public void UpdateScale()
    {
        int i = 0;
        // Relies on the same child systems in the same order as in Awake; added or removed
        // children shift the index.
        foreach (ParticleSystem system in gameObject.GetComponentsInChildren<ParticleSystem>())
        {
            // Scales by the vector magnitude normalised by that of a unit scale, so a uniform
            // scale of 1 keeps the stored size.
            system.startSize = initialSizes[i++] * gameObject.transform.localScale.magnitude / Mathf.Sqrt(3f);
            ParticleSystemRenderer renderer = system.GetComponent<ParticleSystemRenderer>();
            if (renderer)
            {
                renderer.lengthScale = initialSizes[i++] * gameObject.transform.localScale.magnitude / Mathf.Sqrt(3f);
                renderer.velocityScale = initialSizes[i++] * gameObject.transform.localScale.magnitude / Mathf.Sqrt(3f);
            }
        }
    }
}
}
