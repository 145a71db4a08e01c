/*
 * A fire that circles its owner. moveFire moves a local offset, cur_pos, toward waypoints from
 * getNextPoint in a repeating diamond at (x_radius, 0), (0, y_radius), (-x_radius, 0) and (0,
 * -y_radius). It places the fire at the owner's local position plus that offset. Start gives the
 * damage object its hard_value and a width of 0.3, then hides it. While the game is playing,
 * Update keeps the damage at base damage plus the owner's Attack, and PickUp shows the damage
 * object and sets its team.
 */
using UnityEngine;

namespace Solvenex {
public class Ghost_Fire : MonoBehaviour
{
    public int damage;
    public int hard_value;

    Props props;
    DamageInfo damageInfo;
    // Start is called before the first frame update
    void Start()
    {
        props = GetComponent<Props>();
        damageInfo = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
        damageInfo.hard_value = hard_value;
        damageInfo.damage_width = 0.3f;
        damageInfo.gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        // The fire only moves and updates damage while the game is playing and the item has an
        // owner.
        if (!GameStateController.getsSingleton().isPlaying())
            return;
        if (!props.isPickup)
            return;
        if (props.Owner == null)
            return;
        moveFire();
        if (damageInfo != null)
            damageInfo.damage = damage + props.Owner.Attribute.Attack;
    }


	public float speed = 2;

	public float x_radius = 1.5F;

	public float y_radius = 0.35F;

	private Vector3 to_pos = Vector3.zero;
	private Vector3 cur_pos = Vector3.zero;

	/// <summary>
	/// Names the leg being travelled; starting at DOWN makes the first waypoint (x_radius, 0),
	/// because cur_pos and to_pos both start at zero.
	/// </summary>
	private DIR dir = DIR.DOWN;

	void moveFire()
	{
		Vector3 v3Ob = transform.localPosition;
		// The waypoint is swapped only once the fire is within 0.03 of it; a step that would reach
		// past it stops on it instead.
		if (MyMath.Distance(to_pos,cur_pos) < 0.03f)
		{
			to_pos = getNextPoint();
		}
		Vector3 dirVec3 = to_pos - cur_pos;
		if (dir == DIR.RIGHT || dir == DIR.LEFT)
		{
			
			// Quartering the cross-axis part before normalising bends the path; heading RIGHT from
			// (0, -0.35) to (1.5, 0), the vector (1.5, 0.35) becomes (1.5, 0.0875).
			dirVec3.y = dirVec3.y/4.0F;
		}
		else
		{
			dirVec3.x = dirVec3.x/4.0F;
		}
		// After normalising, each step is speed times deltaTime long whatever the distance left.
		dirVec3 = dirVec3.normalized * speed * Time.deltaTime;
		if (dirVec3.magnitude >= Vector3.Distance(to_pos, cur_pos))
			cur_pos = to_pos;
		else
			cur_pos += dirVec3;
		// Only x and y follow the owner; the fire keeps its own z.
		v3Ob.x = props.Owner.transform.localPosition.x + cur_pos.x;
		v3Ob.y = props.Owner.transform.localPosition.y + cur_pos.y;
		transform.localPosition = v3Ob;
	}

	/// <summary>
	/// Returns the next waypoint and advances dir, so each call moves one leg around the diamond.
	/// </summary>
	private Vector3 getNextPoint()
	{
		Vector3 v3R = Vector3.zero;
		switch (dir)
		{
		case DIR.DOWN:
			v3R.x = + x_radius;
			dir = DIR.RIGHT;
			break;
		case DIR.RIGHT:
			v3R.y = + y_radius;
			dir = DIR.UP;
			break;
		case DIR.UP:
			v3R.x = - x_radius;			
			dir = DIR.LEFT;
			break;
		case DIR.LEFT:
			v3R.y = - y_radius;
			dir = DIR.DOWN;
			break;
		}

		return v3R;
	}

	void PickUp()
	{
		damageInfo.damage = damage + props.Owner.Attribute.Attack;
		damageInfo.gameObject.SetActive(true);
		damageInfo.attacker_team_type = props.Owner.MyTeamType;
	}
}
}
