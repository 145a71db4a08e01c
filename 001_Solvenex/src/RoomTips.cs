/*
 * Declares a MonoBehaviour component with no members of its own.
 */
using UnityEngine;

namespace Solvenex
{
    public class RoomTips : MonoBehaviour
    {
    }
}
