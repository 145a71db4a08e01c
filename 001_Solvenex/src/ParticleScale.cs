/*
 * Each frame flips each listed particle system's x scale sign to match this object's, using all
 * child particle systems when the list is left empty.
 */
using UnityEngine;

namespace Solvenex
{
public class ParticleScale : MonoBehaviour {

	public ParticleSystem[] ps_list;

	// Use this for initialization
	void Start () {
        if (ps_list == null || ps_list.Length == 0)
        {
            ps_list = GetComponentsInChildren<ParticleSystem>();
        }
    }
	
	// Update is called once per frame
	void Update () {
		for (int i = 0; i < ps_list.Length ; ++i)
		{
			Vector3 scale = ps_list[i].transform.localScale;
			if ((scale.x * transform.localScale.x) < 0f)
			{
				scale.x *= -1f;
			}
			ps_list[i].transform.localScale = scale;
		}
	}
}
}
