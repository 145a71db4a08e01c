/*
 * Declares fifteen empty subclasses of AI_Monster_Hotfix_Base, so each one behaves exactly like
 * the base. The base derives from MonsterAI, and every override in it calls the MonsterAI version
 * and adds nothing. The exceptions are Awake and OnDestroy, which hide the MonsterAI members with
 * empty bodies, and five public AnimEvent methods that take a string and do nothing.
 */
using UnityEngine;

namespace Solvenex
{
    public class AI_Monster_Hotfix_1 : AI_Monster_Hotfix_Base
    {
       
    }

    public class AI_Monster_Hotfix_2 : AI_Monster_Hotfix_Base
    {
       
    }

    public class AI_Monster_Hotfix_3 : AI_Monster_Hotfix_Base
    {
       
    }

    public class AI_Monster_Hotfix_4 : AI_Monster_Hotfix_Base
    {
       
    }

    public class AI_Monster_Hotfix_5 : AI_Monster_Hotfix_Base
    {
       
    }

    public class AI_Monster_Hotfix_6 : AI_Monster_Hotfix_Base
    {
       
    }

    public class AI_Monster_Hotfix_7 : AI_Monster_Hotfix_Base
    {
       
    }

    public class AI_Monster_Hotfix_8 : AI_Monster_Hotfix_Base
    {
       
    }

    public class AI_Monster_Hotfix_9 : AI_Monster_Hotfix_Base
    {
       
    }

    public class AI_Monster_Hotfix_10 : AI_Monster_Hotfix_Base
    {
       
    }

    public class AI_Monster_Hotfix_11 : AI_Monster_Hotfix_Base
    {
       
    }

    public class AI_Monster_Hotfix_12 : AI_Monster_Hotfix_Base
    {
       
    }

    public class AI_Monster_Hotfix_13 : AI_Monster_Hotfix_Base
    {
       
    }

    public class AI_Monster_Hotfix_14 : AI_Monster_Hotfix_Base
    {
       
    }

    public class AI_Monster_Hotfix_15 : AI_Monster_Hotfix_Base
    {
       
    }

    /// <summary>
    /// Start, Update, AnimalChangeToMonsterInit, attack, BeAttackedManyTimes, discoverTarget, move,
    /// notFoundTarget and resetTarget each call base first, so a subclass that overrides one of
    /// them again still gets MonsterAI's behaviour through base.
    /// </summary>
    public class AI_Monster_Hotfix_Base : MonsterAI
    {
        /// <summary>
        /// Declared with new and left empty, so this body does not reach MonsterAI's Awake;
        /// anything MonsterAI does there is not called from here.
        /// </summary>
        protected new void Awake()
        {
        }

        protected override void Start()
        {
            base.Start();
        
        }

        protected override void Update()
        {
            base.Update();
        
        }

        /// <summary>
        /// Hides MonsterAI's OnDestroy with new and does not call it, so no cleanup from the parent
        /// runs through this method.
        /// </summary>
        protected new void OnDestroy()
        {
        }

        protected override void AnimalChangeToMonsterInit()
        {
            base.AnimalChangeToMonsterInit();
        
        }

        protected override void attack()
        {
            base.attack();
        
        }

        protected override void BeAttackedManyTimes()
        {
            base.BeAttackedManyTimes();
        
        }

        protected override void discoverTarget()
        {
            base.discoverTarget();
        
        }

        protected override void move()
        {
            base.move();
        
        }

        protected override void notFoundTarget()
        {
            base.notFoundTarget();
        
        }

        protected override void resetTarget()
        {
            base.resetTarget();
        
        }

        /// <summary>
        /// The five AnimEvent methods share one shape: public, one string argument, empty body.
        /// Each can be called by name with a string payload, and the call has no effect.
        /// </summary>
        public void AnimEvent_1(string data)
        {
        
        }

        public void AnimEvent_2(string data)
        {
        
        }

        public void AnimEvent_3(string data)
        {
        
        }

        public void AnimEvent_4(string data)
        {
        
        }

        public void AnimEvent_5(string data)
        {
        
        }

    }
}
