/*
 * Adds no behavior of its own; everything comes from FlyingObj unchanged.
 */
using UnityEngine;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
    public class Anim_SalamanderGrume : FlyingObj
    {
    }
}
