/*
 * Plays and stops a list of particle systems by index through its public methods, and each frame
 * keeps a second list's x scale sign matching the owning entity's. When an Animator is present,
 * Start stops, clears and hides every listed system, so none shows until PlayParticleSystem
 * reactivates it.
 */
using System.Collections.Generic;
using OPS.Obfuscator.Attribute;
using UnityEngine;

namespace Solvenex
{
public class ParticlePlayEvent : MonoBehaviour {

	public List<ParticleSystem> particle_System ;
	public List<ParticleSystem> ps_sacle_list;
	private Entity creature;
	// Use this for initialization
	void Start () {
		creature = GetComponent<Entity>();
		if(GetComponent<Animator>() != null) {
			for (int i = 0; i < particle_System.Count; i++) {
				ParticleSystem ps = particle_System[i];
				if (ps != null) {
					ps.Stop ();
					ps.Clear ();
					ps.gameObject.SetActive(false);
				}
			}
		}
	}

	void Update() {
		if (creature == null) {
			return;
		}
		for (int i = 0; i < ps_sacle_list.Count; ++i) {
			Vector3 scale = ps_sacle_list [i].transform.localScale;
			// A negative product means the particle's x sign disagrees with the entity's, so it is
			// flipped: scale.x 1 under an entity scale.x of -1 becomes -1.
			if ((scale.x * creature.transform.localScale.x) < 0f) {
				scale.x *= -1f;
			}
			if (scale.x < 0) {
				Quaternion rot = ps_sacle_list[i].transform.localRotation;
				rot.y = 180f;
				ps_sacle_list[i].transform.localRotation = rot;
			}
			ps_sacle_list [i].transform.localScale = scale;
		}
	}

	[DoNotRename]
	public void PlayParticleSystem(int sign = 0) {
		// Only the upper bound is checked; an index at or past the count is ignored without a log.
		if (sign >= particle_System.Count)
			return;

		ParticleSystem ps = particle_System[sign];
        if (ps != null) {
			if(!ps.gameObject.activeSelf) {
				ps.gameObject.SetActive(true);
			}
			ps.Play ();
		}
		else {
			Debug.LogError("ps == null" + "   " + gameObject.transform.name);
		}
	}

	[DoNotRename]
	public void StopParticleSystem(int sign = 0)
	{
		if (sign >= particle_System.Count)
			return;
		ParticleSystem ps = particle_System[sign];
		if (ps != null)
		{
			ps.Stop ();
		}
		else
		{
			Debug.LogError("ps == null" + "   " + gameObject.transform.name);
		}
	}
}
}
