/*
 * Holds the particle systems registered by WeaponParticleSystemHolder and plays or stops them by
 * the index AddWeaponParticleSystem returned. The list and weapon_particle are not serialized, so
 * they hold values only once code sets them at runtime.
 */
using System.Collections.Generic;
using UnityEngine;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
public class WeaponParticlePlayEvent : MonoBehaviour {
	[System.NonSerialized]
	public List<ParticleSystem> particle_System_list;
	[System.NonSerialized]
	public GameObject weapon_particle;
	// Use this for initialization
	void Start () {
		if (particle_System_list == null) {
			particle_System_list = new List<ParticleSystem> ();
		}
	}
    public int AddWeaponParticleSystem(ParticleSystem ps)
    {
        if (particle_System_list == null)
        {
            particle_System_list = new List<ParticleSystem> ();
        }
        ps.Stop ();
        ps.Clear ();
        particle_System_list.Add (ps);
        // Returns the new entry's index; after clear_PS_List, indices start again at 0.
        return particle_System_list.Count - 1;
    }

    public void clear_PS_List()
    {
        if (particle_System_list != null)
        {
            particle_System_list.Clear();
        }
    }

	[DoNotRename]
	void PlayWeaponParticleSystem(int sign = 0) {
		// Needs weapon_particle to be set, which WeaponParticleSystemHolder.Start does.
		if (!weapon_particle.activeSelf) {
			weapon_particle.SetActive (true);
		}
		ParticleSystem ps = particle_System_list [sign];
		// Stopping and clearing first restarts the effect from empty on each play instead of
		// adding to particles still alive.
		ps.Stop ();
		ps.Clear ();
		ps.Play ();
	}
		
	void StopWeaponParticleSystem(int sign = 0) {
		ParticleSystem ps = particle_System_list [sign];
		ps.Stop ();
	}
}
}
