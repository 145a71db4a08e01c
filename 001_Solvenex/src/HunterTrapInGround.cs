/*
 * An empty MonoBehaviour subclass with no members of its own.
 */
using UnityEngine;
namespace Solvenex
{
    public class HunterTrapInGround : MonoBehaviour
    {
    }
}
