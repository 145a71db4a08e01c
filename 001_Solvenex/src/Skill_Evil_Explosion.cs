/*
 * Sets the damage from the owner creature's attack times damage_factor, or 35 if the owner has no
 * Creature. The skill's own body hits for 1.1 times that. On a fresh start, CastExplosion places
 * six explosion effects around the owner and then schedules removal. On restore, no bursts are
 * cast again, and RestoreState makes sure a destroy timer is set.
 */
using System.Collections;
using DrareRix;
using UnityEngine;

namespace Solvenex;

public class Skill_Evil_Explosion : ExtraObjInNet
{
	public float damage_factor;

	private int atk_damage;

	public string explosion_effect_name;

	protected override void Start()
	{
		base.Start();
	}

	protected override void InitExtraObj()
	{
		base.InitExtraObj();
		Creature ownerCreature = owner_net.GetComponent<Creature>();
		if (ownerCreature != null)
		{
			// For example, factor 1.5 and attack 40 give 60, and the body hits for 66.
			atk_damage = (int)(damage_factor * (float)ownerCreature.propertiesInspector.attack);
		}
		else
		{
			atk_damage = 35;
		}
		// A restored skill has already cast its explosions.
		if (!isRestored)
			StartCoroutine(CastExplosion());
		Transform noumenonTransform = base.transform.Find("noumenon");
		DamageInfo bodyDamageInfo = noumenonTransform.Find("damageObject").GetComponent<DamageInfo>();
		bodyDamageInfo.damage = (int)((float)atk_damage * 1.1f);
		bodyDamageInfo.attacker_team_type = team_type;
	}

	private IEnumerator CastExplosion()
	{
		int dir = getDir();
		// The positions are fixed when the coroutine starts, because the code before the first
		// yield runs inside StartCoroutine. With dir 1, three bursts sit ahead at (2,0) and
		// (0.8,±0.5), and three sit behind at (-0.8,±0.5) and (-2,0).
		Vector3[] burstPositions = new Vector3[6];
		burstPositions[0] = new Vector3(2 * dir, 0f) + owner_net.transform.position;
		burstPositions[1] = new Vector3(0.8f * (float)dir, 0.5f) + owner_net.transform.position;
		burstPositions[2] = new Vector3(0.8f * (float)dir, -0.5f) + owner_net.transform.position;
		burstPositions[3] = new Vector3((float)(-dir) * 0.8f, 0.5f) + owner_net.transform.position;
		burstPositions[4] = new Vector3((float)(-dir) * 0.8f, -0.5f) + owner_net.transform.position;
		burstPositions[5] = new Vector3((float)(-2 * dir), 0f) + owner_net.transform.position;
		for (int i = 0; i < 6; i++)
		{
			GameObject effectByName = ddSystem.effectsMgr.getEffectByName(explosion_effect_name);
			effectByName.transform.position = burstPositions[i];
			DamageInfo burstDamageInfo = effectByName.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
			DamageInfo ownDamageInfo = base.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
			burstDamageInfo.damage = atk_damage;
			// Copies the tag from this object's own damage object, so the bursts hit the same
			// side.
			burstDamageInfo.tag = ownDamageInfo.tag;
			burstDamageInfo.attacker_team_type = team_type;
			// The bursts ahead face dir, and the ones behind face -dir.
			if (i < 3)
			{
				effectByName.GetComponent<Entity>().changeDir(dir);
			}
			else
			{
				effectByName.GetComponent<Entity>().changeDir(-dir);
			}
			// The waits give four waves: burst 0 at 0 s, bursts 1–2 at 0.2 s, bursts 3–4 at 0.4 s,
			// and burst 5 at 0.6 s.
			if (i == 0 || i == 2 || i == 4)
			{
				yield return new WaitForSeconds(0.2f);
			}
		}
		// Set right after the last burst, with no further wait.
		destroy_timer = 1f;
	}

	public override void SetSaveState(TorritroStateObject saveDict)
	{
		base.SetSaveState(saveDict);
		saveDict.SetAttribute("damage_factor", damage_factor);
		saveDict.SetAttribute("explosion_effect_name", ND.Utility.ParseToLudeoNull(explosion_effect_name));
		saveDict.SetAttribute("atk_damage", atk_damage);
	}

	public override void RestoreState(TorritroStateObjectRestore saveDict)
	{
		base.RestoreState(saveDict);
		// A skill saved mid-cast never reaches the end of its cast, so its removal is scheduled here.
		if (destroy_timer <= 0)
			destroy_timer = 1f;
		saveDict.TryGetAttribute("damage_factor", out damage_factor);
		saveDict.TryGetAttribute("explosion_effect_name", out string attributeTo);
		explosion_effect_name = ND.Utility.ParseFromLudeoNull(attributeTo);
		saveDict.TryGetAttribute("atk_damage", out atk_damage);
	}
}
