using UnityEngine;
using Knife_and_Dagger;
using SimpleJSON;
using OPS.Obfuscator.Attribute;
namespace Solvenex
{
    public class AI_Boss_Demonlord_LHand : MonoBehaviour
    {
        public AI_Boss_DemonLord_Final boss_final;

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        // 演出帧事件
        [DoNotRename]
        void EvtHandSmashCastExplosion()
        {
            // Invoked by an animation frame event on the hand; the method name must stay as it is
            // so the event can still find it, and boss_final must be assigned or the event throws.
            boss_final.EvtTopSmashExplosion();
        }
    }
}
