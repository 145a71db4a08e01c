/*
 * Declares an empty MonsterAI subclass that the Axe and Bow soldier AIs derive from.
 */
using UnityEngine;
using RuntimeBT;

namespace Solvenex
{
    public class AI_ForgottenSoldier_Basic : MonsterAI
    {

    }
}
