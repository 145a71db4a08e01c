/*
 * Empty marker component with no fields or behaviour.
 */
using UnityEngine;

namespace Solvenex
{
	public class HeroShadow : MonoBehaviour {

	}
}
