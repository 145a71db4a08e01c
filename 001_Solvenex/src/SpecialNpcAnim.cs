/*
 * Declares an NpcAnim subclass that adds no members of its own.
 */
using UnityEngine;

namespace Solvenex
{
    public class SpecialNpcAnim : NpcAnim
    {
    }
}
