/*
 * An empty MonoBehaviour; attaching it adds no fields or behaviour.
 */
using UnityEngine;

namespace Solvenex
{
	public class IceDropCollider : MonoBehaviour {
	}
}
