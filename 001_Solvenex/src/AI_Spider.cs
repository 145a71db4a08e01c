/*
 * Serves as the shared base for the spider monsters; move and attack only defer to MonsterAI here,
 * so subclasses call base and add their own behaviour.
 */
using UnityEngine;
using DrareRix;

namespace Solvenex
{
    public class AI_Spider : MonsterAI
    {
        protected override void move()
        {
            base.move();
        }

        protected override void attack()
        {
            base.attack();
        }
    }
}
