/*
 * At start, registers this weapon's particle systems with the WeaponParticlePlayEvent on the
 * parent Entity, after resetting that list and pointing it at the child named particle. Each frame
 * it then keeps the listed systems' x scale sign matching the entity's.
 */
using UnityEngine;

namespace Solvenex
{
public class WeaponParticleSystemHolder : MonoBehaviour {

	public ParticleSystem[] ps_list;
	Entity creature;

	public ParticleSystem[] ps_sacle_list;

	// Use this for initialization
	void Start () {
		creature = GetComponentInParent<Entity>();
		WeaponParticlePlayEvent pppe = creature.GetComponent<WeaponParticlePlayEvent> ();
		pppe.weapon_particle = this.transform.Find ("particle").gameObject;
		// Clearing first makes the returned indices start at 0 in ps_list order; null entries are
		// skipped, so later ones shift down.
		pppe.clear_PS_List ();

		foreach (ParticleSystem ps in ps_list) {
			if (ps != null) {
				ps.Stop ();
				ps.Clear ();
				pppe.AddWeaponParticleSystem (ps);
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (creature == null) {
			return;
		}
		
		for (int i = 0; i < ps_sacle_list.Length ; ++i)
		{
			Vector3 scale = ps_sacle_list[i].transform.localScale;
			if ((scale.x * creature.transform.localScale.x) < 0f)
			{
				scale.x *= -1f;
			}
			ps_sacle_list[i].transform.localScale = scale;
		}
	}
}
}
